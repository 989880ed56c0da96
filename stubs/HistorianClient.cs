// The calls with which a test or the example plays the historian through the stand-in in stubs/.
using System.Runtime.InteropServices;

namespace HistorianApiConnection
{
    public static class HistorianStub
    {
        public const int TagAdd = 0, TagDelete = 1;

        [DllImport("HistorianClient", CharSet = CharSet.Unicode)]
        public static extern bool ReportTagEvent(int eventType, string name);

        [DllImport("HistorianClient", CharSet = CharSet.Unicode)]
        public static extern bool SendLogMessage(int severity, string text);
    }
}
