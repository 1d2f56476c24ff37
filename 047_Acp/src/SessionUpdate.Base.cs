using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Acp;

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
