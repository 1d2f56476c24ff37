/*
 * Base for every request message: each one serializes with a "$type" tag supplied by the
 * subclass's GetTypeTag and a "$meta" object holding the protocol version.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using System.IO.Pipes;
using Rhino.Runtime.Code.Remote.Responses;

namespace Rhino.Runtime.Code.Remote
{
  public abstract class RemoteRequest
  {
    [JsonPropertyName("$type")]
    public string RequestType => GetTypeTag();

    [JsonPropertyName("$meta")]
    public Meta Meta { get; } = new Meta();

    public abstract string GetTypeTag();
  }
}
