/*
 * Status reply describing a server process: its pipe name under the key pipeId, its process id,
 * name and version, its age in whole minutes, and its active document and viewport.
 * PipeServer.GetStatus fills it in, and clients collect one reply for each pipe that answers.
 */
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Remote.Responses
{
  public class StatusResponse : RemoteResponse
  {
    public override string GetTypeTag()
    {
      return "status";
    }

    [JsonPropertyName("pipeId")]
    public string Id { get; set; }
    [JsonPropertyName("processId")]
    public int ProcessId { get; set; }
    [JsonPropertyName("processName")]
    public string ProcessName { get; set; }
    [JsonPropertyName("processVersion")]
    public string ProcessVersion { get; set; }
    [JsonPropertyName("processAge")]
    public int ProcessAge { get; set; }
    [JsonPropertyName("activeDoc")]
    public StatusDocument ActiveDocument { get; set; }
    [JsonPropertyName("activeViewport")]
    public string ActiveViewport { get; set; }
  }
}
