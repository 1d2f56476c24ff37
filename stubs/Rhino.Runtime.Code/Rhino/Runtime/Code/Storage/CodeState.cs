// Stand-in for the host scripting core (Rhino.Runtime.Code): what a code's storage held when it was read.

namespace Rhino.Runtime.Code.Storage;

public abstract class CodeState
{
  protected CodeState(ICode code) { Code = code; }

  public ICode Code { get; }
}
