/*
 * Reply tagged "job"; each instance created gets a fresh lowercase GUID as its JobId.
 */
using System;
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Remote.Responses
{
  public class JobResponse : ExecResponse
  {
    public override string GetTypeTag()
    {
      return "job";
    }

    [JsonPropertyName("jobId")]
    public string JobId { get; } = Guid.NewGuid().ToString().ToLower();
  }
}
