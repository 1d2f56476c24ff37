/*
 * Runs Python 3 source through RhinoCode on one shared RunContext and puts a variable API on top
 * of it. The constructor takes the latest registered Python 3 language. It builds a context that
 * restores packages, applies parameters automatically and shows restore progress on the status
 * bar. SetVariable writes to both inputs and outputs, so ContainsVariable finds a value even
 * before any run. GetVariable checks outputs first, so a value the script produced wins over the
 * one passed in.
 */
using Rhino;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

using Code = Rhino.Runtime.Code.Code;

namespace RhinoCodePlatform.PriviZa.Languages
{
  public sealed partial class Python3Script : PythonScript
  {
    private readonly ILanguage _python3;
    private RunContext _runContext;
    private Code _code;
    private string _previousScript;
    public Python3Script()
    {
      _python3 = RhinoCode.Languages.QueryLatest(LanguageSpec.Python3);
      _runContext = new RunContext(true, true)
      {
        RestorePackages = true,
        AutoApplyParams = true,
        ProgressReporter = new RhinoProgressBarRestoreReporter()
      };
    }

    public override bool ExecuteScript(string script)
    {
      try
      {
        // A new code object is built only on the first call or when the text differs from the last
        // run; identical text re-runs the cached object.
        if (_code == null || !script.Equals(_previousScript))
        {
          _code = RhinoCode.RunScript(new SourceCode(LanguageSpec.Python3, script), _runContext);
          _previousScript = script;
        }
        else
        {
          // RUN-85631: Tries to re-use one code object per instance, should avoid leaks
          _code.Run(_runContext);
        }

        return true;
      }
      catch (Exception error)
      {
        // Any failure is logged and turned into a false result rather than rethrown.
        RhinoCode.Logger.Error($"Error running RhinoCommon Python 3 script | {error}");
      }
      return false;
    }

    public override bool ContainsVariable(string name)
    {
      if (_runContext.Inputs.TryGet(name, out object value))
        return true;
      
      if (_runContext.Outputs.TryGet(name, out value))
        return true;

      return false;
    }

    public override object GetVariable(string name)
    {
      if (_runContext.Outputs.TryGet(name, out object value))
        return value;
      
      if (_runContext.Inputs.TryGet(name, out value))
        return value;
      
      return null;
    }

    public override void SetVariable(string name, object value)
    {
      _runContext.Inputs.Set(name, value, true, true); 
      _runContext.Outputs.Set(name, value, true, true);
    }

    protected override string[] GetSearchPaths()
    {
      return _python3.Environs.SearchPaths.ToArray();
    }

    protected override void SetSearchPaths(string[] paths)
    {
      _python3.Environs.SetSearchPaths(paths);
    }
  }
}
