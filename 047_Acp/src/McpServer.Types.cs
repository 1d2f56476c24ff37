/*
 * Defines the HTTP, SSE and stdio MCP server kinds and a converter that reads and writes them
 * polymorphically. Read buffers the whole JSON object and picks the subtype from its "type" tag,
 * where a missing tag means stdio and an unknown tag is rejected. Write serializes by runtime
 * type.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Acp;

/// <summary>An MCP server reached over HTTP.</summary>
public sealed record HttpMcpServer : McpServer
{
    [JsonPropertyName("type")]
    public override string Type => "http";

    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("headers")]
    public required HttpHeader[] Headers { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("url")]
    public required string Url { get; init; }
}

/// <summary>An MCP server reached over server-sent events.</summary>
public sealed record SseMcpServer : McpServer
{
    [JsonPropertyName("type")]
    public override string Type => "sse";

    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("headers")]
    public required HttpHeader[] Headers { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("url")]
    public required string Url { get; init; }
}

/// <summary>An MCP server started as a local process; the protocol gives this kind no "type" tag.</summary>
public sealed record StdioMcpServer : McpServer
{
    /// <summary>
    /// Ignored so a written stdio server has no "type" property, which is exactly how Read
    /// recognizes it.
    /// </summary>
    [JsonIgnore]
    public override string Type => "stdio";

    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("args")]
    public required string[] Args { get; init; }

    [JsonPropertyName("command")]
    public required string Command { get; init; }

    [JsonPropertyName("env")]
    public required EnvVariable[] Env { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }
}

internal sealed class McpServerJsonConverter : JsonConverter<McpServer>
{
    public override McpServer Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // ParseValue consumes the whole object and leaves the reader just past it, as a
        // converter's Read must. Disposing the document frees its pooled buffers.
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;
        // A server with no "type" is a stdio server.
        var typeName = root.TryGetProperty("type", out var typeElement) ? typeElement.GetString() : null;

        // An explicit "type": null also reads as stdio, because GetString returns null for a JSON
        // null.
        return typeName switch
        {
            "http" => root.Deserialize<HttpMcpServer>(options)!,
            "sse" => root.Deserialize<SseMcpServer>(options)!,
            null => root.Deserialize<StdioMcpServer>(options)!,
            _ => throw new JsonException($"Unknown McpServer type: {typeName}"),
        };
    }

    /// <summary>
    /// Using the runtime type writes the concrete record's own properties, such as url or command.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, McpServer value, JsonSerializerOptions options)
            => JsonSerializer.Serialize(writer, value, value.GetType(), options);
}
