// Stand-in for the host scripting core (Rhino.Runtime.Code): ICodeSpecifier<T>, reads something a code's text specifies.

namespace Rhino.Runtime.Code.Text;

public interface ICodeSpecifier<T>
{
  T Specify(ICode code);
}
