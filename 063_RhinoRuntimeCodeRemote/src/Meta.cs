/*
 * Carries the protocol version string, which is always "1.0" because the property has no setter.
 */
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Remote
{
  public class Meta
  {
    [JsonPropertyName("version")]
    public string Version { get; } = "1.0";
  }
}
