/*
 * Minimal shape the client first deserializes a reply into, so it can read the "$type" tag.
 */
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Remote
{
  public class ResponseTypeData
  {
    [JsonPropertyName("$type")]
    public string ResponseType { get; set; }

    [JsonPropertyName("$meta")]
    public Meta Meta { get; } = new Meta();
  }
}
