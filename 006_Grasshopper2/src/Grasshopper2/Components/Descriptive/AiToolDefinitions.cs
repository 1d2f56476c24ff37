/*
 * Defines the provider-agnostic tool catalogue offered to the model. AiTool holds a name, a prose
 * description and a JSON Schema text for the arguments, and AiToolCall holds what the model sent
 * back. AiTools builds five fixed AiTool instances whose names come from string constants, so code
 * that receives an AiToolCall can compare its Name against the same constants. The schemas stay as
 * raw JSON strings until a backend parses them while serialising the catalogue. All gathers the
 * five tools into one array for a request.
 */
namespace Grasshopper2.Components.Descriptive
{
    /// <summary>
    /// A single tool exposed to a model. Split from <see cref="AiToolCall"/>, which carries the
    /// *invocation* the model produced.
    /// </summary>
    public sealed class AiTool
    {
        /// <summary>
        /// Stores all three strings as given, without checks. A null or malformed schema is left to
        /// the backend; AnthropicAiBackend replaces a blank or unparsable schema with an empty
        /// object.
        /// </summary>
        public AiTool(string name, string description, string parametersJsonSchema)
        {
            Name                 = name;
            Description          = description;
            ParametersJsonSchema = parametersJsonSchema;
        }

        public string Name { get; }
        public string Description { get; }
        public string ParametersJsonSchema { get; }
    }

    /// <summary>
    /// A tool invocation produced by a model: the call id, the tool name and the JSON arguments.
    /// </summary>
    public sealed class AiToolCall
    {
        /// <summary>
        /// In AnthropicAiBackend the Id is sent back as the tool_use block id, which a later tool
        /// result refers to. ArgumentsJson is kept as unparsed JSON text.
        /// </summary>
        public AiToolCall(string id, string name, string argumentsJson)
        {
            Id            = id;
            Name          = name;
            ArgumentsJson = argumentsJson;
        }

        public string Id { get; }
        public string Name { get; }
        public string ArgumentsJson { get; }
    }

    /// <summary>
    /// Definitions of the five tools the chat backend exposes. Constant names live in this static
    /// class (not inlined as string literals) so a provider/parser can pattern-match on them. The
    /// catalogue is provider-agnostic; each backend serialises it into its own tool-definition
    /// wire shape.
    /// </summary>
    public static class AiTools
    {
        /// <summary>
        /// nameof yields each constant's own identifier, so Clarification holds the text
        /// "Clarification". Renaming a constant therefore also renames the tool the model sees and
        /// must call.
        /// </summary>
        public const string Clarification = nameof(Clarification);
        public const string Compilation = nameof(Compilation);
        public const string Description = nameof(Description);
        public const string Explanation = nameof(Explanation);
        public const string Abandonment = nameof(Abandonment);

        /// <summary>
        /// The schema requires question and options, while allowMultiple is optional. The 2-5
        /// option limit appears only in prose, so the schema itself does not enforce it.
        /// </summary>
        public static readonly AiTool Clarify = new AiTool(
            Clarification,
            "Ask the user a multiple-choice clarifying question when the prompt is ambiguous. Provide 2-5 plausible options and always include a 'pick the most common choice' fallback. Do NOT use this tool for free-form follow-up; use it only when the user has a meaningful decision to make.",
            @"{
  ""type"": ""object"",
  ""properties"": {
    ""question"": {
      ""type"": ""string"",
      ""description"": ""The clarifying question in plain English.""
    },
    ""options"": {
      ""type"": ""array"",
      ""items"": { ""type"": ""string"" },
      ""description"": ""The choices to present to the user. 2-5 entries. Always include one that lets the user defer (e.g. 'pick the most common option').""
    },
    ""allowMultiple"": {
      ""type"": ""boolean"",
      ""description"": ""True if the user may select more than one option.""
    }
  },
  ""required"": [""question"", ""options""]
}");

        /// <summary>
        /// Both source and behaviourSummary are required. The restrictions in the description (one
        /// subclass, no reflection, networking, file writes or processes) are stated to the model;
        /// nothing in this definition enforces them.
        /// </summary>
        public static readonly AiTool Compile = new AiTool(
            Compilation,
            "Submit the final implementation. The source must define a single concrete subclass of AiComponentLogic with no other top-level types, and must not reference System.Reflection, System.Net, System.IO file-write APIs, or System.Diagnostics.Process. The behaviourSummary should be 1-3 short sentences a non-programmer can read to confirm the code matches their intent.",
            @"{
  ""type"": ""object"",
  ""properties"": {
    ""source"": {
      ""type"": ""string"",
      ""description"": ""Complete C# source defining a single AiComponentLogic subclass.""
    },
    ""behaviourSummary"": {
      ""type"": ""string"",
      ""description"": ""Plain-English description of what the generated component does, for the user to confirm matches intent.""
    }
  },
  ""required"": [""source"", ""behaviourSummary""]
}");

        /// <summary>
        /// The Grasshopper2-only scope and the limit of five results are promised to the model in
        /// the description; this definition does not enforce either.
        /// </summary>
        public static readonly AiTool Describe = new AiTool(
            Description,
            "Look up GRASSHOPPER2 SDK symbols by keyword or partial name. SCOPE: this tool ONLY indexes types in the Grasshopper2.* namespace. It does NOT cover RhinoCommon (Rhino.Geometry.*, Rhino.*), System.*, Eto.*, or any other library -- you already know those from training and must use them directly. Returns up to 5 matching entries with full name, signature, and a one-line summary. Call this BEFORE writing any GRASSHOPPER2 method call you are not 100% certain about. Do not call this tool for non-Grasshopper2 symbols; you will get zero hits and should never retry a non-Grasshopper2 query.",
            @"{
  ""type"": ""object"",
  ""properties"": {
    ""query"": {
      ""type"": ""string"",
      ""description"": ""Keyword, partial name, or topic tag. Examples: 'NumberParameter', 'data access', 'tree', 'GetItem'.""
    }
  },
  ""required"": [""query""]
}");

        /// <summary>
        /// Takes one required topic string. The description tells the model that an unknown topic
        /// returns an empty string rather than an error.
        /// </summary>
        public static readonly AiTool Explain = new AiTool(
            Explanation,
            "Fetch a worked code example for a Grasshopper2 idiom. Use this for pattern-level questions ('simple-component', 'list-input', 'tree-iteration') rather than specific symbol lookups. Returns the example as a code block, or an empty string if no example exists for the requested topic.",
            @"{
  ""type"": ""object"",
  ""properties"": {
    ""topic"": {
      ""type"": ""string"",
      ""description"": ""Topic identifier, e.g. 'simple-component', 'list-input'.""
    }
  },
  ""required"": [""topic""]
}");

        /// <summary>
        /// The only argument, reason, is required, and the description tells the model the
        /// conversation ends after this call.
        /// </summary>
        public static readonly AiTool Abandon = new AiTool(
            Abandonment,
            "Give up on the current request. Use this when the prompt is impossible, contradictory, out of scope (not a Grasshopper2 component), or when prior clarifications have made it clear the user does not actually want the component generated. Provide a short, plain-English reason the user can read; do not blame the user, just state what cannot be done. This is terminal -- the conversation ends after this call. Do not use it instead of Clarification when a clarifying question would actually unblock you.",
            @"{
  ""type"": ""object"",
  ""properties"": {
    ""reason"": {
      ""type"": ""string"",
      ""description"": ""Plain-English explanation of why the request cannot be fulfilled. One or two sentences.""
    }
  },
  ""required"": [""reason""]
}");

        /// <summary>
        /// Static fields initialise in textual order, so the five tools already exist when this
        /// array is built. Moving All above them would fill it with nulls.
        /// </summary>
        public static readonly AiTool[] All = { Clarify, Compile, Describe, Explain, Abandon };
    }
}
