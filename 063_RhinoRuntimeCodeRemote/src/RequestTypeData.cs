/*
 * Minimal shape the server first deserializes a request into, so it can read the "$type" tag.
 */
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Remote
{
  public class RequestTypeData
  {
    [JsonPropertyName("$type")]
    public string RequestType { get; set; }

    [JsonPropertyName("$meta")]
    public Meta Meta { get; } = new Meta();
  }
}
