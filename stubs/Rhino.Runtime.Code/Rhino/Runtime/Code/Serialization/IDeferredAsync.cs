// Stand-in for the host scripting core (Rhino.Runtime.Code): an object that reads its state later, when it is needed.

namespace Rhino.Runtime.Code.Serialization;

public interface IDeferredAsync
{
  Task<bool> ReadNow(IReader reader);
}
