// Stand-in for the host scripting core (Rhino.Runtime.Code): the settings of a profiled run.

namespace Rhino.Runtime.Code.Execution.Profiling;

public class ProfileContext : RunContext
{
  public ProfileContext(bool saveDocument, bool createDebugLog) : base(saveDocument, createDebugLog) { BuildKind = BuildKind.Profile; }

  public ProfileContext(ContextIdentity id, bool saveDocument, bool createDebugLog) : base(id, saveDocument, createDebugLog) { BuildKind = BuildKind.Profile; }
}
