/*
 * Runs Python 3 code with a Grasshopper context set up around it. When a run group carries a
 * script document, the document is bound to ghdoc in the scope. The begin context script runs once
 * when the group starts and the end script once when it finishes. A run outside any group gets the
 * same pair of scripts around it only if its inputs include ghdoc. ResetEscapeOnBegin decides
 * whether the host's escape state is reset at each begin.
 */
using System;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages.PythonNet;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.GH.Context;

namespace RhinoCodePlatform.PriviZa.Languages.Python3
{
  sealed class TelteRaPythonCode : CPythonCode
  {
    public bool ResetEscapeOnBegin { get; set; } = true;

    public TelteRaPythonCode(ILanguage lang)
      : base(lang, "#! python 3\n", false)
    {

    }


    protected override void BeginRunGroup(RunGroup runGroup)
    {
      base.BeginRunGroup(runGroup);

      if (ScriptRunGroup.TryGetScriptDocument(runGroup, out var doc))
      {
        var scope = GetScope();
        if (scope is not null)
        {
          // The GIL is held while the scope is changed and the begin script runs, and it is
          // released when this block ends.
          using var gil = GetEngine().GIL();

          // Set the ghdoc and then run the code
          ((dynamic)scope).Set("ghdoc", doc);

          RunInScope(scope, RuntimeSupport.BeginGHContextScript);
        }
      }

      if (ResetEscapeOnBegin)
        TelteRaPythonHost.ResetEscape();
    }

    protected override void EndRunGroup(RunGroup runGroup)
    {
      // This is the reverse of BeginRunGroup: the end context script runs before the base teardown
      // rather than after it.
      if (ScriptRunGroup.TryGetScriptDocument(runGroup, out var doc))
      {
        var scope = GetScope();
        if (scope is not null)
        {
          using var gil = GetEngine().GIL();
          
          RunInScope(scope, RuntimeSupport.EndGHContextScript);
        }
      }

      base.EndRunGroup(runGroup);
    }


    protected override void BeginRun(RunContext context, object scope)
    {
      base.BeginRun(context, scope);

      // Inside a group, the group-level scripts already bracket the runs. The per-run scripts fire
      // only for a standalone run whose inputs carry ghdoc.
      if (!m_inRunGroup && context.Inputs.Contains("ghdoc"))
      {
        RunInScope(scope, RuntimeSupport.BeginGHContextScript);
      }

      if (ResetEscapeOnBegin)
        TelteRaPythonHost.ResetEscape();

    }

    protected override void EndRun(RunContext context, object scope)
    {
      if (!m_inRunGroup && context.Inputs.Contains("ghdoc"))
      {
        RunInScope(scope, RuntimeSupport.EndGHContextScript);
      }

      base.EndRun(context, scope);
    }

  }
}
