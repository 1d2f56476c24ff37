// Stand-in for the host scripting core (Rhino.Runtime.Code): an object that reads and writes itself.

namespace Rhino.Runtime.Code.Serialization;

public interface ISerializable
{
  void Read(IReader reader);
  void Write(IWriter writer);
}
