/*
 * Run group that carries a legacy proxy document alongside the code and an optional run context.
 * It hands that proxy to the script runtime as the script document through IScriptRunGroup.
 */
using Grasshopper;
using Grasshopper.Kernel;
using RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using RhinoCodePlatform.GH.Context;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.RunGroups;

public sealed class Grasshopper1RunGroup : RunGroup, IScriptRunGroup
{
  object IScriptRunGroup.ScriptDocument => ProxyDocument;
  public Legacy.ProxyDocument ProxyDocument { get; }
  public Grasshopper1RunGroup(Code code, Legacy.ProxyDocument proxy) : base(code)
    => ProxyDocument = proxy;
  public Grasshopper1RunGroup(Code code, RunContext context, Legacy.ProxyDocument proxy) : base(code, context)
    => ProxyDocument = proxy;
}
