// Stand-in for the host scripting core (Rhino.Runtime.Code): a Python 3 code. There is no Python 3 runtime here: running one
// reports that the runtime is missing.
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages.PythonNet;

public abstract class CPythonCode : Code
{
  protected CPythonCode(ILanguage language, string header, bool isTemplate) : base(language) { Header = header; }

  /// <summary>The hash-bang line new scripts of this language start with.</summary>
  public string Header { get; }

  protected object GetScope() => null;
  protected CPythonEngine GetEngine() => throw new InvalidOperationException($"{Language.Id.Name} runtime is missing");
  protected void RunInScope(object scope, string source) => GetEngine();

  protected virtual void BeginRun(RunContext context, object scope) { }
  protected virtual void EndRun(RunContext context, object scope) { }

  protected override void Execute(RunContext context)
  {
    var scope = GetScope();
    BeginRun(context, scope);
    try { RunInScope(scope, (string)Text); }
    finally { EndRun(context, scope); }
  }
}
