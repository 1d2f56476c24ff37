// Stand-in for the host scripting core (Rhino.Runtime.Code): the inputs and outputs a code's text specifies.
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Execution;

public class ParamSpecResult : CodeSpecifierResult
{
  public static ParamSpecResult NotSpecified { get; } = new ParamSpecResult(false, false, Array.Empty<ParamSpec>(), Array.Empty<ParamSpec>());

  public ParamSpecResult(bool isSpecifyingInputs, bool isSpecifyingOutputs, IEnumerable<ParamSpec> inputs, IEnumerable<ParamSpec> outputs)
    : base(isSpecifyingInputs || isSpecifyingOutputs)
  {
    IsSpecifyingInputs = isSpecifyingInputs;
    IsSpecifyingOutputs = isSpecifyingOutputs;
    InputSpecs = inputs?.ToArray() ?? Array.Empty<ParamSpec>();
    OutputSpecs = outputs?.ToArray() ?? Array.Empty<ParamSpec>();
  }

  public bool IsSpecifyingInputs { get; }
  public bool IsSpecifyingOutputs { get; }
  public IEnumerable<ParamSpec> InputSpecs { get; }
  public IEnumerable<ParamSpec> OutputSpecs { get; }
}
