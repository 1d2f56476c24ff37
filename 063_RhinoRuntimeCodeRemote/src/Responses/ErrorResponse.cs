/*
 * Response tagged "error" carrying a message and a stack trace; either side builds one when a call
 * fails instead of throwing.
 */
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Remote.Responses
{
  public class ErrorResponse : RemoteResponse
  {
    public override string GetTypeTag()
    {
      return "error";
    }

    [JsonPropertyName("message")]
    public string Message { get; set; }

    [JsonPropertyName("stackTrace")]
    public string StackTrace { get; set; }
  }
}
