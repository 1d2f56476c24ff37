// Stand-in for the host scripting core (Rhino.Runtime.Code): a group of profiled runs that share a context.

namespace Rhino.Runtime.Code.Execution.Profiling;

public class ProfileGroup : RunGroup
{
  public ProfileGroup(Code code) : base(code) { }

  public ProfileGroup(Code code, ProfileContext context) : base(code, context) { }
}
