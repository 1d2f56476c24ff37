// Stand-in for the host scripting core (Rhino.Runtime.Code): the result of a code specifier.

namespace Rhino.Runtime.Code.Text;

public class CodeSpecifierResult
{
  protected readonly bool m_specified;

  public CodeSpecifierResult(bool specified) { m_specified = specified; }

  public CodeSpecifierResult(bool specified, ICode code) : this(specified) { Code = code; }

  public ICode Code { get; }
}
