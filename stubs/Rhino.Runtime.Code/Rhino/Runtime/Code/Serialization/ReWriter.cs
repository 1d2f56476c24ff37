// Stand-in for the host scripting core (Rhino.Runtime.Code): a writer that hands every value on to another writer;
// a derived class overrides the values it writes differently.

namespace Rhino.Runtime.Code.Serialization;

public class ReWriter : IWriter
{
  protected readonly IWriter m_writer;

  public ReWriter(IWriter writer) { m_writer = writer; }

  public virtual void WriteString(string name, string value) => m_writer.WriteString(name, value);
  public virtual void WriteBoolean(string name, bool value) => m_writer.WriteBoolean(name, value);
  public virtual void WriteInt32(string name, int value) => m_writer.WriteInt32(name, value);
  public virtual void WriteInt64(string name, long value) => m_writer.WriteInt64(name, value);
  public virtual void WriteDouble(string name, double value) => m_writer.WriteDouble(name, value);
  public virtual void WriteEnum<T>(string name, T value) where T : struct, Enum => m_writer.WriteEnum(name, value);
  public virtual void WriteGuid(string name, Guid value) => m_writer.WriteGuid(name, value);
  public virtual void WriteUri(string name, Uri value) => m_writer.WriteUri(name, value);
  public virtual void WriteUriArray(string name, IEnumerable<Uri> values) => m_writer.WriteUriArray(name, values);
  public virtual void WriteDateTime(string name, DateTime value) => m_writer.WriteDateTime(name, value);
  public virtual void Write<T>(string name, T value) where T : ISerializable => m_writer.Write(name, value);
  public virtual void WriteArray<T>(string name, IEnumerable<T> values) where T : ISerializable => m_writer.WriteArray(name, values);
  public virtual void WriteArray<T>(IEnumerable<T> values) where T : ISerializable => m_writer.WriteArray(values);
  public virtual void WriteElement(string name, Element element) => m_writer.WriteElement(name, element);
  public virtual IWriter GetWriter(string name) => m_writer.GetWriter(name);
  public virtual IElementWriter ToElement() => m_writer.ToElement();
  public virtual IValueWriter<T> ToSingle<T>() where T : ISerializable => m_writer.ToSingle<T>();
  public virtual IArrayWriter<T> ToArray<T>() where T : ISerializable => m_writer.ToArray<T>();
  public virtual IPrimWriter<T> ToPrimitive<T>() => m_writer.ToPrimitive<T>();
  public void Dispose() { }
}
