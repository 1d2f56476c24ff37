/*
 * Models the content a tool call can produce as a closed set of records, each marked by a "type"
 * string, and converts them to and from JSON. Reading buffers the object, looks up "type" and
 * deserializes the matching record. Writing serializes by runtime type, so each subtype's own
 * properties appear. A tag that is missing or not recognized throws JsonException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Acp;

/// <summary>Content produced by a tool call.</summary>
[JsonConverter(typeof(ToolCallContentJsonConverter))]
public abstract record ToolCallContent
{
    /// <summary>
    /// Read picks the record by this key, so every subtype must return a fixed, distinct value.
    /// </summary>
    [JsonPropertyName("type")]
    public abstract string Type { get; }
}

/// <summary>Standard content block (same as ContentBlock).</summary>
public sealed record ContentToolCallContent : ToolCallContent
{
    /// <summary>
    /// Must equal the "content" case in Read, or written values will not read back.
    /// </summary>
    [JsonPropertyName("type")]
    public override string Type => "content";

    [JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    [JsonPropertyName("content")]
    public required ContentBlock Content { get; init; }
}

/// <summary>File modification shown as a diff.</summary>
public sealed record DiffToolCallContent : ToolCallContent
{
    /// <summary>
    /// Must equal the "diff" case in Read.
    /// </summary>
    [JsonPropertyName("type")]
    public override string Type => "diff";

    [JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    /// <summary>The new content after modification</summary>
    [JsonPropertyName("newText")]
    public required string NewText { get; init; }

    /// <summary>The original content (None for new files)</summary>
    [JsonPropertyName("oldText")]
    public string? OldText { get; init; }

    /// <summary>The file path being modified</summary>
    [JsonPropertyName("path")]
    public required string Path { get; init; }
}

/// <summary>Real-time terminal output that can be embedded in tool calls.</summary>
public sealed record TerminalToolCallContent : ToolCallContent
{
    /// <summary>
    /// Must equal the "terminal" case in Read.
    /// </summary>
    [JsonPropertyName("type")]
    public override string Type => "terminal";

    [JsonPropertyName("_meta")]
    public System.Text.Json.JsonElement? Meta { get; init; }

    [JsonPropertyName("terminalId")]
    public required string TerminalId { get; init; }
}

[SuppressMessage("Style", "IDE0072:Add missing cases", Justification = "JsonElement does not have a None value.")]
internal sealed class ToolCallContentJsonConverter : JsonConverter<ToolCallContent>
{
    public override ToolCallContent Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Buffers the whole object so "type" is found wherever it sits among the properties; the
        // document is disposed on return, after the subtype has been read from it.
        using var doc = System.Text.Json.JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;
        // A missing "type" yields null, which reaches the throwing default arm; a non-string
        // "type" makes GetString throw InvalidOperationException instead.
        var typeName = root.TryGetProperty("type", out var typeElement) ? typeElement.GetString() : null;

        return typeName switch
        {
            "content" => System.Text.Json.JsonSerializer.Deserialize<ContentToolCallContent>(root, options)!,
            "diff" => System.Text.Json.JsonSerializer.Deserialize<DiffToolCallContent>(root, options)!,
            "terminal" => System.Text.Json.JsonSerializer.Deserialize<TerminalToolCallContent>(root, options)!,
            _ => throw new System.Text.Json.JsonException($"Unknown ToolCallContent type: {typeName}"),
        };
    }

    /// <summary>
    /// Passing the runtime type writes the subtype's fields, not only the base's Type.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, ToolCallContent value, JsonSerializerOptions options)
            => System.Text.Json.JsonSerializer.Serialize(writer, value, value.GetType(), options);
}
