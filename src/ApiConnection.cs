/*
 * Exposes one shared connection object to code that takes raw-pointer callbacks, and turns those
 * callbacks into managed events and data. The static Log and OnTagChange methods forward to the
 * single instance. TagChange reads the tag name from the signal definition and raises OnTagAdded
 * or OnTagDeleted. CreateDataTable builds a Value/Quality/Timestamp table whose Value column type
 * comes from the tag's value type. Dispose(true) calls FreeMem.
 */
using System;
using System.Data;
using System.Text;
using System.Runtime.CompilerServices;

namespace HistorianApiConnection
{
    public partial class ApiConnection: IDisposable
    {
        private unsafe delegate void LogCallback(int severity, void* source, hLogMessage* message);
        private unsafe ihAPIProxy *_proxy;
        public delegate void TagsAddedNotification(string tagName);
        public delegate void TagsDeletedNotification(string tagName);

        private unsafe delegate void TagChangeCallback(int type, void* tagList, hSignalDefinition* signalMetadata, hCallbackType eventType, hDoubleWStrArrayStruct* callbackContext);
        
        private TagsAddedNotification _tagNotification;
        private TagsDeletedNotification _deletedNotification;

        private TagChangeCallback _tagChange;
        private LogCallback _logger;

        /// <summary>
        /// Only builds and returns a string, with the severity digits placed directly before the
        /// message and no separator, so severity 2 with "x" gives "2x"; nothing is written
        /// anywhere.
        /// </summary>
        private string Log(int severity, string message)
        {
            StringBuilder newLogStr = new StringBuilder();
            newLogStr.Append(severity).Append(message);

            return newLogStr.ToString();
        }

        /// <summary>
        /// TEXT8 and TEXT16 both give string. Any type not listed falls to default and gives float.
        /// The default label sitting before the TIME case does not change matching, so TIME still
        /// gives DateTime.
        /// </summary>
        private Type getTypeFromTag(HDATagValueType type)
        {
            Type tp;

            switch (type)
            {
                case HDATagValueType.HDA_TVTYPE_INT16:
                    tp = typeof(short);
                    break;
                case HDATagValueType.HDA_TVTYPE_REAL32:
                    tp = typeof(float);
                    break;
                case HDATagValueType.HDA_TVTYPE_REAL64:
                    tp = typeof(double);
                    break;
                case HDATagValueType.HDA_TVTYPE_INT64:
                    tp = typeof(long);
                    break;
                case HDATagValueType.HDA_TVTYPE_UINT32:
                    tp = typeof(uint);
                    break;
                case HDATagValueType.HDA_TVTYPE_TEXT8:
                    tp = typeof(string);
                    break;
                case HDATagValueType.HDA_TVTYPE_TEXT16:
                    tp = typeof(string);
                    break;
                default:
                    tp = typeof(float);
                    break;
                case HDATagValueType.HDA_TVTYPE_TIME:
                    tp = typeof(DateTime);
                    break;
            }

            return tp;
        }

        /// <summary>
        /// Static so it can be passed as a callback without an instance; the call is forwarded to
        /// the shared instance.
        /// </summary>
        private unsafe static void Log(int severity, void *source, hLogMessage* message)
        {
            instance.WriteLog(severity,source,message);
        }

        private unsafe static void OnTagChange(int type, void *tagList, hSignalDefinition* signalMetadata, hCallbackType eventType, hDoubleWStrArrayStruct* callbackContext)
        {
            instance.TagChange(type,tagList,signalMetadata,eventType,callbackContext);
        }

        /// <summary>
        /// Only TagAdd and TagDelete events do anything; every other event type is ignored. The
        /// name is read as a null-terminated character pointer. Exceptions, including those thrown
        /// by event subscribers, are caught and printed to the console, so they never reach the
        /// caller of the callback.
        /// </summary>
        internal unsafe void TagChange(int type, void* tagList, hSignalDefinition* signalMetadata, hCallbackType eventType, hDoubleWStrArrayStruct* callbackContext)
        {		
            try { 
                if(eventType == hCallbackType.CallbackType_TagAdd) 
                { 
                    {			
                        raise_OnTagAdded(new string(signalMetadata->name)); 				
                    }
                }
                else if(eventType == hCallbackType.CallbackType_TagDelete) 
                { 
                    {			
                        raise_OnTagDeleted(new string(signalMetadata->name)); 					
                    }
                }

            }
            catch(Exception e) { 
                Console.Write("Failure processing callback: ");
                Console.WriteLine(e.ToString()); 
            }
        }

        /// <summary>
        /// Created once when the class is initialised; GetApiConnection and both static callbacks
        /// all use this object.
        /// </summary>
        private static readonly ApiConnection instance = new ApiConnection();

        public static ApiConnection GetApiConnection()
        {
            return instance;
        }

        /// <summary>
        /// name must point to a null-terminated UTF-16 string, which becomes the table name.
        /// </summary>
        public unsafe DataTable CreateDataTable(char* name, HDATagValueType type)
        {  
            DataTable dt = new DataTable(new string(name));
            dt.Columns.Add(new DataColumn("Value", this.getTypeFromTag(type)));
            dt.Columns.Add(new DataColumn("Quality", typeof(System.Int16)));
            dt.Columns.Add(new DataColumn("Timestamp", typeof(System.DateTime)));
            return dt;
        }


        /// <summary>
        /// The synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
        /// calls cannot lose a handler.
        /// </summary>
        public event TagsAddedNotification OnTagAdded { [MethodImpl(MethodImplOptions.Synchronized)] add { _tagNotification += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { _tagNotification -= value; } }
        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe between the null check and
        /// the call cannot leave a null to invoke.
        /// </summary>
        protected void raise_OnTagAdded(string tagName) { TagsAddedNotification handler = _tagNotification; if (handler != null) handler(tagName); }
        public event TagsDeletedNotification OnTagDeleted { [MethodImpl(MethodImplOptions.Synchronized)] add { _deletedNotification += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { _deletedNotification -= value; } }
        protected void raise_OnTagDeleted(string tagName) { TagsDeletedNotification handler = _deletedNotification; if (handler != null) handler(tagName); }


        /// <summary>
        /// When disposing is false, nothing is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.FreeMem();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
