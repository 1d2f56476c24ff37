// Stand-in for the host scripting core (Rhino.Runtime.Code): JSON reading and writing.
using System.Text.Json;

namespace Rhino.Runtime.Code.Serialization.Json;

public static class JsonStream
{
  public static T Read<T>(string json) => Read<T>(json, null);
  public static T Read<T>(string json, JsonSerializerOptions options) => JsonSerializer.Deserialize<T>(json, WithSerializables(options));
  public static string Write<T>(T value) => Write(value, null);
  public static string Write<T>(T value, JsonSerializerOptions options) => JsonSerializer.Serialize(value, WithSerializables(options));

  // Objects that serialize themselves (ISerializable) are written and read through their own Write and Read.
  static JsonSerializerOptions WithSerializables(JsonSerializerOptions options)
  {
    options = options is null ? new JsonSerializerOptions() : new JsonSerializerOptions(options);
    options.Converters.Add(new SerializableJsonConverter());
    return options;
  }
}
