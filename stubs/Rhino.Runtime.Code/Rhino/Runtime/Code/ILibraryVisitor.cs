// Stand-in for the host scripting core (Rhino.Runtime.Code): walks the folders and codes of a library.

namespace Rhino.Runtime.Code;

public interface ILibraryVisitor : IDisposable
{
  void Begin();
  void End();
  void Visit(ILibraryPath path);
  void Visit(ICode code);
}
