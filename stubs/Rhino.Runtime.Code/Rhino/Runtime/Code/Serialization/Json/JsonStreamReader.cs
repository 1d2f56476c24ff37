// Stand-in for the host scripting core (Rhino.Runtime.Code): reads the named values of a serialized object from a JSON object.
using System.Text.Json;

namespace Rhino.Runtime.Code.Serialization.Json;

public sealed class JsonStreamReader : IReader
{
  readonly JsonElement m_element;

  public JsonStreamReader(JsonElement element) { m_element = element; }

  bool TryGet(string name, JsonValueKind kind, out JsonElement value)
    => m_element.TryGetProperty(name, out value) && value.ValueKind == kind;

  public bool TryReadString(string name, out string value)
  {
    value = TryGet(name, JsonValueKind.String, out var e) ? e.GetString() : null;
    return value is not null;
  }

  public bool TryReadBoolean(string name, out bool value)
  {
    value = false;
    if (!m_element.TryGetProperty(name, out var e) || (e.ValueKind != JsonValueKind.True && e.ValueKind != JsonValueKind.False)) return false;
    value = e.GetBoolean();
    return true;
  }

  public bool TryReadInt32(string name, out int value)
  {
    value = 0;
    return TryGet(name, JsonValueKind.Number, out var e) && e.TryGetInt32(out value);
  }

  public bool TryReadInt64(string name, out long value)
  {
    value = 0;
    return TryGet(name, JsonValueKind.Number, out var e) && e.TryGetInt64(out value);
  }

  public bool TryReadDouble(string name, out double value)
  {
    value = 0;
    return TryGet(name, JsonValueKind.Number, out var e) && e.TryGetDouble(out value);
  }

  public bool TryReadEnum<T>(string name, out T value) where T : struct, Enum
  {
    value = default;
    return TryReadString(name, out var text) && Enum.TryParse(text, true, out value);
  }

  public Guid ReadGuid(string name) => TryReadString(name, out var text) ? Guid.Parse(text) : throw new KeyNotFoundException(name);

  public int ReadInt32(string name) => TryReadInt32(name, out var value) ? value : throw new KeyNotFoundException(name);

  public bool TryRead<T>(string name, out T value) where T : ISerializable
  {
    value = default;
    if (!TryGet(name, JsonValueKind.Object, out var e)) return false;
    value = Create<T>(e);
    return true;
  }

  public bool TryReadArray<T>(string name, out T[] values) where T : ISerializable
  {
    values = TryGet(name, JsonValueKind.Array, out var e) ? e.EnumerateArray().Select(Create<T>).ToArray() : null;
    return values is not null;
  }

  public IReader GetReader(string name) => TryGet(name, JsonValueKind.Object, out var e) ? new JsonStreamReader(e) : null;

  /// <summary>Creates a <typeparamref name="T"/> (through its data constructor) that reads itself from <paramref name="element"/>.</summary>
  internal static T Create<T>(JsonElement element) where T : ISerializable
  {
    var value = (T)Activator.CreateInstance(typeof(T), nonPublic: true);
    value.Read(new JsonStreamReader(element));
    return value;
  }
}
