// Stand-in for the host scripting core (Rhino.Runtime.Code): reads what a code's text specifies for its runs
// (as TextContainer.GetExecSpecs, the stand-in reads no specifiers from the text).
using Rhino.Runtime.Code.Statements;

namespace Rhino.Runtime.Code.Execution;

public sealed class ExecSpecifierByText
{
  public ExecSpecifierResult Specify(ICode code) => ExecSpecifierResult.NotSpecified;
}
