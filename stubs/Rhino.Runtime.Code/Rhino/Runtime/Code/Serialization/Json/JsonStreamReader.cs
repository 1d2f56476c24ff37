// Stand-in for the host scripting core (Rhino.Runtime.Code): reads the named values of a serialized object from a JSON object.
using System.Text.Json;

namespace Rhino.Runtime.Code.Serialization.Json;

public sealed class JsonStreamReader : IReader
{
  readonly JsonElement m_element;
  readonly JsonDocument m_document;

  public JsonStreamReader(JsonElement element) { m_element = element; }

  /// <summary>Reads the root of <paramref name="document"/>, which is disposed with the reader.</summary>
  public JsonStreamReader(JsonDocument document) : this(document.RootElement) { m_document = document; }

  public void Dispose() => m_document?.Dispose();

  bool TryGet(string name, JsonValueKind kind, out JsonElement value)
  {
    value = default;
    return m_element.ValueKind == JsonValueKind.Object && m_element.TryGetProperty(name, out value) && value.ValueKind == kind;
  }

  // A named object value: an object, or what an object wrote as its whole value (an array or a primitive).
  bool TryGetValue(string name, out JsonElement value)
  {
    value = default;
    return m_element.ValueKind == JsonValueKind.Object && m_element.TryGetProperty(name, out value)
      && value.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined);
  }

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
    if (!TryGetValue(name, out var e)) return false;
    value = Create<T>(e);
    return true;
  }

  public bool TryRead<T>(string name, T value) where T : ISerializable
  {
    if (value is null || !TryGetValue(name, out var e)) return false;
    value.Read(new JsonStreamReader(e));
    return true;
  }

  public T Read<T>(string name) where T : ISerializable => TryRead(name, out T value) ? value : throw new KeyNotFoundException(name);

  public T[] ReadArray<T>(string name) where T : ISerializable => TryReadArray(name, out T[] values) ? values : throw new KeyNotFoundException(name);

  public string ReadString(string name) => TryReadString(name, out var value) ? value : throw new KeyNotFoundException(name);

  public DateTime ReadDateTime(string name) => TryReadDateTime(name, out var value) ? value : throw new KeyNotFoundException(name);

  public bool TryReadArray<T>(out T[] values) where T : ISerializable
  {
    using var reader = ToArray<T>();
    return reader.TryReadArray(out values);
  }

  public string ReadString() => m_element.ValueKind == JsonValueKind.String ? m_element.GetString() : throw new InvalidOperationException("Value is not a String");

  public bool TryReadArray<T>(string name, out T[] values) where T : ISerializable
  {
    values = TryGet(name, JsonValueKind.Array, out var e) ? e.EnumerateArray().Select(Create<T>).ToArray() : null;
    return values is not null;
  }

  public IReader GetReader(string name) => TryGet(name, JsonValueKind.Object, out var e) ? new JsonStreamReader(e) : null;

  public bool TryGetReader(string name, out IReader reader)
  {
    reader = GetReader(name);
    return reader is not null;
  }

  public bool TryReadGuid(string name, out Guid value)
  {
    value = Guid.Empty;
    return TryReadString(name, out var text) && Guid.TryParse(text, out value);
  }

  public bool TryReadUri(string name, out Uri value)
  {
    value = null;
    // Absolute first: on Unix a rooted path ("/tmp/a.cs", as a file uri's OriginalString is written) is otherwise relative.
    return TryReadString(name, out var text) && (Uri.TryCreate(text, UriKind.Absolute, out value) || Uri.TryCreate(text, UriKind.RelativeOrAbsolute, out value));
  }

  public bool TryReadUriArray(string name, out Uri[] values)
  {
    values = null;
    if (!TryGet(name, JsonValueKind.Array, out var e)) return false;
    values = e.EnumerateArray()
      .Where(i => i.ValueKind == JsonValueKind.String)
      .Select(i => Uri.TryCreate(i.GetString(), UriKind.Absolute, out var uri) || Uri.TryCreate(i.GetString(), UriKind.RelativeOrAbsolute, out uri) ? uri : null)
      .Where(u => u is not null)
      .ToArray();
    return true;
  }

  public bool TryReadDateTime(string name, out DateTime value)
  {
    value = default;
    return TryGet(name, JsonValueKind.String, out var e) && e.TryGetDateTime(out value);
  }

  public IEnumerable<string> GetKeys()
    => m_element.ValueKind == JsonValueKind.Object ? m_element.EnumerateObject().Select(p => p.Name).ToArray() : Array.Empty<string>();

  public Element GetElement(string name) => m_element.ValueKind == JsonValueKind.Object && m_element.TryGetProperty(name, out var e) ? new Element(e) : null;

  public Element ToElement() => new Element(m_element);

  public IValueReader<T> ToSingle<T>() where T : ISerializable => new ValueReader<T>(m_element, e => e.ValueKind == JsonValueKind.Object, e => Create<T>(e));

  public IArrayReader<T> ToArray<T>() where T : ISerializable => new ArrayReader<T>(m_element);

  public IPrimReader<T> ToPrimitive<T>() => new ValueReader<T>(m_element, e => e.ValueKind is not (JsonValueKind.Object or JsonValueKind.Array or JsonValueKind.Undefined), e => e.Deserialize<T>());

  sealed class ValueReader<T> : IPrimReader<T>
  {
    readonly JsonElement m_element;
    readonly Func<JsonElement, bool> m_fits;
    readonly Func<JsonElement, T> m_read;

    public ValueReader(JsonElement element, Func<JsonElement, bool> fits, Func<JsonElement, T> read)
    {
      m_element = element;
      m_fits = fits;
      m_read = read;
    }

    public T Read() => TryRead(out var value) ? value : throw new InvalidOperationException($"Value is not a {typeof(T).Name}");

    public bool TryRead(out T value)
    {
      value = default;
      if (!m_fits(m_element)) return false;
      try
      {
        value = m_read(m_element);
        return true;
      }
      catch (JsonException)
      {
        return false;
      }
    }

    public void Dispose() { }
  }

  sealed class ArrayReader<T> : IArrayReader<T> where T : ISerializable
  {
    readonly JsonElement m_element;

    public ArrayReader(JsonElement element) { m_element = element; }

    public bool TryReadArray(out T[] values)
    {
      values = m_element.ValueKind == JsonValueKind.Array ? m_element.EnumerateArray().Select(Create<T>).ToArray() : null;
      return values is not null;
    }

    public void Dispose() { }
  }

  /// <summary>Creates a <typeparamref name="T"/> (through its data constructor) that reads itself from <paramref name="element"/>;
  /// a type whose [DataSerializer] is a <see cref="DataTypeSerializer"/> is told which of its derived types the element holds;
  /// one whose [DataSerializer] is an <see cref="IDataSerializer{T}"/> is read by it.</summary>
  internal static T Create<T>(JsonElement element) where T : ISerializable
  {
    var type = typeof(T);
    var serializer = System.Reflection.CustomAttributeExtensions.GetCustomAttribute<DataSerializerAttribute>(type, true) is { } attribute
      ? Activator.CreateInstance(attribute.SerializerType) : null;
    if (serializer is IDataSerializer<T> data)
      return data.TryRead(new JsonStreamReader(element), out var read) ? read : throw new InvalidOperationException($"{serializer} can not read {type}");
    if (serializer is DataTypeSerializer types
      && types.TryReadType(new JsonStreamReader(element), out var derived))
      type = derived;
    var value = (T)Activator.CreateInstance(type, nonPublic: true);
    value.Read(new JsonStreamReader(element));
    return value;
  }
}
