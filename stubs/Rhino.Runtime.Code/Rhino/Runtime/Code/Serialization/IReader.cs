// Stand-in for the host scripting core (Rhino.Runtime.Code): reads named values of a serialized object.

namespace Rhino.Runtime.Code.Serialization;

public interface IReader : IDisposable
{
  bool TryReadString(string name, out string value);
  bool TryReadBoolean(string name, out bool value);
  bool TryReadInt32(string name, out int value);
  bool TryReadInt64(string name, out long value);
  bool TryReadDouble(string name, out double value);
  bool TryReadEnum<T>(string name, out T value) where T : struct, Enum;
  bool TryReadGuid(string name, out Guid value);
  bool TryReadUri(string name, out Uri value);
  bool TryReadUriArray(string name, out Uri[] values);
  bool TryReadDateTime(string name, out DateTime value);
  Guid ReadGuid(string name);
  int ReadInt32(string name);
  bool TryRead<T>(string name, out T value) where T : ISerializable;

  /// <summary>Reads the named object into <paramref name=value/>; false when it is missing.</summary>
  bool TryRead<T>(string name, T value) where T : ISerializable;

  /// <summary>The named object; throws when it is missing.</summary>
  T Read<T>(string name) where T : ISerializable;

  /// <summary>The whole value as a string; throws when it is not one.</summary>
  string ReadString();

  /// <summary>The named string; throws when it is missing.</summary>
  string ReadString(string name);

  /// <summary>The named date and time; throws when it is missing.</summary>
  DateTime ReadDateTime(string name);

  /// <summary>Reads the whole value as an array of objects.</summary>
  bool TryReadArray<T>(out T[] values) where T : ISerializable;
  bool TryReadArray<T>(string name, out T[] values) where T : ISerializable;

  /// <summary>The named array of objects; throws when it is missing.</summary>
  T[] ReadArray<T>(string name) where T : ISerializable;
  IReader GetReader(string name);
  bool TryGetReader(string name, out IReader reader);

  /// <summary>The names of the values.</summary>
  IEnumerable<string> GetKeys();
  /// <summary>The named value, kept so that it can be read or written again.</summary>
  Element GetElement(string name);
  /// <summary>The whole object, kept so that it can be read or written again.</summary>
  Element ToElement();

  /// <summary>Reads the whole value as one object.</summary>
  IValueReader<T> ToSingle<T>() where T : ISerializable;
  /// <summary>Reads the whole value as an array of objects.</summary>
  IArrayReader<T> ToArray<T>() where T : ISerializable;
  /// <summary>Reads the whole value as a primitive (string, number, boolean).</summary>
  IPrimReader<T> ToPrimitive<T>();
}
