/*
 * Request tagged "job" carrying an endpoint and a payload string; the server queues it and answers
 * with a JobResponse.
 */
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Remote.Requests
{
  public class JobRequest : ExecRequest
  {
    public override string GetTypeTag()
    {
      return "job";
    }

    [JsonPropertyName("endpoint")]
    public string Endpoint { get; set; }

    [JsonPropertyName("payload")]
    public string Payload { get; set; }
  }
}
