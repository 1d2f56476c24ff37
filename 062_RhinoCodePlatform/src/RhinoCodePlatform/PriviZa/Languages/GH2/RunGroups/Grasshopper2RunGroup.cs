/*
 * Wraps a Code for normal runs, debugging or profiling. Each group keeps the ProxyDocument given
 * at construction and exposes it through IScriptRunGroup.ScriptDocument, so callers can reach the
 * document without knowing the mode. Each group offers one constructor without a context and one
 * that passes a context to the base.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.UI;

using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.PriviZa.Languages.GH2.Legacy;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.RunGroups;

public sealed class Grasshopper2RunGroup : RunGroup, IScriptRunGroup
{
  public ProxyDocument ProxyDocument { get; }

  /// <summary>
  /// An explicit interface implementation, reachable only through an IScriptRunGroup reference.
  /// </summary>
  object IScriptRunGroup.ScriptDocument => ProxyDocument;

  public Grasshopper2RunGroup(Code code, ProxyDocument proxy) : base(code)
  {
    ProxyDocument = proxy;
  }
  public Grasshopper2RunGroup(Code code, RunContext context, ProxyDocument proxy) : base(code, context)
  {
    ProxyDocument = proxy;
  }
}

public sealed class Grasshopper2DebugGroup : DebugGroup, IScriptRunGroup
{
  public ProxyDocument ProxyDocument { get; }

  object IScriptRunGroup.ScriptDocument => ProxyDocument;

  public Grasshopper2DebugGroup(Code code, ProxyDocument proxy) : base(code)
  {
    ProxyDocument = proxy;
  }
  public Grasshopper2DebugGroup(Code code, DebugContext context, ProxyDocument proxy)
    : base(code, context)
  {
    ProxyDocument = proxy;
  }
}

public sealed class Grasshopper2ProfileGroup : ProfileGroup, IScriptRunGroup
{
  public ProxyDocument ProxyDocument { get; }

  object IScriptRunGroup.ScriptDocument => ProxyDocument;

  public Grasshopper2ProfileGroup(Code code, ProxyDocument proxy) : base(code)
  {
    ProxyDocument = proxy;
  }
  public Grasshopper2ProfileGroup(Code code, ProfileContext context, ProxyDocument proxy)
  : base(code, context)
  {
    ProxyDocument = proxy;
  }
}
