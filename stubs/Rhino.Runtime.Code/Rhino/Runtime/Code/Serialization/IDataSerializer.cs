// Stand-in for the host scripting core (Rhino.Runtime.Code): writes and reads one kind of data (an interface or abstract class) for the JSON serializer.

namespace Rhino.Runtime.Code.Serialization;

public interface IDataSerializer<T>
{
  bool TryWrite(IWriter writer, T data);
  bool TryRead(IReader reader, out T data);
}
