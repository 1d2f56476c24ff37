using System;

namespace Grasshopper2.Components.Descriptive
{
    /// <summary>
    /// One recorded prompt-and-result pair.
    /// </summary>
    public sealed class AiPromptEntry
    {
        /// <summary>
        /// No argument is validated, so any of the strings may be null. The timestamp is stored as
        /// given, with its Kind unchanged.
        /// </summary>
        public AiPromptEntry(DateTime timestamp, string prompt, string response, string source, string modelId)
        {
            Timestamp = timestamp;
            Prompt    = prompt;
            Response  = response;
            Source    = source;
            ModelId   = modelId;
        }

        public DateTime Timestamp { get; }
        public string Prompt { get; }
        public string Response { get; }

        /// <summary>Where the recorded result came from.</summary>
        public string Source { get; }

        /// <summary>Identifier for the model that produced this response.</summary>
        public string ModelId { get; }
    }
}
