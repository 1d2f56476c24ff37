// Stand-in for the host scripting core (Rhino.Runtime.Code): an object that can store itself to its storage.

namespace Rhino.Runtime.Code.Storage;

public interface IStorable
{
  /// <summary>Stores the object; false when it could not be stored.</summary>
  bool TryStore();
}
