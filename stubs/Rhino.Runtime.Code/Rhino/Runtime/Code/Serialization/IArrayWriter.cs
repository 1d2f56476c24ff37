// Stand-in for the host scripting core (Rhino.Runtime.Code): writes an array of T as the whole serialized value.

namespace Rhino.Runtime.Code.Serialization;

public interface IArrayWriter<T> : IDisposable
{
  void WriteArray(IEnumerable<T> values);
}
