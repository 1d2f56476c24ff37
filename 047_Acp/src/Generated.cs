namespace Acp;
/// <summary>
/// Response from releasing a terminal.
/// 
/// See protocol docs: [Releasing Terminals](https://agentclientprotocol.com/protocol/terminals#releasing-terminals)
/// </summary>
public sealed record ReleaseTerminalResponse
{
    /// <summary>
    /// Extension point for implementations
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }
}
/// <summary>
/// Request for user permission to execute a tool call.
/// 
/// Sent when the agent needs authorization before performing a sensitive operation.
/// 
/// See protocol docs: [Requesting Permission](https://agentclientprotocol.com/protocol/tool-calls#requesting-permission)
/// </summary>
public sealed record RequestPermissionRequest
{
    /// <summary>
    /// Extension point for implementations
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }

    /// <summary>
    /// Available permission options for the user to choose from.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("options")]
    public required PermissionOption[] Options { get; init; }

    /// <summary>
    /// The session ID for this request.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("sessionId")]
    public required string SessionId { get; init; }

    /// <summary>
    /// Details about the tool call requiring permission.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("toolCall")]
    public required ToolCallUpdate ToolCall { get; init; }
}
/// <summary>
/// Response to a permission request.
/// </summary>
public sealed record RequestPermissionResponse
{
    /// <summary>
    /// Extension point for implementations
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }

    /// <summary>
    /// The user's decision on the permission request.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("outcome")]
    public required RequestPermissionOutcome Outcome { get; init; }
}
/// <summary>
/// A resource located at a URI that the agent can access.
/// </summary>
public sealed record ResourceLink
{
    /// <summary>
    /// Extension point for implementations
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }

    /// <summary>
    /// Optional annotations for the resource; null when the link carries none.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("annotations")]
    public Annotations? Annotations { get; init; }

    /// <summary>
    /// Optional and nullable, so a link with no description can be built and compared without
    /// setting it.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("description")]
    public string? Description { get; init; }

    /// <summary>
    /// Optional and held as a plain string, so any media type text is accepted as given and an
    /// absent value stays null.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("mimeType")]
    public string? MimeType { get; init; }

    /// <summary>
    /// Human-readable name.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// Nullable long rather than int, so sizes past 2 GiB fit, and null stays distinct from an
    /// actual size of zero.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("size")]
    public long? Size { get; init; }

    /// <summary>
    /// Optional display title, kept apart from the required Name; either may be set without the
    /// other.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("title")]
    public string? Title { get; init; }

    /// <summary>
    /// URI pointing to the resource.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("uri")]
    public required string Uri { get; init; }
}
/// <summary>
/// The user selected one of the provided options.
/// </summary>
public sealed record SelectedPermissionOutcome
{
    /// <summary>
    /// Extension point for implementations
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }

    /// <summary>
    /// The ID of the option the user selected.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("optionId")]
    public required string OptionId { get; init; }
}
/// <summary>
/// Session capabilities supported by the agent.
///
/// As a baseline, all Agents **MUST** support `session/new`, `session/prompt`, `session/cancel`, and `session/update`.
///
/// Optionally, they **MAY** support other session methods and notifications by specifying additional capabilities.
///
/// Note: `session/load` is still handled by the top-level `load_session` capability. This will be unified in future versions of the protocol.
///
/// See protocol docs: [Session Capabilities](https://agentclientprotocol.com/protocol/initialization#session-capabilities)
/// </summary>
public sealed record SessionCapabilities
{
    /// <summary>
    /// Extension point for implementations
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }
}
/// <summary>
/// A mode the agent can operate in.
///
/// See protocol docs: [Session Modes](https://agentclientprotocol.com/protocol/session-modes)
/// </summary>
public sealed record SessionMode
{
    /// <summary>
    /// Extension point for implementations
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }

    /// <summary>
    /// Optional text describing the mode; null when none is given.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("description")]
    public string? Description { get; init; }

    /// <summary>
    /// Required identifier for the mode, so an object initializer that leaves it out does not
    /// compile. Because the type is a record, two modes with equal members compare equal, but the
    /// array in RequestPermissionRequest.Options is compared by reference, not by its contents.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("id")]
    public required string Id { get; init; }

    /// <summary>
    /// Required display name, kept as a separate member from the Id.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("name")]
    public required string Name { get; init; }
}
