/*
 * Plain records that map session-mode, session-notification and terminal messages to JSON, with
 * each wire name fixed by a JsonPropertyName attribute. Members marked required must be set when a
 * record is created in code, and System.Text.Json rejects a payload that omits any of them. Every
 * record carries an optional "_meta" value held as a raw JsonElement, so its contents are passed
 * along without being parsed into types.
 */
namespace Acp;

public sealed record SessionModeState
{
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("availableModes")]
    public required global::Acp.SessionMode[] AvailableModes { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("currentModeId")]
    public required string CurrentModeId { get; init; }
}

public sealed record SessionNotification
{
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("update")]
    public required global::Acp.SessionUpdate Update { get; init; }
}

public sealed record SetSessionModeRequest
{
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("modeId")]
    public required string ModeId { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }
}

/// <summary>
/// With only the optional Meta member, an empty JSON object is a complete response.
/// </summary>
public sealed record SetSessionModeResponse
{
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }
}

public sealed record Terminal
{
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("terminalId")]
    public required string TerminalId { get; init; }
}

/// <summary>
/// Neither member is required, so both may be null together, for example when the payload carries
/// only "_meta".
/// </summary>
public sealed record TerminalExitStatus
{
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("exitCode")]
    public long? ExitCode { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("signal")]
    public string? Signal { get; init; }
}

public sealed record TerminalOutputRequest
{
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("terminalId")]
    public required string TerminalId { get; init; }
}

public sealed record TerminalOutputResponse
{
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("exitStatus")]
    public global::Acp.TerminalExitStatus? ExitStatus { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("output")]
    public required string Output { get; init; }

    /// <summary>
    /// Because this bool is required, a payload without "truncated" fails deserialization instead
    /// of being read as false.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("truncated")]
    public required bool Truncated { get; init; }
}
