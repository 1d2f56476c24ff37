// Stand-in for the host scripting core (Rhino.Runtime.Code): JSON reading and writing.
using System.Text.Json;

namespace Rhino.Runtime.Code.Serialization.Json;

public static class JsonStream
{
  public static T Read<T>(string json) => Read<T>(json, null);
  public static T Read<T>(string json, JsonSerializerOptions options) => JsonSerializer.Deserialize<T>(json, WithSerializables(options));
  public static string Write<T>(T value) => Write(value, null);
  public static string Write<T>(T value, JsonSerializerOptions options) => JsonSerializer.Serialize(value, WithSerializables(options));

  /// <summary>A reader of the JSON document <paramref name="json"/> (comments and trailing commas allowed).</summary>
  public static JsonStreamReader GetReader(string json, JsonSerializerOptions options)
    => new JsonStreamReader(JsonDocument.Parse(json, GetDocumentOptions(options)));

  /// <summary>A writer of a JSON document to <paramref name="stream"/>; the document is complete when the writer is disposed.</summary>
  public static JsonStreamWriter GetWriter(Stream stream, JsonSerializerOptions options)
    => new JsonStreamWriter(stream, new JsonWriterOptions { Indented = options?.WriteIndented ?? false });

  /// <summary>The JSON value read from <paramref name="stream"/>.</summary>
  public static Element ToElement(Stream stream, JsonSerializerOptions options)
  {
    using var document = JsonDocument.Parse(stream, GetDocumentOptions(options));
    return new Element(document.RootElement);
  }

  static JsonDocumentOptions GetDocumentOptions(JsonSerializerOptions options)
    => new JsonDocumentOptions
    {
      AllowTrailingCommas = options?.AllowTrailingCommas ?? true,
      CommentHandling = JsonCommentHandling.Skip,
    };

  // Objects that serialize themselves (ISerializable) are written and read through their own Write and Read.
  static JsonSerializerOptions WithSerializables(JsonSerializerOptions options)
  {
    options = options is null ? new JsonSerializerOptions() : new JsonSerializerOptions(options);
    options.Converters.Add(new SerializableJsonConverter());
    return options;
  }
}
