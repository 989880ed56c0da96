/*
 * Drives the native library through HistorianStub and checks what reaches the connection. Tag
 * events must reach only current subscribers, and unknown event codes and handler exceptions must
 * not break the native call. Log messages must print as severity followed by text, and logging
 * must fail after Dispose. A second test checks the column layout CreateDataTable builds for
 * several tag types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Xunit;

namespace HistorianApiConnection
{
    public class ApiConnectionTests
    {
        [Fact]
        public void NativeCallbacksReachEventsAndLogUntilDispose()
        {
            ApiConnection connection = ApiConnection.GetApiConnection();
            var heard = new List<string>();
            // Kept in a variable because removing it with -= needs this same delegate instance.
            ApiConnection.TagsAddedNotification added = name => heard.Add("added " + name);
            connection.OnTagAdded += added;
            connection.OnTagDeleted += name => heard.Add("deleted " + name);
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                HistorianStub.ReportTagEvent(HistorianStub.TagAdd, "Pressure");
                HistorianStub.ReportTagEvent(HistorianStub.TagDelete, "Level");
                // Code 2 is neither add nor delete, so no handler runs.
                HistorianStub.ReportTagEvent(2, "Other");
                connection.OnTagAdded -= added;
                HistorianStub.ReportTagEvent(HistorianStub.TagAdd, "Late");
                Assert.Equal(new[] { "added Pressure", "deleted Level" }, heard);

                ApiConnection.TagsAddedNotification throwing = name => throw new InvalidOperationException("bad " + name);
                connection.OnTagAdded += throwing;
                // The handler's exception is caught and written to the console, so the native call
                // still returns true.
                Assert.True(HistorianStub.ReportTagEvent(HistorianStub.TagAdd, "Flow"));
                connection.OnTagAdded -= throwing;
                Assert.StartsWith("Failure processing callback: System.InvalidOperationException: bad Flow", output.ToString());

                // Cleared so only the log line is compared.
                output.GetStringBuilder().Clear();
                HistorianStub.SendLogMessage(2, "x");
                // Severity 2 and text x print as 2x, with no separator, on one line.
                Assert.Equal("2x" + Environment.NewLine, output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }

            connection.Dispose();
            Assert.False(HistorianStub.SendLogMessage(2, "x"));
        }

        [Theory]
        [InlineData(HDATagValueType.HDA_TVTYPE_INT64, typeof(long))]
        [InlineData(HDATagValueType.HDA_TVTYPE_UINT32, typeof(uint))]
        [InlineData(HDATagValueType.HDA_TVTYPE_TIME, typeof(DateTime))]
        public unsafe void CreateDataTableTypesValueByTagType(HDATagValueType type, Type valueType)
        {
            DataTable table;
            fixed (char* name = "Count")
            {
                // The name pointer is valid only while pinned, so the later TableName check shows
                // the name was copied.
                table = ApiConnection.GetApiConnection().CreateDataTable(name, type);
            }

            Assert.Equal("Count", table.TableName);
            Assert.Equal(new[] { "Value", "Quality", "Timestamp" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
            Assert.Equal(new[] { valueType, typeof(short), typeof(DateTime) }, new[] { table.Columns[0].DataType, table.Columns[1].DataType, table.Columns[2].DataType });
        }
    }
}
