using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Acp;
#if OTHER_VERSION // another version, and nothing calls it

/// <summary>Different types of updates that can be sent during session processing.</summary>
[JsonConverter(typeof(SessionUpdateJsonConverter))]
public abstract record SessionUpdate
{
    /// <summary>
    /// Written under "sessionUpdate", the same key Read switches on to choose the subtype.
    /// </summary>
    [JsonPropertyName("sessionUpdate")]
    public abstract string SessionUpdateTag { get; }
}
#endif

/// <summary>Session update types for agent to client notifications.</summary>
public sealed record PlanSessionUpdate : SessionUpdate
{
    /// <summary>
    /// Must equal the "plan" case in the converter's Read, or written plans will not read back.
    /// </summary>
    [JsonPropertyName("sessionUpdate")]
    public override string SessionUpdateTag => "plan";

    /// <summary>Extension point for implementations</summary>
    [JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    /// <summary>The agent's plan for the session</summary>
    [JsonPropertyName("entries")]
    public required PlanEntry[] Entries { get; init; }
}

/// <summary>Session update types for agent to client notifications.</summary>
public sealed record AvailableCommandsUpdateSessionUpdate : SessionUpdate
{
    [JsonPropertyName("sessionUpdate")]
    public override string SessionUpdateTag => "available_commands_update";

    /// <summary>Extension point for implementations</summary>
    [JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    /// <summary>Commands the agent can execute</summary>
    [JsonPropertyName("availableCommands")]
    public required AvailableCommand[] AvailableCommands { get; init; }
}

/// <summary>Session update types for agent to client notifications.</summary>
public sealed record CurrentModeUpdateSessionUpdate : SessionUpdate
{
    [JsonPropertyName("sessionUpdate")]
    public override string SessionUpdateTag => "current_mode_update";

    /// <summary>Extension point for implementations</summary>
    [JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    /// <summary>The current operating mode ID</summary>
    [JsonPropertyName("currentModeId")]
    public required string CurrentModeId { get; init; }
}

[SuppressMessage("Style", "IDE0072:Add missing cases", Justification = "JsonElement does not have a None value.")]
internal sealed class SessionUpdateJsonConverter : JsonConverter<SessionUpdate>
{
    public override SessionUpdate Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Buffers the whole object so the tag can be found wherever it sits among the properties;
        // the document is disposed on return, after the chosen subtype has been read from it.
        using var doc = System.Text.Json.JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;
        // A missing tag yields null, which falls through to the unknown-tag exception below.
        var typeName = root.TryGetProperty("sessionUpdate", out var typeElement) ? typeElement.GetString() : null;

        // Every tag here must equal the SessionUpdateTag of its record, or values written by Write
        // will not read back.
        return typeName switch
        {
            "user_message_chunk" => System.Text.Json.JsonSerializer.Deserialize<UserMessageChunkSessionUpdate>(root, options)!,
            "agent_message_chunk" => System.Text.Json.JsonSerializer.Deserialize<AgentMessageChunkSessionUpdate>(root, options)!,
            "agent_thought_chunk" => System.Text.Json.JsonSerializer.Deserialize<AgentThoughtChunkSessionUpdate>(root, options)!,
            "tool_call" => System.Text.Json.JsonSerializer.Deserialize<ToolCallSessionUpdate>(root, options)!,
            "tool_call_update" => System.Text.Json.JsonSerializer.Deserialize<ToolCallUpdateSessionUpdate>(root, options)!,
            "plan" => System.Text.Json.JsonSerializer.Deserialize<PlanSessionUpdate>(root, options)!,
            "available_commands_update" => System.Text.Json.JsonSerializer.Deserialize<AvailableCommandsUpdateSessionUpdate>(root, options)!,
            "current_mode_update" => System.Text.Json.JsonSerializer.Deserialize<CurrentModeUpdateSessionUpdate>(root, options)!,
            _ => throw new System.Text.Json.JsonException($"Unknown SessionUpdate sessionUpdate: {typeName}"),
        };
    }

    /// <summary>
    /// Serializing by the runtime type writes the subtype's own properties; the base type exposes
    /// only the tag.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, SessionUpdate value, JsonSerializerOptions options)
            => System.Text.Json.JsonSerializer.Serialize(writer, value, value.GetType(), options);
}
