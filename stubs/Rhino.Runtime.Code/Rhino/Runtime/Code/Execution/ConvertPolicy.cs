// Stand-in for the host scripting core (Rhino.Runtime.Code): how a run converts its parameter values (none, the default
// conversions, plain casts, geometry, or all the host's conversions).

namespace Rhino.Runtime.Code.Execution;

public enum ConvertPolicy
{
  None,
  Default,
  Cast,
  Geometry,
  All,
}
