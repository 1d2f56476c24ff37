// Stand-in for the host scripting core (Rhino.Runtime.Code): DataSerializer<T>, reads and writes values of a type that cannot serialize itself.

namespace Rhino.Runtime.Code.Serialization;

public abstract class DataSerializer<T> : IDataSerializer<T>
{
  public abstract bool TryWrite(IWriter writer, T data);
  public abstract bool TryRead(IReader reader, out T data);
}
