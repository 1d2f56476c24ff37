using System.Text.Json;
using System.Text.Json.Serialization;

namespace Acp;

/// <summary>Content blocks (text, images, audio, resources), told apart by their "type" tag.</summary>
[JsonConverter(typeof(ContentBlockJsonConverter))]
public abstract record ContentBlock
{
    /// <summary>Each subtype overrides this with the tag ContentBlockJsonConverter reads.</summary>
    [JsonPropertyName("type")]
    public abstract string Type { get; }
}

/// <summary>Text provided to or from an LLM.</summary>
public sealed record TextContentBlock : ContentBlock
{
    [JsonPropertyName("type")]
    public override string Type => "text";

    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("annotations")]
    public Annotations? Annotations { get; init; }

    [JsonPropertyName("text")]
    public required string Text { get; init; }
}

/// <summary>An image provided to or from an LLM.</summary>
public sealed record ImageContentBlock : ContentBlock
{
    [JsonPropertyName("type")]
    public override string Type => "image";

    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("annotations")]
    public Annotations? Annotations { get; init; }

    /// <summary>The base64-encoded image data.</summary>
    [JsonPropertyName("data")]
    public required string Data { get; init; }

    [JsonPropertyName("mimeType")]
    public required string MimeType { get; init; }

    [JsonPropertyName("uri")]
    public string? Uri { get; init; }
}

/// <summary>Optional annotations telling the client how an object is meant to be used or shown.</summary>
public sealed record Annotations
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("audience")]
    public Role[]? Audience { get; init; }

    [JsonPropertyName("lastModified")]
    public string? LastModified { get; init; }

    [JsonPropertyName("priority")]
    public double? Priority { get; init; }
}

/// <summary>The sender or recipient of a message.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<Role>))]
public enum Role
{
    [JsonStringEnumMemberName("assistant")] Assistant,
    [JsonStringEnumMemberName("user")] User,
}

/// <summary>
/// The contents of an embedded resource: text resource contents carry "text", blob resource
/// contents carry base64 "blob"; the one not used is left out of the JSON.
/// </summary>
public sealed record EmbeddedResourceResource
{
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; }

    [JsonPropertyName("mimeType")]
    public string? MimeType { get; init; }

    [JsonPropertyName("uri")]
    public required string Uri { get; init; }

    [JsonPropertyName("text")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Text { get; init; }

    [JsonPropertyName("blob")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Blob { get; init; }
}
