// Stand-in for the host scripting core (Rhino.Runtime.Code): writes named values of a serialized object.

namespace Rhino.Runtime.Code.Serialization;

public interface IWriter : IDisposable
{
  void WriteString(string name, string value);
  void WriteBoolean(string name, bool value);
  void WriteInt32(string name, int value);
  void WriteInt64(string name, long value);
  void WriteDouble(string name, double value);
  void WriteEnum<T>(string name, T value) where T : struct, Enum;
  void WriteGuid(string name, Guid value);
  void WriteUri(string name, Uri value);
  void WriteUriArray(string name, IEnumerable<Uri> values);
  void WriteDateTime(string name, DateTime value);
  void Write<T>(string name, T value) where T : ISerializable;
  void WriteArray<T>(string name, IEnumerable<T> values) where T : ISerializable;

  /// <summary>Writes the whole value as an array of objects.</summary>
  void WriteArray<T>(IEnumerable<T> values) where T : ISerializable;
  void WriteElement(string name, Element element);

  /// <summary>A writer of the values of the named object, which is closed when the writer is disposed.</summary>
  IWriter GetWriter(string name);

  /// <summary>Writes the values of kept elements into the object.</summary>
  IElementWriter ToElement();
  /// <summary>Writes the whole value as one object.</summary>
  IValueWriter<T> ToSingle<T>() where T : ISerializable;
  /// <summary>Writes the whole value as an array of objects.</summary>
  IArrayWriter<T> ToArray<T>() where T : ISerializable;
  /// <summary>Writes the whole value as a primitive (string, number, boolean).</summary>
  IPrimWriter<T> ToPrimitive<T>();
}
