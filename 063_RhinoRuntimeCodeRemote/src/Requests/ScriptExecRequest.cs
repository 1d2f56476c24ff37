/*
 * Request tagged "script" giving a script location and language; the server converts Location to a
 * URI and runs it later on the platform's idle event.
 */
using System;
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Remote.Requests
{
  public class ScriptLanguage
  {
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("version")]
    public string Version { get; set; }
  }

  public class ScriptExecRequest : ExecRequest
  {
    public override string GetTypeTag()
    {
      return "script";
    }

    [JsonPropertyName("location")]
    public string Location { get; set; }

    [JsonPropertyName("language")]
    public ScriptLanguage Language { get; set; }

    /// <summary>
    /// This is a plain string; when it is null, it is left out of the serialized request.
    /// </summary>
    [JsonPropertyName("configs")]
    public string Configs { get; set; }
  }
}
