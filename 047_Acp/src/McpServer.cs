using System.Text.Json.Serialization;

namespace Acp;

/// <summary>Configuration for connecting to an MCP (Model Context Protocol) server.</summary>
[JsonConverter(typeof(McpServerJsonConverter))]
public abstract record McpServer
{
    /// <summary>
    /// Each subtype overrides this with the tag written under "type".
    /// </summary>
    [JsonPropertyName("type")]
    public abstract string Type { get; }
}
