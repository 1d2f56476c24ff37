// Stand-in for the host scripting core (Rhino.Runtime.Code): writes the values of kept elements into the object being written.

namespace Rhino.Runtime.Code.Serialization;

public interface IElementWriter : IDisposable
{
  void Write(Element element);
}
