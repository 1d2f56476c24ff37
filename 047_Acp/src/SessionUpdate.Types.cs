/*
 * Defines five sealed records that derive from SessionUpdate. Each one fixes its own
 * "sessionUpdate" tag and holds the payload fields named by JsonPropertyName. Three of them hold a
 * required ContentBlock plus optional "_meta" JSON. The other two describe a tool call by a
 * required id, with optional content, kind, locations, raw input and output, status and title, and
 * they differ in whether the title is required. Every record writes its own ToString,
 * PrintMembers, GetHashCode, Equals and copy constructor, and each of these calls the base first
 * and then adds its own fields in declaration order.
 */
namespace Acp;

using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using System.Diagnostics.CodeAnalysis;
    
#pragma warning disable CS1591

/// <summary>
/// Update to the content chunk within a message by the user.
/// </summary>
public sealed partial record UserMessageChunkSessionUpdate : global::Acp.SessionUpdate
{
    /// <summary>
    /// This is a read-only tag. The getter returns a fixed literal, so it is written under
    /// "sessionUpdate" when serializing, and no input can set it because there is no setter.
    /// </summary>
    [JsonPropertyName("sessionUpdate")]
    public override string SessionUpdateTag => "user_message_chunk";
    /// <summary>
    /// Holds optional extension data as an unparsed JSON element. It stays null when the "_meta"
    /// key is absent or no initializer sets it.
    /// </summary>
    [JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }
    /// <summary>
    /// Because Content is required, an object initializer must set it. The copy constructor meets
    /// this rule through SetsRequiredMembers instead.
    /// </summary>
    [JsonPropertyName("content")]
    public required global::Acp.ContentBlock Content { get; init; }
        /// <inheritdoc />
    public override string ToString()
    {
        // Produces "TypeName { members }". For example, with Meta null the result is
        // "UserMessageChunkSessionUpdate { Meta = , Content = " followed by Content's own ToString
        // and " }".
        StringBuilder stringBuilder = new();
        stringBuilder.Append("UserMessageChunkSessionUpdate");
        
        stringBuilder.Append(" { ");
        // PrintMembers here always returns true, so the space before the closing brace is always
        // added. If it returned false, the output would be " { }" with one space.
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        
        return stringBuilder.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
        // The base members are printed first. The comma separator is added only if the base
        // reports that it wrote something, so the text never starts with a stray comma.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        
        // A null Meta is boxed to a null object, and appending null adds nothing, so the text
        // reads "Meta = " with no value.
        builder.Append("Meta = ");
        builder.Append(this.Meta);
        builder.Append(", Content = ");
        builder.Append(this.Content);
        // Always reports that members were written, which ToString uses to add the trailing space.
        return true;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Starts from the base hash so the base state counts, then adds each field in declaration
        // order as hash = hash * -1521134295 + fieldHash. The unchecked keyword makes overflow
        // wrap instead of throwing in a checked build.
        int __hash = base.GetHashCode();
        // For a nullable with no value, the default nullable comparer hashes to 0, so a missing
        // Meta still gives a stable result.
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(this.Meta));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.ContentBlock>.Default.GetHashCode(this.Content));
        return __hash;
    }

        /// <inheritdoc />
    public bool Equals(UserMessageChunkSessionUpdate? other)
    {
        // ReferenceEquals returns true at once for the same instance. Otherwise the base equality
        // must hold before Meta and Content are compared, and other.Meta is read only after
        // base.Equals(other) returns true. These are the same fields GetHashCode combines, so
        // equal records hash alike.
        return ReferenceEquals(this, other) || (  
               base.Equals(other)
            && global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(this.Meta, other.Meta)
            && global::System.Collections.Generic.EqualityComparer<global::Acp.ContentBlock>.Default.Equals(this.Content, other.Content)
        );
    }

    /// <summary>
    /// SetsRequiredMembers lets this constructor satisfy the required Content without an
    /// initializer. A record's with-expression copies through its copy constructor, and this one
    /// assigns each field directly without cloning any member.
    /// </summary>
    [SetsRequiredMembers]
    private UserMessageChunkSessionUpdate(global::Acp.UserMessageChunkSessionUpdate original)                : base(original)
    {
        this.Meta = original.Meta;
        this.Content = original.Content;
    }

    /// <summary>
    /// Declaring the copy constructor removes the implicit parameterless one. This constructor
    /// restores public construction for object initializers, which must still set Content.
    /// </summary>
    public UserMessageChunkSessionUpdate()
    {
    }
}

/// <summary>
/// Update to the content chunk within a message by the assistant.
/// </summary>
public sealed partial record AgentMessageChunkSessionUpdate : global::Acp.SessionUpdate
{
    /// <summary>
    /// The tag "agent_message_chunk" is the only member that tells this record's JSON apart from
    /// the user and thought chunk records, which otherwise have the same Meta and Content shape.
    /// </summary>
    [JsonPropertyName("sessionUpdate")]
    public override string SessionUpdateTag => "agent_message_chunk";
    [JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }
    /// <summary>
    /// Required here as well, so creating this record without a Content value fails to compile.
    /// </summary>
    [JsonPropertyName("content")]
    public required global::Acp.ContentBlock Content { get; init; }
        /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder stringBuilder = new();
        stringBuilder.Append("AgentMessageChunkSessionUpdate");
        
        stringBuilder.Append(" { ");
        // Same layout as the user chunk record, for example "AgentMessageChunkSessionUpdate { Meta
        // = , Content = ... }".
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        
        return stringBuilder.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
        // Puts a separator between the base text and this record's fields only when the base
        // printed something.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        
        builder.Append("Meta = ");
        builder.Append(this.Meta);
        builder.Append(", Content = ");
        builder.Append(this.Content);
        return true;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // As a worked shape, with base hash b, Meta hash m and Content hash c, the result is (b *
        // k + m) * k + c, where k is -1521134295, all in wrapping 32-bit arithmetic.
        int __hash = base.GetHashCode();
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(this.Meta));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.ContentBlock>.Default.GetHashCode(this.Content));
        return __hash;
    }

        /// <inheritdoc />
    public bool Equals(AgentMessageChunkSessionUpdate? other)
    {
        // Meta and Content are compared only after the base check passes. Reordering these checks
        // would not change the result, only which comparison stops first.
        return ReferenceEquals(this, other) || (  
               base.Equals(other)
            && global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(this.Meta, other.Meta)
            && global::System.Collections.Generic.EqualityComparer<global::Acp.ContentBlock>.Default.Equals(this.Content, other.Content)
        );
    }

    /// <summary>
    /// Copy constructor used by with-expressions. SetsRequiredMembers stops the compiler from
    /// demanding Content again when a copy is made.
    /// </summary>
    [SetsRequiredMembers]
    private AgentMessageChunkSessionUpdate(global::Acp.AgentMessageChunkSessionUpdate original)                : base(original)
    {
        this.Meta = original.Meta;
        this.Content = original.Content;
    }

    /// <summary>
    /// Public construction path that the copy constructor would otherwise suppress. Callers must
    /// set Content in the initializer.
    /// </summary>
    public AgentMessageChunkSessionUpdate()
    {
    }
}

/// <summary>
/// Update to the content chunk of the agent's reasoning.
/// </summary>
public sealed partial record AgentThoughtChunkSessionUpdate : global::Acp.SessionUpdate
{
    /// <summary>
    /// The literal "agent_thought_chunk" is what separates thought chunks from message chunks in
    /// the serialized form.
    /// </summary>
    [JsonPropertyName("sessionUpdate")]
    public override string SessionUpdateTag => "agent_thought_chunk";
    [JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }
    /// <summary>
    /// A single required ContentBlock, with the same rules as the two message chunk records.
    /// </summary>
    [JsonPropertyName("content")]
    public required global::Acp.ContentBlock Content { get; init; }
        /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder stringBuilder = new();
        stringBuilder.Append("AgentThoughtChunkSessionUpdate");
        
        stringBuilder.Append(" { ");
        // The trailing space is always added, because PrintMembers below ends with return true.
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        
        return stringBuilder.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
        // The base text comes first, then ", " only if the base reported output.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        
        builder.Append("Meta = ");
        builder.Append(this.Meta);
        builder.Append(", Content = ");
        builder.Append(this.Content);
        return true;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Same two-step fold over Meta and Content. Changing the field order here would change
        // hash values but not equality.
        int __hash = base.GetHashCode();
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(this.Meta));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.ContentBlock>.Default.GetHashCode(this.Content));
        return __hash;
    }

        /// <inheritdoc />
    public bool Equals(AgentThoughtChunkSessionUpdate? other)
    {
        // A thought chunk equals another only when the base state, Meta and Content all match
        // under their default comparers.
        return ReferenceEquals(this, other) || (  
               base.Equals(other)
            && global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(this.Meta, other.Meta)
            && global::System.Collections.Generic.EqualityComparer<global::Acp.ContentBlock>.Default.Equals(this.Content, other.Content)
        );
    }

    /// <summary>
    /// Copies Meta and Content as they are, so a with-expression keeps every value it does not
    /// override.
    /// </summary>
    [SetsRequiredMembers]
    private AgentThoughtChunkSessionUpdate(global::Acp.AgentThoughtChunkSessionUpdate original)                : base(original)
    {
        this.Meta = original.Meta;
        this.Content = original.Content;
    }

    /// <summary>
    /// Needed because the explicit copy constructor removes the default constructor.
    /// </summary>
    public AgentThoughtChunkSessionUpdate()
    {
    }
}

/// <summary>
/// Notification that a new tool call has been initiated.
/// </summary>
public sealed partial record ToolCallSessionUpdate : global::Acp.SessionUpdate
{
    /// <summary>
    /// The tag value "tool_call" is fixed. It cannot be changed through an initializer or
    /// deserialization.
    /// </summary>
    [JsonPropertyName("sessionUpdate")]
    public override string SessionUpdateTag => "tool_call";
    [JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }
    /// <summary>
    /// Not required, so when omitted, Content stays null rather than becoming an empty array. Any
    /// code that reads it must allow for null.
    /// </summary>
    [JsonPropertyName("content")]
    public global::Acp.ToolCallContent[] Content { get; init; }
    /// <summary>
    /// A nullable enum that is null when no kind is supplied.
    /// </summary>
    [JsonPropertyName("kind")]
    public global::Acp.ToolKind? Kind { get; init; }
    /// <summary>
    /// Like Content, this stays null when omitted.
    /// </summary>
    [JsonPropertyName("locations")]
    public global::Acp.ToolCallLocation[] Locations { get; init; }
    /// <summary>
    /// Holds the raw JSON as it was received, without binding it to any type. RawOutput works the
    /// same way.
    /// </summary>
    [JsonPropertyName("rawInput")]
    public global::System.Text.Json.JsonElement? RawInput { get; init; }
    [JsonPropertyName("rawOutput")]
    public global::System.Text.Json.JsonElement? RawOutput { get; init; }
    /// <summary>
    /// A nullable status that is null unless set.
    /// </summary>
    [JsonPropertyName("status")]
    public global::Acp.ToolCallStatus? Status { get; init; }
    /// <summary>
    /// Required in this record, unlike the optional Title on ToolCallUpdateSessionUpdate.
    /// </summary>
    [JsonPropertyName("title")]
    public required string Title { get; init; }
    /// <summary>
    /// Required, and it is the one required field that both tool call records share.
    /// </summary>
    [JsonPropertyName("toolCallId")]
    public required string ToolCallId { get; init; }
        /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder stringBuilder = new();
        stringBuilder.Append("ToolCallSessionUpdate");
        
        stringBuilder.Append(" { ");
        // With all nine fields this prints one long line, in declaration order after any base
        // members.
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        
        return stringBuilder.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        
        builder.Append("Meta = ");
        builder.Append(this.Meta);
        builder.Append(", Content = ");
        // The arrays go through the object overload of Append, so the text shows the array's type
        // name and not its elements. A null array prints nothing.
        builder.Append(this.Content);
        builder.Append(", Kind = ");
        // A nullable enum prints its member name, or nothing when it is null.
        builder.Append(this.Kind);
        builder.Append(", Locations = ");
        builder.Append(this.Locations);
        builder.Append(", RawInput = ");
        builder.Append(this.RawInput);
        builder.Append(", RawOutput = ");
        builder.Append(this.RawOutput);
        builder.Append(", Status = ");
        builder.Append(this.Status);
        builder.Append(", Title = ");
        builder.Append(this.Title);
        builder.Append(", ToolCallId = ");
        builder.Append(this.ToolCallId);
        return true;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Folds nine fields into the base hash in the same order that Equals compares them.
        int __hash = base.GetHashCode();
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(this.Meta));
        // Arrays hash by identity, so two updates whose arrays hold equal elements in different
        // instances usually get different hashes.
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallContent[]>.Default.GetHashCode(this.Content));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.ToolKind?>.Default.GetHashCode(this.Kind));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallLocation[]>.Default.GetHashCode(this.Locations));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(this.RawInput));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(this.RawOutput));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallStatus?>.Default.GetHashCode(this.Status));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.Title));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.ToolCallId));
        return __hash;
    }

        /// <inheritdoc />
    public bool Equals(ToolCallSessionUpdate? other)
    {
        // Content and Locations are arrays, and the default comparer treats them by reference. Two
        // updates are equal only if they share the same array instances, or both arrays are null.
        // Title and ToolCallId use ordinal string equality.
        return ReferenceEquals(this, other) || (  
               base.Equals(other)
            && global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(this.Meta, other.Meta)
            && global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallContent[]>.Default.Equals(this.Content, other.Content)
            && global::System.Collections.Generic.EqualityComparer<global::Acp.ToolKind?>.Default.Equals(this.Kind, other.Kind)
            && global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallLocation[]>.Default.Equals(this.Locations, other.Locations)
            && global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(this.RawInput, other.RawInput)
            && global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(this.RawOutput, other.RawOutput)
            && global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallStatus?>.Default.Equals(this.Status, other.Status)
            && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.Title, other.Title)
            && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.ToolCallId, other.ToolCallId)
        );
    }

    /// <summary>
    /// Assigning the arrays copies only the references. A with-expression copy therefore shares
    /// Content and Locations with the original, and changing an element through one is visible
    /// through the other.
    /// </summary>
    [SetsRequiredMembers]
    private ToolCallSessionUpdate(global::Acp.ToolCallSessionUpdate original)                : base(original)
    {
        this.Meta = original.Meta;
        this.Content = original.Content;
        this.Kind = original.Kind;
        this.Locations = original.Locations;
        this.RawInput = original.RawInput;
        this.RawOutput = original.RawOutput;
        this.Status = original.Status;
        this.Title = original.Title;
        this.ToolCallId = original.ToolCallId;
    }

    /// <summary>
    /// Keeps "new ToolCallSessionUpdate { Title = ..., ToolCallId = ... }" valid, because both of
    /// those values must be supplied.
    /// </summary>
    public ToolCallSessionUpdate()
    {
    }
}

/// <summary>
/// Update on the status or results of a tool call.
/// </summary>
public sealed partial record ToolCallUpdateSessionUpdate : global::Acp.SessionUpdate
{
    /// <summary>
    /// The tag "tool_call_update" separates this record from ToolCallSessionUpdate, whose fields
    /// are the same apart from whether Title is required.
    /// </summary>
    [JsonPropertyName("sessionUpdate")]
    public override string SessionUpdateTag => "tool_call_update";
    [JsonPropertyName("_meta")]
    public global::System.Text.Json.JsonElement? Meta { get; init; }
    /// <summary>
    /// Every field except ToolCallId is optional here, so an instance can carry just the id and a
    /// subset of the other fields. Unset fields are null.
    /// </summary>
    [JsonPropertyName("content")]
    public global::Acp.ToolCallContent[] Content { get; init; }
    [JsonPropertyName("kind")]
    public global::Acp.ToolKind? Kind { get; init; }
    [JsonPropertyName("locations")]
    public global::Acp.ToolCallLocation[] Locations { get; init; }
    [JsonPropertyName("rawInput")]
    public global::System.Text.Json.JsonElement? RawInput { get; init; }
    [JsonPropertyName("rawOutput")]
    public global::System.Text.Json.JsonElement? RawOutput { get; init; }
    [JsonPropertyName("status")]
    public global::Acp.ToolCallStatus? Status { get; init; }
    /// <summary>
    /// Optional here, so an update may omit the title entirely.
    /// </summary>
    [JsonPropertyName("title")]
    public string? Title { get; init; }
    /// <summary>
    /// The only required member of this record.
    /// </summary>
    [JsonPropertyName("toolCallId")]
    public required string ToolCallId { get; init; }
        /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder stringBuilder = new();
        stringBuilder.Append("ToolCallUpdateSessionUpdate");
        
        stringBuilder.Append(" { ");
        // Same output format as the other records, with nulls showing as empty values.
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        
        return stringBuilder.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
        // The base text comes first, then the fields in declaration order.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        
        builder.Append("Meta = ");
        builder.Append(this.Meta);
        builder.Append(", Content = ");
        builder.Append(this.Content);
        builder.Append(", Kind = ");
        builder.Append(this.Kind);
        builder.Append(", Locations = ");
        builder.Append(this.Locations);
        builder.Append(", RawInput = ");
        builder.Append(this.RawInput);
        builder.Append(", RawOutput = ");
        builder.Append(this.RawOutput);
        builder.Append(", Status = ");
        builder.Append(this.Status);
        builder.Append(", Title = ");
        // A null Title appends nothing, leaving "Title = " followed directly by ", ToolCallId = ".
        builder.Append(this.Title);
        builder.Append(", ToolCallId = ");
        builder.Append(this.ToolCallId);
        return true;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Same nine-step fold as ToolCallSessionUpdate, starting from the base hash.
        int __hash = base.GetHashCode();
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(this.Meta));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallContent[]>.Default.GetHashCode(this.Content));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.ToolKind?>.Default.GetHashCode(this.Kind));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallLocation[]>.Default.GetHashCode(this.Locations));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(this.RawInput));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.GetHashCode(this.RawOutput));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallStatus?>.Default.GetHashCode(this.Status));
        // At runtime the nullable string comparer behaves like the string comparer, so a null
        // Title hashes to 0.
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(this.Title));
        __hash = unchecked(__hash * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.ToolCallId));
        return __hash;
    }

        /// <inheritdoc />
    public bool Equals(ToolCallUpdateSessionUpdate? other)
    {
        // As in ToolCallSessionUpdate, the arrays compare by reference, and Title may be null on
        // both sides and still match.
        return ReferenceEquals(this, other) || (  
               base.Equals(other)
            && global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(this.Meta, other.Meta)
            && global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallContent[]>.Default.Equals(this.Content, other.Content)
            && global::System.Collections.Generic.EqualityComparer<global::Acp.ToolKind?>.Default.Equals(this.Kind, other.Kind)
            && global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallLocation[]>.Default.Equals(this.Locations, other.Locations)
            && global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(this.RawInput, other.RawInput)
            && global::System.Collections.Generic.EqualityComparer<global::System.Nullable<global::System.Text.Json.JsonElement>>.Default.Equals(this.RawOutput, other.RawOutput)
            && global::System.Collections.Generic.EqualityComparer<global::Acp.ToolCallStatus?>.Default.Equals(this.Status, other.Status)
            && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(this.Title, other.Title)
            && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.ToolCallId, other.ToolCallId)
        );
    }

    /// <summary>
    /// Copies all nine fields by direct assignment, sharing array instances between the copy and
    /// the original.
    /// </summary>
    [SetsRequiredMembers]
    private ToolCallUpdateSessionUpdate(global::Acp.ToolCallUpdateSessionUpdate original)                : base(original)
    {
        this.Meta = original.Meta;
        this.Content = original.Content;
        this.Kind = original.Kind;
        this.Locations = original.Locations;
        this.RawInput = original.RawInput;
        this.RawOutput = original.RawOutput;
        this.Status = original.Status;
        this.Title = original.Title;
        this.ToolCallId = original.ToolCallId;
    }

    /// <summary>
    /// A public parameterless constructor. Only ToolCallId must be set in the initializer.
    /// </summary>
    public ToolCallUpdateSessionUpdate()
    {
    }
}

#pragma warning restore CS1591
