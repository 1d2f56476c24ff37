// Stand-in for the host scripting core (Rhino.Runtime.Code): the settings of a debug run.

namespace Rhino.Runtime.Code.Execution.Debugging;

public class DebugContext : RunContext
{
  public DebugContext() { }

  public DebugContext(ContextIdentity id) : base(id) { }

  public DebugContext(bool saveDocument, bool createDebugLog) : base(saveDocument, createDebugLog) { BuildKind = BuildKind.Debug; }

  public DebugContext(ContextIdentity id, bool saveDocument, bool createDebugLog) : base(id, saveDocument, createDebugLog) { BuildKind = BuildKind.Debug; }
}
