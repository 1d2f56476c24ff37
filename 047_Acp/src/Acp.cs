using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;


namespace Acp;


/// <summary>
/// Capabilities for the fs method group.
/// 
/// See protocol docs: [File System](https://agentclientprotocol.com/protocol/file-system)
/// </summary>
public sealed record ClientCapabilities
{
    /// <summary><see href="https://github.com/agentclientprotocol/agent-client-protocol/blob/main/docs/protocol/extensibility.md#the-_meta-field">Extension point</see> for implementations to add custom metadata to capability objects.</summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    /// <summary>File system capabilities supported by the client.
    /// Determines which file operations the agent can request.</summary>
    [JsonPropertyName("fs")]
    public FileSystemCapability Fs { get; init; } = default!;

    /// <summary>Whether the Client support all `terminal/*` methods.</summary>
    [JsonPropertyName("terminal")]
    public bool? Terminal { get; init; }
}


/// <summary>
/// Standard content block (text, images, resources). Used in messages and tool outputs.
/// 
/// See protocol docs: [Content](https://agentclientprotocol.com/protocol/content)
/// </summary>
public sealed record Content
{
    /// <summary><see href="https://github.com/agentclientprotocol/agent-client-protocol/blob/main/docs/protocol/extensibility.md#the-_meta-field">Extension point</see> for implementations to add custom metadata to message objects.</summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    /// <summary>
    /// The property is named ContentValue rather than Content because C# does not let a member
    /// share the name of its enclosing type, so a property called Content inside the Content record
    /// would not compile. The JSON name stays "content" through the attribute, so the wire format
    /// matches ContentChunk and any other message that carries a "content" field. Renaming this
    /// property in C# has no effect on serialization as long as the attribute is kept. Because the
    /// property is required, every object initializer must set it. System.Text.Json also rejects a
    /// payload that has no "content" key, so a Content object is never built with this property
    /// unset through either path. Unlike Meta, it cannot be null just because the field was
    /// omitted.
    /// </summary>
    [JsonPropertyName("content")]
    public required ContentBlock ContentValue { get; init; }
}


/// <summary>
/// A streamed item of content
/// </summary>
public sealed record ContentChunk
{
    /// <summary><see href="https://github.com/agentclientprotocol/agent-client-protocol/blob/main/docs/protocol/extensibility.md#the-_meta-field">Extension point</see> for implementations to add custom metadata to message objects.</summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    /// <summary>
    /// Here the property can be called Content because the enclosing type is ContentChunk, so there
    /// is no clash with the type's own name. It reads the same "content" JSON field that
    /// Content.ContentValue reads. Code that handles both records has to use the two different C#
    /// names for the same wire field. Being required, a streamed chunk that arrives without a
    /// "content" key fails deserialization instead of producing a chunk with a null block. Senders
    /// built in C# also cannot leave it out of an initializer.
    /// </summary>
    [JsonPropertyName("content")]
    public required ContentBlock Content { get; init; }
}


/// <summary>
/// Request to create a new terminal and execute a command.
/// 
/// See protocol docs: [Terminals](https://agentclientprotocol.com/protocol/terminals)
/// </summary>
public sealed record CreateTerminalRequest
{
    /// <summary><see href="https://github.com/agentclientprotocol/agent-client-protocol/blob/main/docs/protocol/extensibility.md#the-_meta-field">Extension point</see> for implementations to add custom metadata to request objects.</summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    /// <summary>Array of command arguments.</summary>
    [JsonPropertyName("args")]
    public string[] Args { get; init; } = default!;

    /// <summary>The command to execute.</summary>
    [JsonPropertyName("command")]
    public required string Command { get; init; }

    /// <summary>Working directory for the command (absolute path).</summary>
    [JsonPropertyName("cwd")]
    public string Cwd { get; init; } = default!;

    /// <summary>Environment variables for the command.</summary>
    [JsonPropertyName("env")]
    public EnvVariable[] Env { get; init; } = default!;

    /// <summary>Maximum number of output bytes to retain.
    /// 
    /// When the limit is exceeded, the Client truncates from the beginning of the output
    /// to stay within the limit.
    /// 
    /// The Client MUST ensure truncation happens at a character boundary to maintain valid
    /// string output, even if this means the retained output is slightly less than the
    /// specified limit.</summary>
    [JsonPropertyName("outputByteLimit")]
    public ulong? OutputByteLimit { get; init; }

    /// <summary>The session ID for this request.</summary>
    [JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }
}


/// <summary>
/// Response containing the ID of the created terminal.
/// </summary>
public sealed record CreateTerminalResponse
{
    /// <summary><see href="https://github.com/agentclientprotocol/agent-client-protocol/blob/main/docs/protocol/extensibility.md#the-_meta-field">Extension point</see> for implementations to add custom metadata to response objects.</summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    /// <summary>The unique identifier for the created terminal.</summary>
    [JsonPropertyName("terminalId")]
    public required string TerminalId { get; init; }
}


/// <summary>
/// The current mode of the session has changed
/// 
/// See protocol docs: [Session Modes](https://agentclientprotocol.com/protocol/session-modes)
/// </summary>
public sealed record CurrentModeUpdate
{
    /// <summary><see href="https://github.com/agentclientprotocol/agent-client-protocol/blob/main/docs/protocol/extensibility.md#the-_meta-field">Extension point</see> for implementations to add custom metadata to update objects.</summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    /// <summary>The ID of the current mode</summary>
    [JsonPropertyName("currentModeId")]
    public required string CurrentModeId { get; init; }
}


/// <summary>
/// A diff representing file modifications that can be shown to the user.
/// </summary>
public sealed record Diff
{
    /// <summary><see href="https://github.com/agentclientprotocol/agent-client-protocol/blob/main/docs/protocol/extensibility.md#the-_meta-field">Extension point</see> for implementations to add custom metadata to diff objects.</summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    /// <summary>The new content after modification.</summary>
    [JsonPropertyName("newText")]
    public required string NewText { get; init; }

    /// <summary>The original content (None for new files)</summary>
    [JsonPropertyName("oldText")]
    public string OldText { get; init; } = default!;

    /// <summary>The file path being modified.</summary>
    [JsonPropertyName("path")]
    public required string Path { get; init; }
}
