// Stand-in for the host scripting core (Rhino.Runtime.Code): helpers of codes.

namespace Rhino.Runtime.Code;

public static class CodeExtensions
{
  public static bool HasParams(this ICode code) => code.Inputs.Any() || code.Outputs.Any();
}
