// Stand-in for the host scripting core (Rhino.Runtime.Code): reads named values of a serialized object.

namespace Rhino.Runtime.Code.Serialization;

public interface IReader
{
  bool TryReadString(string name, out string value);
  bool TryReadBoolean(string name, out bool value);
  bool TryReadInt32(string name, out int value);
  bool TryReadInt64(string name, out long value);
  bool TryReadDouble(string name, out double value);
  bool TryReadEnum<T>(string name, out T value) where T : struct, Enum;
  Guid ReadGuid(string name);
  int ReadInt32(string name);
  bool TryRead<T>(string name, out T value) where T : ISerializable;
  bool TryReadArray<T>(string name, out T[] values) where T : ISerializable;
  IReader GetReader(string name);
}
