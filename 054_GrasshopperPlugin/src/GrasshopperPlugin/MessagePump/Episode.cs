namespace GrasshopperPlugin.MessagePump
{
    sealed class Episode
    {
        public EpisodeKind Kind;
        public long StartMs;
        /// <summary>
        /// So an episode that starts at 0 ms and ends at 0 ms looks still open.
        /// </summary>
        public long EndMs;   // 0 while still open
        public bool IsOpen => EndMs == 0;
        /// <summary>
        /// While open, the length runs up to the caller's clock, e.g. StartMs 1000 and now 4500
        /// give 3500.
        /// </summary>
        public long DurationMs(long now) => (IsOpen ? now : EndMs) - StartMs;

        /// <summary>Messages with their counts.</summary>
        public (uint Message, int Count)[] Top = System.Array.Empty<(uint, int)>();

        /// <summary>
        /// Empty rather than null, so readers need no null check.
        /// </summary>
        public string Capture = string.Empty;

        /// <summary>What the UI was doing while it was failing to respond.</summary>
        public string GuiState = string.Empty;

        /// <summary>Why the episode ended.</summary>
        public string EndReason = string.Empty;
    }
}
