// Stand-in for the host scripting core (Rhino.Runtime.Code): reads a whole serialized value as an array of T.

namespace Rhino.Runtime.Code.Serialization;

public interface IArrayReader<T> : IDisposable
{
  bool TryReadArray(out T[] values);
}
