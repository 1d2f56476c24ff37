// Stand-in for the host scripting core (Rhino.Runtime.Code): reads a whole serialized value as one T.

namespace Rhino.Runtime.Code.Serialization;

public interface IValueReader<T> : IDisposable
{
  bool TryRead(out T value);

  /// <summary>The value; throws when it is not of the type.</summary>
  T Read();
}
