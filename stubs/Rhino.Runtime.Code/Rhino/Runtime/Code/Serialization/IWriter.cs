// Stand-in for the host scripting core (Rhino.Runtime.Code): writes named values of a serialized object.

namespace Rhino.Runtime.Code.Serialization;

public interface IWriter
{
  void WriteString(string name, string value);
  void WriteBoolean(string name, bool value);
  void WriteInt32(string name, int value);
  void WriteDouble(string name, double value);
  void WriteEnum<T>(string name, T value) where T : struct, Enum;
  void WriteGuid(string name, Guid value);
  void Write<T>(string name, T value) where T : ISerializable;
  void WriteArray<T>(string name, IEnumerable<T> values) where T : ISerializable;
}
