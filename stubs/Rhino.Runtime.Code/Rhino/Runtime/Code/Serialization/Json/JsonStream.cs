// Stand-in for the host scripting core (Rhino.Runtime.Code): JSON reading and writing.
using System.Text.Json;

namespace Rhino.Runtime.Code.Serialization.Json;

public static class JsonStream
{
  public static T Read<T>(string json) => JsonSerializer.Deserialize<T>(json);
  public static T Read<T>(string json, JsonSerializerOptions options) => JsonSerializer.Deserialize<T>(json, options);
  public static string Write<T>(T value) => JsonSerializer.Serialize(value);
  public static string Write<T>(T value, JsonSerializerOptions options) => JsonSerializer.Serialize(value, options);
}
