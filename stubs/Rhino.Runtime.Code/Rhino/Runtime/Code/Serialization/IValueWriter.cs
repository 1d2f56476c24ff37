// Stand-in for the host scripting core (Rhino.Runtime.Code): writes one T as the whole serialized value.

namespace Rhino.Runtime.Code.Serialization;

public interface IValueWriter<T> : IDisposable
{
  void Write(T value);
}
