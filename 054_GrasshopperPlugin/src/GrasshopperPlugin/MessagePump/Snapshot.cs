/*
 * Holds one moment's readings of the message pump monitor as plain public fields with no
 * behaviour, ready to be shown or compared. Time values are in milliseconds. The array and string
 * fields start empty, so readers need no null checks.
 */
namespace GrasshopperPlugin.MessagePump
{
    sealed class Snapshot
    {
        public bool Running;
        public bool SentHooked;
        public int ThresholdMs;
        public long NowMs;

        public long StartedMs;
        public long LastPumpMs;
        public long LastPaintMs;
        public long PendingSinceMs;
        public bool ViewportDirty;
        public int ViewportCount;

        public long TotalMessages;
        public long TotalSent;
        public long TotalSentCrossThread;
        public int RetrievedLastSecond;

        public bool DispatcherHooked;
        public long DispatcherTotal;
        public int DispatcherLastSecond;

        public long CanvasTimerRedraws;

        /// <summary>
        /// Each entry pairs a message number with its count.
        /// </summary>
        public (uint Message, int Count)[] TopTotal = System.Array.Empty<(uint, int)>();
        public (uint Message, int Count)[] TopPending = System.Array.Empty<(uint, int)>();
        public (uint Message, int Count)[] TopSent = System.Array.Empty<(uint, int)>();
        public double[] PaintWaits = System.Array.Empty<double>();

        public Episode[] Episodes = System.Array.Empty<Episode>();
        public string Capture = string.Empty;

        public string DispatcherError = string.Empty;
        /// <summary>
        /// Same shape as DispatcherProbe.Top's result: handler name, posting count and total
        /// milliseconds.
        /// </summary>
        public (string Name, int Count, double Ms)[] TopDispatcher = System.Array.Empty<(string, int, double)>();
        public (string Name, int Count)[] TopWindows = System.Array.Empty<(string, int)>();
        public (string Name, int Count)[] TopRedrawDrivers = System.Array.Empty<(string, int)>();
    }
}
