using System.Text.Json;
using System.Text.Json.Serialization;

namespace Acp;

/// <summary>An environment variable to set when starting a process.</summary>
public sealed record EnvVariable
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("value")]
    public required string Value { get; init; }
}

/// <summary>An HTTP header to send with requests to an MCP server.</summary>
public sealed record HttpHeader
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("value")]
    public required string Value { get; init; }
}

/// <summary>The file system methods (fs/read_text_file, fs/write_text_file) the client supports.</summary>
public sealed record FileSystemCapability
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("readTextFile")]
    public bool ReadTextFile { get; init; }

    [JsonPropertyName("writeTextFile")]
    public bool WriteTextFile { get; init; }
}

/// <summary>The kind of a permission option, so the client can show it suitably.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<PermissionOptionKind>))]
public enum PermissionOptionKind
{
    [JsonStringEnumMemberName("allow_once")] AllowOnce,
    [JsonStringEnumMemberName("allow_always")] AllowAlways,
    [JsonStringEnumMemberName("reject_once")] RejectOnce,
    [JsonStringEnumMemberName("reject_always")] RejectAlways,
}

/// <summary>One task of the agent's execution plan.</summary>
public sealed record PlanEntry
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("content")]
    public required string Content { get; init; }

    [JsonPropertyName("priority")]
    public required PlanEntryPriority Priority { get; init; }

    [JsonPropertyName("status")]
    public required PlanEntryStatus Status { get; init; }
}

[JsonConverter(typeof(JsonStringEnumConverter<PlanEntryPriority>))]
public enum PlanEntryPriority
{
    [JsonStringEnumMemberName("high")] High,
    [JsonStringEnumMemberName("medium")] Medium,
    [JsonStringEnumMemberName("low")] Low,
}

[JsonConverter(typeof(JsonStringEnumConverter<PlanEntryStatus>))]
public enum PlanEntryStatus
{
    [JsonStringEnumMemberName("pending")] Pending,
    [JsonStringEnumMemberName("in_progress")] InProgress,
    [JsonStringEnumMemberName("completed")] Completed,
}

/// <summary>A command the agent offers to the user.</summary>
public sealed record AvailableCommand
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("description")]
    public required string Description { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }
}

/// <summary>A tool call's id plus the fields that changed, as sent in a permission request.</summary>
public sealed record ToolCallUpdate
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("content")]
    public ToolCallContent[]? Content { get; init; }

    [JsonPropertyName("kind")]
    public ToolKind? Kind { get; init; }

    [JsonPropertyName("locations")]
    public ToolCallLocation[]? Locations { get; init; }

    [JsonPropertyName("rawInput")]
    public JsonElement? RawInput { get; init; }

    [JsonPropertyName("rawOutput")]
    public JsonElement? RawOutput { get; init; }

    [JsonPropertyName("status")]
    public ToolCallStatus? Status { get; init; }

    [JsonPropertyName("title")]
    public string? Title { get; init; }

    [JsonPropertyName("toolCallId")]
    public required string ToolCallId { get; init; }
}

/// <summary>The category of a tool call.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ToolKind>))]
public enum ToolKind
{
    [JsonStringEnumMemberName("read")] Read,
    [JsonStringEnumMemberName("edit")] Edit,
    [JsonStringEnumMemberName("delete")] Delete,
    [JsonStringEnumMemberName("move")] Move,
    [JsonStringEnumMemberName("search")] Search,
    [JsonStringEnumMemberName("execute")] Execute,
    [JsonStringEnumMemberName("think")] Think,
    [JsonStringEnumMemberName("fetch")] Fetch,
    [JsonStringEnumMemberName("switch_mode")] SwitchMode,
    [JsonStringEnumMemberName("other")] Other,
}

/// <summary>The execution status of a tool call.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<ToolCallStatus>))]
public enum ToolCallStatus
{
    [JsonStringEnumMemberName("pending")] Pending,
    [JsonStringEnumMemberName("in_progress")] InProgress,
    [JsonStringEnumMemberName("completed")] Completed,
    [JsonStringEnumMemberName("failed")] Failed,
}

/// <summary>A file location a tool call is reading or changing.</summary>
public sealed record ToolCallLocation
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("line")]
    public uint? Line { get; init; }

    [JsonPropertyName("path")]
    public required string Path { get; init; }
}
