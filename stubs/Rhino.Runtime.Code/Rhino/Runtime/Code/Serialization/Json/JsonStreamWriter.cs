// Stand-in for the host scripting core (Rhino.Runtime.Code): writes the named values of a serialized object as the properties of a JSON object.
using System.Text.Json;

namespace Rhino.Runtime.Code.Serialization.Json;

public sealed class JsonStreamWriter : IWriter
{
  readonly Utf8JsonWriter m_writer;

  public JsonStreamWriter(Utf8JsonWriter writer) { m_writer = writer; }

  public void WriteString(string name, string value) => m_writer.WriteString(name, value);
  public void WriteBoolean(string name, bool value) => m_writer.WriteBoolean(name, value);
  public void WriteInt32(string name, int value) => m_writer.WriteNumber(name, value);
  public void WriteDouble(string name, double value) => m_writer.WriteNumber(name, value);
  public void WriteEnum<T>(string name, T value) where T : struct, Enum => m_writer.WriteString(name, value.ToString());
  public void WriteGuid(string name, Guid value) => m_writer.WriteString(name, value.ToString());

  public void Write<T>(string name, T value) where T : ISerializable
  {
    m_writer.WritePropertyName(name);
    WriteObject(value);
  }

  public void WriteArray<T>(string name, IEnumerable<T> values) where T : ISerializable
  {
    m_writer.WriteStartArray(name);
    foreach (var value in values)
      WriteObject(value);
    m_writer.WriteEndArray();
  }

  /// <summary>Writes <paramref name="value"/> as a JSON object of the values it writes.</summary>
  internal void WriteObject(ISerializable value)
  {
    m_writer.WriteStartObject();
    value.Write(this);
    m_writer.WriteEndObject();
  }
}
