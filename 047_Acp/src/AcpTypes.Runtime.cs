using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
namespace Acp;
/// <summary>Audio provided to or from an LLM.</summary>
public sealed record AudioContentBlock : ContentBlock, IEquatable<AudioContentBlock>
{
    /// <summary>Audio content block tag.</summary>
    [JsonPropertyName("type")]
    public override string Type => "audio";
    /// <summary>The _meta property is reserved by ACP to allow clients and agents to attach additional metadata to their interactions. Implementations MUST NOT make assumptions about values at these keys.</summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; } = null;
    /// <summary>Optional annotations for the client. The client can use annotations to inform how objects are used or displayed</summary>
    [JsonPropertyName("annotations")]
    public Annotations? Annotations { get; init; } = null;
    /// <summary>The base64-encoded audio data.</summary>
    [JsonPropertyName("data")]
    public required string Data { get; init; }
    /// <summary>The MIME type of the audio. Different providers may support different audio types.</summary>
    [JsonPropertyName("mimeType")]
    public required string MimeType { get; init; }
    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("AudioContentBlock");
        builder.Append(" { ");
        // The trailing space is added only when members were printed, so an empty body reads "{ }"
        // rather than "{  }".
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }
    /// <inheritdoc/>
    protected override bool PrintMembers(global::System.Text.StringBuilder builder)
    {
        // The base members are printed first, with a comma added only if the base wrote something,
        // so the output has no leading separator.
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append("Meta = ");
        // The cast and ToString print an empty string when Meta is null, rather than the word
        // null.
        builder.Append(((global::System.Nullable<global::System.Text.Json.JsonElement>)Meta).ToString()!);
        builder.Append(", Annotations = ");
        builder.Append(Annotations);
        builder.Append(", Data = ");
        builder.Append((object?)Data);
        builder.Append(", MimeType = ");
        builder.Append((object?)MimeType);
        return true;
    }
    /// <inheritdoc/>
    public override int GetHashCode()
        => (((base.GetHashCode() * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(Meta)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.Annotations?>.Default.GetHashCode(Annotations)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Data)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(MimeType);
    /// <inheritdoc/>
    public bool Equals(AudioContentBlock? other)
        => (ReferenceEquals(this, other) || (base.Equals((global::Acp.ContentBlock?)other) && (((global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(Meta, other.Meta) && global::System.Collections.Generic.EqualityComparer<global::Acp.Annotations?>.Default.Equals(Annotations, other.Annotations)) && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(Data, other.Data)) && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(MimeType, other.MimeType))));
    /// <summary>
    /// SetsRequiredMembers lets this copy constructor, which `with` expressions use, build the
    /// record without object-initializer syntax for the required Data and MimeType. Every property
    /// has to be copied here, or a `with` copy silently loses it.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private AudioContentBlock(AudioContentBlock original)
        : base(original)
    {
        Meta = original.Meta;
        Annotations = original.Annotations;
        Data = original.Data;
        MimeType = original.MimeType;
    }
    /// <summary>Initializes a new <see cref="AudioContentBlock"/>.</summary>
    public AudioContentBlock()
    {
    }
}
/// <summary>A resource that the server is capable of reading, included in a prompt or tool call result.</summary>
public sealed record ResourceLinkContentBlock : ContentBlock, IEquatable<ResourceLinkContentBlock>
{
    /// <summary>Resource-link content block tag.</summary>
    [JsonPropertyName("type")]
    public override string Type => "resource_link";
    /// <summary>The _meta property is reserved by ACP to allow clients and agents to attach additional metadata to their interactions. Implementations MUST NOT make assumptions about values at these keys.</summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; } = null;
    /// <summary>Optional annotations for the client. The client can use annotations to inform how objects are used or displayed</summary>
    [JsonPropertyName("annotations")]
    public Annotations? Annotations { get; init; } = null;
    /// <summary>A description of what this resource represents.</summary>
    [JsonPropertyName("description")]
    public string? Description { get; init; } = null;
    /// <summary>The MIME type of the resource content, if known.</summary>
    [JsonPropertyName("mimeType")]
    public string? MimeType { get; init; } = null;
    /// <summary>Intended for programmatic or logical use, but can be used as a display name fallback if title isn’t present.</summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }
    /// <summary>The size of the resource content in bytes, if known.</summary>
    [JsonPropertyName("size")]
    public long? Size { get; init; } = null;
    /// <summary>Intended for UI and end-user contexts — optimized to be human-readable and easily understood, even by those unfamiliar with domain-specific terminology. If not provided, the name should be used for display.</summary>
    [JsonPropertyName("title")]
    public string? Title { get; init; } = null;
    /// <summary>The URI of the resource.</summary>
    [JsonPropertyName("uri")]
    public required string Uri { get; init; }
    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("ResourceLinkContentBlock");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }
    /// <inheritdoc/>
    protected override bool PrintMembers(global::System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append("Meta = ");
        builder.Append(((global::System.Nullable<global::System.Text.Json.JsonElement>)Meta).ToString()!);
        builder.Append(", Annotations = ");
        builder.Append(Annotations);
        builder.Append(", Description = ");
        builder.Append((object?)Description);
        builder.Append(", MimeType = ");
        builder.Append((object?)MimeType);
        builder.Append(", Name = ");
        builder.Append((object?)Name);
        builder.Append(", Size = ");
        // A null Size prints as an empty string through Nullable<long>.ToString.
        builder.Append(((global::System.Nullable<long>)Size).ToString()!);
        builder.Append(", Title = ");
        builder.Append((object?)Title);
        builder.Append(", Uri = ");
        builder.Append((object?)Uri);
        return true;
    }
    /// <inheritdoc/>
    public override int GetHashCode()
        => (((((((base.GetHashCode() * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(Meta)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.Annotations?>.Default.GetHashCode(Annotations)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(Description)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(MimeType)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Name)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<long?>.Default.GetHashCode(Size)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(Title)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Uri);
    /// <inheritdoc/>
    public bool Equals(ResourceLinkContentBlock? other)
        => (ReferenceEquals(this, other) || (base.Equals((global::Acp.ContentBlock?)other) && (((((((global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(Meta, other.Meta) && global::System.Collections.Generic.EqualityComparer<global::Acp.Annotations?>.Default.Equals(Annotations, other.Annotations)) && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(Description, other.Description)) && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(MimeType, other.MimeType)) && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(Name, other.Name)) && global::System.Collections.Generic.EqualityComparer<long?>.Default.Equals(Size, other.Size)) && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(Title, other.Title)) && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(Uri, other.Uri))));
    /// <summary>
    /// The copy must assign every property. Any property that is left out is reset to its default
    /// on a `with` copy.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private ResourceLinkContentBlock(ResourceLinkContentBlock original)
        : base(original)
    {
        Meta = original.Meta;
        Annotations = original.Annotations;
        Description = original.Description;
        MimeType = original.MimeType;
        Name = original.Name;
        Size = original.Size;
        Title = original.Title;
        Uri = original.Uri;
    }
    /// <summary>Initializes a new <see cref="ResourceLinkContentBlock"/>.</summary>
    public ResourceLinkContentBlock()
    {
    }
}
/// <summary>The contents of a resource, embedded into a prompt or tool call result.</summary>
public sealed record ResourceContentBlock : ContentBlock, IEquatable<ResourceContentBlock>
{
    /// <summary>Embedded-resource content block tag.</summary>
    [JsonPropertyName("type")]
    public override string Type => "resource";
    /// <summary>The _meta property is reserved by ACP to allow clients and agents to attach additional metadata to their interactions. Implementations MUST NOT make assumptions about values at these keys.</summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; } = null;
    /// <summary>Optional annotations for the client. The client can use annotations to inform how objects are used or displayed</summary>
    [JsonPropertyName("annotations")]
    public Annotations? Annotations { get; init; } = null;
    /// <summary>The embedded resource payload.</summary>
    [JsonPropertyName("resource")]
    public required EmbeddedResourceResource Resource { get; init; }
    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("ResourceContentBlock");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }
    /// <inheritdoc/>
    protected override bool PrintMembers(global::System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append("Meta = ");
        builder.Append(((global::System.Nullable<global::System.Text.Json.JsonElement>)Meta).ToString()!);
        builder.Append(", Annotations = ");
        builder.Append(Annotations);
        builder.Append(", Resource = ");
        builder.Append((object?)Resource);
        return true;
    }
    /// <inheritdoc/>
    public override int GetHashCode()
        => ((base.GetHashCode() * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(Meta)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.Annotations?>.Default.GetHashCode(Annotations)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.EmbeddedResourceResource>.Default.GetHashCode(Resource);
    /// <inheritdoc/>
    public bool Equals(ResourceContentBlock? other)
        => (ReferenceEquals(this, other) || (base.Equals((global::Acp.ContentBlock?)other) && ((global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(Meta, other.Meta) && global::System.Collections.Generic.EqualityComparer<global::Acp.Annotations?>.Default.Equals(Annotations, other.Annotations)) && global::System.Collections.Generic.EqualityComparer<global::Acp.EmbeddedResourceResource>.Default.Equals(Resource, other.Resource))));
    /// <summary>
    /// Resource is copied by reference, so a `with` copy shares the same EmbeddedResourceResource
    /// instance.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private ResourceContentBlock(ResourceContentBlock original)
        : base(original)
    {
        Meta = original.Meta;
        Annotations = original.Annotations;
        Resource = original.Resource;
    }
    /// <summary>Initializes a new <see cref="ResourceContentBlock"/>.</summary>
    public ResourceContentBlock()
    {
    }
}
/// <summary>
/// This converts the abstract ContentBlock to and from JSON, choosing the concrete record by the
/// "type" property. It throws JsonException for any tag it does not know.
/// </summary>
internal sealed class ContentBlockJsonConverter : JsonConverter<ContentBlock>
{
    /// <inheritdoc/>
    public override ContentBlock? Read(ref Utf8JsonReader reader, global::System.Type typeToConvert, JsonSerializerOptions options)
    {
        // The whole value is buffered into a JsonDocument first because the "type" property may
        // come anywhere in the object, so the concrete kind cannot be chosen until the object has
        // been read in full. The reader ends up past the value, as a converter's Read requires.
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;
        // A missing "type" gives null, and so does a "type" that is JSON null. Either case falls
        // through to the default arm and throws. A "type" that is a number or object makes
        // GetString throw InvalidOperationException rather than JsonException.
        string? discriminator = root.TryGetProperty("type", out var discriminatorElement) ? discriminatorElement.GetString() : null;
        // The tags must match the Type overrides on each concrete record, for example "audio" on
        // AudioContentBlock and "resource_link" on ResourceLinkContentBlock. A new ContentBlock
        // kind needs its own arm here, or reading it fails with "Unknown ContentBlock type".
        // Matching is exact and case-sensitive.
        return discriminator switch
        {
            "text" => root.Deserialize<global::Acp.TextContentBlock>(options),
            "image" => root.Deserialize<global::Acp.ImageContentBlock>(options),
            "audio" => root.Deserialize<global::Acp.AudioContentBlock>(options),
            "resource_link" => root.Deserialize<global::Acp.ResourceLinkContentBlock>(options),
            "resource" => root.Deserialize<global::Acp.ResourceContentBlock>(options),
            _ => throw new JsonException($"Unknown ContentBlock type: {discriminator}"),
        };
    }
    /// <inheritdoc/>
    public override void Write(Utf8JsonWriter writer, ContentBlock value, JsonSerializerOptions options)
    {
        // Serializing with the runtime type writes every property of the concrete record,
        // including its Type tag, which Read uses on the way back. This only avoids recursing into
        // this converter if the concrete records are not themselves bound to it.
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
/// <summary>The outcome of the permission request.</summary>
[JsonConverter(typeof(global::Acp.RequestPermissionOutcomeJsonConverter))]
public abstract record RequestPermissionOutcome : IEquatable<RequestPermissionOutcome>
{
    /// <summary>Request permission outcome.</summary>
    [JsonPropertyName("outcome")]
    public abstract string Outcome { get; }
    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("RequestPermissionOutcome");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }
    /// <inheritdoc/>
    protected virtual bool PrintMembers(global::System.Text.StringBuilder builder)
    {
        // This throws InsufficientExecutionStackException, not a crash, if printing nested records
        // runs too deep.
        global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Outcome = ");
        builder.Append((object?)Outcome);
        return true;
    }
    /// <inheritdoc/>
    public override int GetHashCode()
        => global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(EqualityContract);
    /// <inheritdoc/>
    public virtual bool Equals(RequestPermissionOutcome? other)
        => (ReferenceEquals(this, other) || ((other is not null) && (EqualityContract == other.EqualityContract)));
    /// <inheritdoc/>
    protected RequestPermissionOutcome(RequestPermissionOutcome original)
    {
    }
    /// <summary>Initializes a new <see cref="RequestPermissionOutcome"/>.</summary>
    protected RequestPermissionOutcome()
    {
    }
}
/// <summary>The prompt turn was cancelled before the user chose an option.</summary>
/// <remarks>When a client cancels a prompt turn via `session/cancel`, it knows that it will not be interested in the results of any subsequent tool calls.</remarks>
public sealed record CancelledRequestPermissionOutcome : RequestPermissionOutcome, IEquatable<CancelledRequestPermissionOutcome>
{
    /// <summary>Cancelled outcome discriminator.</summary>
    [JsonPropertyName("outcome")]
    public override string Outcome => "cancelled";
    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("CancelledRequestPermissionOutcome");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }
    /// <inheritdoc/>
    protected override bool PrintMembers(global::System.Text.StringBuilder builder) => base.PrintMembers(builder);
    /// <inheritdoc/>
    public override int GetHashCode() => base.GetHashCode();
    /// <inheritdoc/>
    public bool Equals(CancelledRequestPermissionOutcome? other) => (ReferenceEquals(this, other) || base.Equals((global::Acp.RequestPermissionOutcome?)other));
    /// <summary>
    /// This copy constructor has no state of its own to copy, since the cancelled outcome carries
    /// only its fixed tag.
    /// </summary>
    private CancelledRequestPermissionOutcome(CancelledRequestPermissionOutcome original)
        : base(original)
    {
    }
    /// <summary>Initializes a new <see cref="CancelledRequestPermissionOutcome"/>.</summary>
    public CancelledRequestPermissionOutcome()
    {
    }
}
/// <summary>The user selected one of the provided options.</summary>
public sealed record SelectedRequestPermissionOutcome : RequestPermissionOutcome, IEquatable<SelectedRequestPermissionOutcome>
{
    /// <summary>Selected outcome discriminator.</summary>
    [JsonPropertyName("outcome")]
    public override string Outcome => "selected";
    /// <summary>The _meta property is reserved by ACP to allow clients and agents to attach additional metadata to their interactions. Implementations MUST NOT make assumptions about values at these keys.</summary>
    [JsonPropertyName("_meta")]
    public JsonElement? Meta { get; init; } = null;
    /// <summary>The ID of the option the user selected.</summary>
    [JsonPropertyName("optionId")]
    public required string OptionId { get; init; }
    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("SelectedRequestPermissionOutcome");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }
    /// <inheritdoc/>
    protected override bool PrintMembers(global::System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append("Meta = ");
        builder.Append(((global::System.Nullable<global::System.Text.Json.JsonElement>)Meta).ToString()!);
        builder.Append(", OptionId = ");
        builder.Append((object?)OptionId);
        return true;
    }
    /// <inheritdoc/>
    public override int GetHashCode()
        => (base.GetHashCode() * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(Meta)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(OptionId);
    /// <inheritdoc/>
    public bool Equals(SelectedRequestPermissionOutcome? other)
        => (ReferenceEquals(this, other) || (base.Equals((global::Acp.RequestPermissionOutcome?)other) && (global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(Meta, other.Meta) && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(OptionId, other.OptionId))));
    /// <summary>
    /// OptionId is required, so this attribute lets the copy constructor used by `with` compile
    /// without an initializer.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private SelectedRequestPermissionOutcome(SelectedRequestPermissionOutcome original)
        : base(original)
    {
        Meta = original.Meta;
        OptionId = original.OptionId;
    }
    /// <summary>Initializes a new <see cref="SelectedRequestPermissionOutcome"/>.</summary>
    public SelectedRequestPermissionOutcome()
    {
    }
}
/// <summary>
/// This chooses the outcome record by the "outcome" property rather than "type". Cancelled carries
/// no fields, while selected carries optionId.
/// </summary>
internal sealed class RequestPermissionOutcomeJsonConverter : JsonConverter<RequestPermissionOutcome>
{
    /// <inheritdoc/>
    public override RequestPermissionOutcome? Read(ref Utf8JsonReader reader, global::System.Type typeToConvert, JsonSerializerOptions options)
    {
        // The object is buffered so the "outcome" property can be found wherever it sits. Every
        // outcome kind is then read from the same parsed element.
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;
        // A missing or null "outcome" reaches the default arm and throws JsonException. A
        // non-string value makes GetString throw InvalidOperationException instead.
        string? discriminator = root.TryGetProperty("outcome", out var discriminatorElement) ? discriminatorElement.GetString() : null;
        // The tags must stay in step with the Outcome overrides, "cancelled" and "selected". An
        // unknown outcome is rejected here and is never mapped to a default.
        return discriminator switch
        {
            "cancelled" => root.Deserialize<global::Acp.CancelledRequestPermissionOutcome>(options),
            "selected" => root.Deserialize<global::Acp.SelectedRequestPermissionOutcome>(options),
            _ => throw new JsonException($"Unknown RequestPermissionOutcome outcome: {discriminator}"),
        };
    }
    /// <inheritdoc/>
    public override void Write(Utf8JsonWriter writer, RequestPermissionOutcome value, JsonSerializerOptions options)
    {
        // Writing uses the concrete type, so SelectedRequestPermissionOutcome also writes optionId
        // and _meta, and every kind writes its "outcome" tag for Read to use.
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
/// <summary>An update sent for a session, told apart by its session update tag.</summary>
[JsonConverter(typeof(global::Acp.SessionUpdateJsonConverter))]
public abstract record SessionUpdate : IEquatable<SessionUpdate>
{
    /// <summary>Session update variant discriminator.</summary>
    [JsonPropertyName("sessionUpdate")]
    public abstract string SessionUpdateTag { get; }
    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("SessionUpdate");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }
    /// <inheritdoc/>
    protected virtual bool PrintMembers(global::System.Text.StringBuilder builder)
    {
        // This guards against deep recursion when printing nested records, throwing
        // InsufficientExecutionStackException before the stack runs out.
        global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("SessionUpdateTag = ");
        builder.Append((object?)SessionUpdateTag);
        return true;
    }
    /// <inheritdoc/>
    public override int GetHashCode()
        => global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(EqualityContract);
    /// <inheritdoc/>
    public virtual bool Equals(SessionUpdate? other)
        => (ReferenceEquals(this, other) || ((other is not null) && (EqualityContract == other.EqualityContract)));
    /// <inheritdoc/>
    protected SessionUpdate(SessionUpdate original)
    {
    }
    /// <summary>Initializes a new <see cref="SessionUpdate"/>.</summary>
    protected SessionUpdate()
    {
    }
}
