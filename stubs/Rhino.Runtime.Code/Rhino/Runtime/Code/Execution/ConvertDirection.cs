// Stand-in for the host scripting core (Rhino.Runtime.Code): direction of a parameter value conversion.

namespace Rhino.Runtime.Code.Execution;

public enum ConvertDirection
{
  Incoming,
  Outgoing,
}
