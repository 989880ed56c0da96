/*
 * Binds the connection to the native HistorianClient library. The constructor hands two managed
 * callbacks to CreateApiProxy and keeps the returned proxy pointer, which FreeMem later passes
 * back to FreeApiProxy. The structs mirror native layouts and are handled only through pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace HistorianApiConnection
{
    public enum HDATagValueType
    {
        HDA_TVTYPE_INT16,
        HDA_TVTYPE_REAL32,
        HDA_TVTYPE_REAL64,
        HDA_TVTYPE_INT64,
        HDA_TVTYPE_UINT32,
        HDA_TVTYPE_TEXT8,
        HDA_TVTYPE_TEXT16,
        HDA_TVTYPE_TIME
    }

    internal enum hCallbackType
    {
        /// <summary>
        /// Values 0 and 1 match the TagAdd and TagDelete codes given to ReportTagEvent.
        /// </summary>
        CallbackType_TagAdd,
        CallbackType_TagDelete
    }

    internal unsafe struct hSignalDefinition
    {
        public char* name;
    }

    internal unsafe struct hLogMessage
    {
        public char* text;
    }

    internal struct hDoubleWStrArrayStruct
    {
    }

    internal struct ihAPIProxy
    {
    }

    public partial class ApiConnection
    {
        private const string NativeLibrary = "HistorianClient";

        [DllImport(NativeLibrary)]
        private static extern unsafe ihAPIProxy* CreateApiProxy(LogCallback logger, TagChangeCallback tagChange);

        [DllImport(NativeLibrary)]
        private static extern unsafe void FreeApiProxy(ihAPIProxy* proxy);

        private unsafe ApiConnection()
        {
            // The delegates are held in fields so they stay reachable while native code can still
            // call them.
            _logger = Log;
            _tagChange = OnTagChange;
            _proxy = CreateApiProxy(_logger, _tagChange);
        }

        private unsafe void WriteLog(int severity, void* source, hLogMessage* message)
        {
            Console.WriteLine(Log(severity, new string(message->text)));
        }

        private unsafe void FreeMem()
        {
            FreeApiProxy(_proxy);
        }
    }
}
