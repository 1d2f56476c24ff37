/*
 * Runs the begin and end context scripts around executions of IronPython code. When a run group
 * carries a script document, BeginRunGroup sets that document as ghdoc in the code's scope and
 * executes the begin context there. EndRunGroup executes the end context in the same scope. A
 * single run outside a group executes these contexts only when ghdoc is among its inputs. Both
 * begin hooks reset the host escape state unless ResetEscapeOnBegin is false.
 */
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Rhino.Geometry;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.IronPython2;
using RhinoCodePlatform.GH.Context;

namespace RhinoCodePlatform.PriviZa.Languages.Python2
{
  internal sealed partial class TelteRaPython2Code : IronPythonCode
  {
    protected override void BeginRunGroup(RunGroup runGroup)
    {
      base.BeginRunGroup(runGroup);
      if (ScriptRunGroup.TryGetScriptDocument(
        runGroup,
        out var document))
      {
        var beginContext = _beginGHContext;

        // If there is no begin context, or GetScope gives null, ghdoc is not set either.
        if (beginContext is not null
          && GetScope() is { } scope)
        {
          scope.SetVariable("ghdoc", document);
          beginContext.Execute(scope);
        }
      }

      if (ResetEscapeOnBegin)
        TelteRaPythonHost.ResetEscape();
    }

    protected override void EndRunGroup(RunGroup runGroup)
    {
      if (ScriptRunGroup.TryGetScriptDocument(
        runGroup,
        out var document))
      {
        var endContext = _endGHContext;

        if (endContext is not null
          && GetScope() is { } scope)
        {
          // The end context runs before base.EndRunGroup, the reverse of BeginRunGroup, where base
          // runs first.
          endContext.Execute(scope);
        }
      }

      base.EndRunGroup(runGroup);
    }

    protected override void BeginRun(RunContext context, ScriptScope scope)
    {
      base.BeginRun(context, scope);
      // While m_inRunGroup is set, the group hooks handle the contexts. Here ghdoc comes from the
      // run's inputs and is not set by this method.
      if (!m_inRunGroup && context.Inputs.Contains("ghdoc"))
      {
        // always execute this context if ghdoc is set
        // these are mostly already ghdoc specific scripts
        // outside of Rhino.Code
        _beginGHContext?.Execute(scope);
      }

      if (ResetEscapeOnBegin)
        TelteRaPythonHost.ResetEscape();
    }

    protected override void EndRun(RunContext context, ScriptScope scope)
    {
      if (!m_inRunGroup && context.Inputs.Contains("ghdoc"))
      {
        // always execute this context if ghdoc is set
        // these are mostly already ghdoc specific scripts
        // outside of Rhino.Code
        _endGHContext?.Execute(scope);
      }

      base.EndRun(context, scope);
    }
  }
}
