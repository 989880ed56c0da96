/*
 * Runs the connection against tag names from the command line. Each NAME:TYPE argument is reported
 * to the historian as added, gets a data table whose columns are printed, and is then reported as
 * deleted, with both events echoed through the connection's handlers.
 */
using System;
using System.Data;

namespace HistorianApiConnection
{
    public static class Program
    {
        /// <summary>
        /// Each argument is NAME:TYPE, TYPE an HDATagValueType member name.
        /// </summary>
        public static unsafe void Main(string[] args)
        {
            ApiConnection connection = ApiConnection.GetApiConnection();
            connection.OnTagAdded += name => Console.WriteLine("added " + name);
            connection.OnTagDeleted += name => Console.WriteLine("deleted " + name);
            HistorianStub.SendLogMessage(1, "example started");

            foreach (string arg in args)
            {
                string[] parts = arg.Split(':');
                HistorianStub.ReportTagEvent(HistorianStub.TagAdd, parts[0]);
                // The name is pinned only inside this block, so the table must be built here while
                // the pointer is valid.
                fixed (char* name = parts[0])
                {
                    foreach (DataColumn column in connection.CreateDataTable(name, Enum.Parse<HDATagValueType>(parts[1])).Columns)
                    {
                        Console.WriteLine(parts[0] + " " + column.ColumnName + ": " + column.DataType);
                    }
                }
                HistorianStub.ReportTagEvent(HistorianStub.TagDelete, parts[0]);
            }

            connection.Dispose();
        }
    }
}
