/*
 * Base for response messages, mirroring requests: a "$type" tag from GetTypeTag and a "$meta"
 * version object.
 */
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Remote
{
  public abstract class RemoteResponse
  {
    [JsonPropertyName("$type")]
    public string RequestType => GetTypeTag();

    [JsonPropertyName("$meta")]
    public Meta Meta { get; } = new Meta();

    public abstract string GetTypeTag();
  }
}
