/*
 * A debug run group that also carries the ProxyDocument of the Grasshopper run it belongs to.
 */
using RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;
using RhinoCodePlatform.GH.Context;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.RunGroups
{
  public sealed class Grasshopper1DebugGroup : DebugGroup, IScriptRunGroup
  {
    public ProxyDocument ProxyDocument { get; }

    /// <summary>
    /// Callers that know only IScriptRunGroup reach the proxy document through ScriptDocument.
    /// </summary>
    object IScriptRunGroup.ScriptDocument { get => ProxyDocument; }

    public Grasshopper1DebugGroup(Code code, ProxyDocument proxy) :
      base(code)
    {
      ProxyDocument = proxy;
    }

    public Grasshopper1DebugGroup(Code code, DebugContext context, ProxyDocument proxy) :
      base(code, context)
    {
      ProxyDocument = proxy;
    }
  }
}
