// Stand-in for the host scripting core (Rhino.Runtime.Code): writes the named values of a serialized object as the properties of a JSON object.
using System.Text.Json;

namespace Rhino.Runtime.Code.Serialization.Json;

public sealed class JsonStreamWriter : IWriter
{
  readonly Utf8JsonWriter m_writer;

  // A writer of a whole document (made with JsonStream.GetWriter) opens the root object with the
  // first named value and closes it when disposed, unless a root value was written instead.
  readonly bool m_ownsDocument;
  bool m_rootStarted;

  // A writer of a named object (made with GetWriter) closes that object when disposed.
  readonly bool m_endObject;

  // A writer of one object value (made by WriteObject) opens the object with the first named value, unless the
  // object writes itself as a whole value (an array or a primitive) instead.
  readonly bool m_lazyObject;
  bool m_objectStarted, m_valueWritten;

  public JsonStreamWriter(Utf8JsonWriter writer) { m_writer = writer; }

  JsonStreamWriter(Utf8JsonWriter writer, bool endObject) { m_writer = writer; m_endObject = endObject; }

  JsonStreamWriter(Utf8JsonWriter writer, bool endObject, bool lazyObject) : this(writer, endObject) { m_lazyObject = lazyObject; }

  public IWriter GetWriter(string name)
  {
    Named.WriteStartObject(name);
    return new JsonStreamWriter(m_writer, endObject: true);
  }

  public JsonStreamWriter(Stream stream, JsonWriterOptions options)
  {
    m_writer = new Utf8JsonWriter(stream, options);
    m_ownsDocument = true;
  }

  /// <summary>The writer for a named value.</summary>
  Utf8JsonWriter Named
  {
    get
    {
      if (m_ownsDocument && !m_rootStarted)
      {
        m_writer.WriteStartObject();
        m_rootStarted = true;
      }
      if (m_lazyObject && !m_objectStarted)
      {
        m_writer.WriteStartObject();
        m_objectStarted = true;
      }
      return m_writer;
    }
  }

  /// <summary>The writer for the root value.</summary>
  Utf8JsonWriter Root
  {
    get
    {
      m_rootStarted = m_ownsDocument ? true : m_rootStarted;
      m_valueWritten = true;
      return m_writer;
    }
  }

  public void Dispose()
  {
    if (m_endObject) m_writer.WriteEndObject();
    if (!m_ownsDocument) return;
    if (m_rootStarted && m_writer.CurrentDepth > 0) m_writer.WriteEndObject();
    m_writer.Flush();
    m_writer.Dispose();
  }

  public void WriteString(string name, string value) => Named.WriteString(name, value);
  public void WriteBoolean(string name, bool value) => Named.WriteBoolean(name, value);
  public void WriteInt32(string name, int value) => Named.WriteNumber(name, value);
  public void WriteInt64(string name, long value) => Named.WriteNumber(name, value);
  public void WriteDouble(string name, double value) => Named.WriteNumber(name, value);
  public void WriteEnum<T>(string name, T value) where T : struct, Enum => Named.WriteString(name, value.ToString());
  public void WriteGuid(string name, Guid value) => Named.WriteString(name, value.ToString());
  public void WriteUri(string name, Uri value) => Named.WriteString(name, value?.OriginalString);
  public void WriteDateTime(string name, DateTime value) => Named.WriteString(name, value);

  public void WriteUriArray(string name, IEnumerable<Uri> values)
  {
    Named.WriteStartArray(name);
    foreach (var value in values)
      m_writer.WriteStringValue(value.OriginalString);
    m_writer.WriteEndArray();
  }

  public void WriteElement(string name, Element element)
  {
    Named.WritePropertyName(name);
    element.Value.WriteTo(m_writer);
  }

  public void Write<T>(string name, T value) where T : ISerializable
  {
    Named.WritePropertyName(name);
    WriteObject(value);
  }

  public IElementWriter ToElement() => new ElementWriter(this);
  public IValueWriter<T> ToSingle<T>() where T : ISerializable => new ValueWriter<T>(v => { Root.WriteStartObject(); v.Write(this); m_writer.WriteEndObject(); });
  public IPrimWriter<T> ToPrimitive<T>() => new ValueWriter<T>(v => JsonSerializer.Serialize(Root, v));
  public IArrayWriter<T> ToArray<T>() where T : ISerializable => new ArrayWriter<T>(this);

  sealed class ElementWriter : IElementWriter
  {
    readonly JsonStreamWriter m_owner;
    public ElementWriter(JsonStreamWriter owner) { m_owner = owner; }

    /// <summary>Writes the properties of an object element into the object being written.</summary>
    public void Write(Element element)
    {
      if (element?.Value.ValueKind != JsonValueKind.Object) return;
      foreach (var property in element.Value.EnumerateObject())
      {
        m_owner.Named.WritePropertyName(property.Name);
        property.Value.WriteTo(m_owner.m_writer);
      }
    }

    public void Dispose() { }
  }

  sealed class ValueWriter<T> : IPrimWriter<T>
  {
    readonly Action<T> m_write;
    public ValueWriter(Action<T> write) { m_write = write; }
    public void Write(T value) => m_write(value);
    public void Dispose() { }
  }

  sealed class ArrayWriter<T> : IArrayWriter<T> where T : ISerializable
  {
    readonly JsonStreamWriter m_owner;
    public ArrayWriter(JsonStreamWriter owner) { m_owner = owner; }

    public void WriteArray(IEnumerable<T> values)
    {
      m_owner.Root.WriteStartArray();
      foreach (var value in values)
        m_owner.WriteObject(value);
      m_owner.m_writer.WriteEndArray();
    }

    public void Dispose() { }
  }

  public void WriteArray<T>(IEnumerable<T> values) where T : ISerializable
  {
    using var writer = ToArray<T>();
    writer.WriteArray(values.ToArray());
  }

  public void WriteArray<T>(string name, IEnumerable<T> values) where T : ISerializable
  {
    Named.WriteStartArray(name);
    foreach (var value in values)
      WriteObject(value);
    m_writer.WriteEndArray();
  }

  /// <summary>Writes <paramref name="value"/> as a JSON object of the values it writes (or as the whole value it
  /// writes); a type whose [DataSerializer] is a <see cref="DataTypeSerializer"/> first writes which type it is; one
  /// whose [DataSerializer] is an <see cref="IDataSerializer{T}"/> is written by it.</summary>
  internal void WriteObject<T>(T value) where T : ISerializable
  {
    var writer = new JsonStreamWriter(m_writer, endObject: false, lazyObject: true);
    if (System.Reflection.CustomAttributeExtensions.GetCustomAttribute<DataSerializerAttribute>(typeof(T), true) is { } serializer
      && Activator.CreateInstance(serializer.SerializerType) is IDataSerializer<T> data)
      data.TryWrite(writer, value);
    else
    {
      if (System.Reflection.CustomAttributeExtensions.GetCustomAttribute<DataSerializerAttribute>(value.GetType(), true) is { } attribute
        && Activator.CreateInstance(attribute.SerializerType) is DataTypeSerializer types)
        types.TryWriteType(writer, value.GetType());
      value.Write(writer);
    }
    if (writer.m_objectStarted)
      m_writer.WriteEndObject();
    else if (!writer.m_valueWritten)
    {
      m_writer.WriteStartObject();
      m_writer.WriteEndObject();
    }
  }
}
