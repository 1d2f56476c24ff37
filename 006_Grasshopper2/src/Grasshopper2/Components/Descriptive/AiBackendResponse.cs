namespace Grasshopper2.Components.Descriptive
{
    /// <summary>
    /// What the LLM asked the chat component to do on a given turn.
    /// Exactly one of <see cref="Text"/> / <see cref="ToolCall"/> is non-null;
    /// <see cref="IgnoredParallelToolCalls"/> records how many calls beyond the first
    /// were dropped at the backend. <see cref="ReasoningContent"/> carries the
    /// provider-side reasoning so it can be fed back on the next turn.
    /// </summary>
    public sealed class AiBackendResponse
    {
        /// <summary>
        /// Private so the factory methods below are the only way to build one, each setting exactly
        /// one of Text or ToolCall.
        /// </summary>
        private AiBackendResponse(string text, AiToolCall toolCall, int ignoredParallelToolCalls, string reasoningContent)
        {
            Text = text;
            ToolCall = toolCall;
            IgnoredParallelToolCalls = ignoredParallelToolCalls;
            ReasoningContent = reasoningContent;
        }

        public string Text { get; }
        public AiToolCall ToolCall { get; }

        /// <summary>
        /// Number of tool calls beyond the first that were dropped from a parallel
        /// tool-call response.
        /// </summary>
        public int IgnoredParallelToolCalls { get; }

        /// <summary>Provider-side reasoning trace for this turn, or null if not applicable.</summary>
        public string ReasoningContent { get; }

        /// <summary>
        /// Text replies never carry dropped tool calls, so the count is always zero.
        /// </summary>
        public static AiBackendResponse FromText(string text)
            => new AiBackendResponse(text, null, 0, null);

        public static AiBackendResponse FromText(string text, string reasoningContent)
            => new AiBackendResponse(text, null, 0, reasoningContent);

        public static AiBackendResponse FromToolCall(AiToolCall call)
            => new AiBackendResponse(null, call, 0, null);

        public static AiBackendResponse FromToolCall(AiToolCall call, int ignoredParallelCalls)
            => new AiBackendResponse(null, call, ignoredParallelCalls, null);

        public static AiBackendResponse FromToolCall(AiToolCall call, int ignoredParallelCalls, string reasoningContent)
            => new AiBackendResponse(null, call, ignoredParallelCalls, reasoningContent);
    }

    /// <summary>
    /// Parsed <see cref="AiToolKind.write_behaviour_doc"/> arguments. <see cref="Confirmed"/>
    /// distinguishes the first preview pass from the second pass after the user confirms.
    /// </summary>
    public sealed class AiBehaviourSummary
    {
        /// <summary>
        /// Public construction always starts unconfirmed; the confirmed state can only come from
        /// AsConfirmed.
        /// </summary>
        public AiBehaviourSummary(string text)
            : this(text, confirmed: false)
        {
        }

        private AiBehaviourSummary(string text, bool confirmed)
        {
            Text = text;
            Confirmed = confirmed;
        }

        public string Text { get; }
        public bool Confirmed { get; }

        /// <summary>
        /// Returns the same instance when it is already confirmed, so calling it repeatedly makes
        /// no new copies.
        /// </summary>
        public AiBehaviourSummary AsConfirmed() => Confirmed ? this : new AiBehaviourSummary(Text, confirmed: true);
    }
}
