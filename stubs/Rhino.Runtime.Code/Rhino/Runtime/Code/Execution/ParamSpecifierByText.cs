// Stand-in for the host scripting core (Rhino.Runtime.Code): a specifier of the inputs and outputs a code's text declares.
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Execution;

public abstract class ParamSpecifierByText : CodeSpecifierByText<ParamSpecResult>
{
  protected ParamSpecifierByText() : base(ParamSpecResult.NotSpecified) { }
}
