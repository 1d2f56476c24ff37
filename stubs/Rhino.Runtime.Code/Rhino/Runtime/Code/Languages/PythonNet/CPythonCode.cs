// Stand-in for the host scripting core (Rhino.Runtime.Code): a Python 3 code, run by CPython through pythonnet. Its text is
// compiled (a syntax error is a compile error at its line) and run in a scope of its own (a new one each run unless the run's
// options keep it, "python.keepScope"): its inputs are variables of the scope, its outputs are read back from it, print
// writes to the run's output (else to the console), and an error raised while running is reported with its message and the
// trace of the lines it passed.
using Python.Runtime;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.PythonNet;

public abstract class CPythonCode : Code
{
  protected const string PYTHON_KEEP_SCOPE = "python.keepScope";

  readonly CPythonRuntime m_runtime;
  PyObject m_compiled;
  string m_compiledText;
  PyModule m_scope;

  protected CPythonCode(ILanguage language, string header, bool isTemplate) : base(language)
  {
    Header = header;
    m_runtime = (CPythonRuntime)language.Runtime;
    Title = DefaultTitle + ".py";
  }

  /// <summary>The hash-bang line new scripts of this language start with.</summary>
  public string Header { get; }

  /// <summary>The scope the code was last compiled for (none before it was).</summary>
  protected object GetScope() => m_scope;

  protected CPythonEngine GetEngine() => m_runtime.Engine ?? throw new InvalidOperationException($"{Language.Id.Name} runtime is missing");

  /// <summary>Runs <paramref name="source"/> in <paramref name="scope"/>.</summary>
  protected void RunInScope(object scope, string source)
  {
    using (GetEngine().GIL())
      ((PyModule)scope).Exec(source);
  }

  protected virtual void BeginRun(RunContext context, object scope) { }
  protected virtual void EndRun(RunContext context, object scope) { }

  public override ReadOnlyContextOptions GetContextOptionsDefaults()
    => new ReadOnlyContextOptions(new Dictionary<string, object> { { PYTHON_KEEP_SCOPE, false } });

  public override bool IsCached() => m_compiled is not null && m_compiledText == (string)Text;

  public override void ExpireCache() => m_compiled = null;

  protected override void OnStorageSet(CodeStorageSetEventArgs args)
  {
    base.OnStorageSet(args);
    ExpireCache();
  }

  protected override void Compile(BuildContext context)
  {
    var text = (string)Text;
    var source = TransformText(context);
    using (GetEngine().GIL())
    {
      try
      {
        m_compiled = PythonEngine.Compile(source, GetAbsoluteStoragePath(), RunFlagType.File);
      }
      catch (PythonException error) when (IsSyntaxError(error))
      {
        var position = Text.Transformers.ConvertPosition(context.BuildKind,
          new TextPosition(ToInt(error.Value.GetAttr("lineno"), 0), ToInt(error.Value.GetAttr("offset"), 1)));
        // CPython's message names the file and line (e.g. "invalid syntax (x.py, line 2)").
        throw new CompileException(new Diagnostic("PY3C02", DiagnosticSeverity.Error, error.Message, new CodeReference(Uri, position)));
      }
      m_compiledText = text;
      m_scope = CreateScope();
    }
  }

  protected override void Execute(RunContext context)
  {
    using (GetEngine().GIL())
    {
      var scope = context.Options.Get(PYTHON_KEEP_SCOPE, false) ? m_scope : CreateScope();
      foreach (var input in Inputs.Where(i => i.AutoDeclare))
        scope.Set(input.Name, context.Inputs.TryGet(input, out var value) ? value : null);
      // A name that is both input and output keeps its input's value.
      foreach (var output in Outputs.Except(Inputs).Where(o => o.AutoDeclare))
        scope.Set(output.Name, context.Outputs.TryGet(output, out var value) ? value : null);

      using var sys = Py.Import("sys");
      var stdout = sys.GetAttr("stdout");
      var stderr = sys.GetAttr("stderr");
      sys.SetAttr("path", new PyList(GetSearchPaths().Select(p => new PyString(p)).ToArray()));
      sys.SetAttr("stdout", GetEngine().CreateStream(context.Write));
      sys.SetAttr("stderr", GetEngine().CreateStream(text => WriteError(context, text)));
      try
      {
        BeginRun(context, scope);
        scope.Execute(m_compiled);
        EndRun(context, scope);
      }
      finally
      {
        sys.SetAttr("stdout", stdout);
        sys.SetAttr("stderr", stderr);
      }

      foreach (var output in Outputs.Where(o => o.AutoDeclare))
        if (scope.HasAttr(output.Name))
          context.Outputs.Set(output, ToManaged(scope.Get(output.Name)), true, true);
    }
  }

  protected override ExecuteException ParseException(RunContext context, Exception exception)
  {
    if (TryParseKnownException(context, exception, out var known))
      return known;
    if (exception is PythonException error)
    {
      string formatted;
      using (GetEngine().GIL())
        formatted = error.Format();
      // A trace that reaches this code's file gives the line the error was raised on.
      if (ExecuteTrace.TryParsePythonTrace(this, context.BuildKind, formatted, out var trace))
        return new ExecuteException(error.Message, trace, exception);
      return new ExecuteException(formatted, exception);
    }
    return base.ParseException(context, exception);
  }

  PyModule CreateScope()
  {
    var scope = Py.CreateScope();
    scope.Set("__name__", "__main__");
    scope.Set("__file__", GetAbsoluteStoragePath());
    return scope;
  }

  // The script's folder, the language's search paths, the runtime's folders, then the engine's own.
  IEnumerable<string> GetSearchPaths()
  {
    var paths = new List<string>();
    if (HasStorage && Uri.IsFile)
      paths.Add(System.IO.Path.GetDirectoryName(Uri.LocalPath));
    paths.AddRange(Language.Environs.SearchPaths);
    paths.AddRange(m_runtime.SearchPaths);
    paths.AddRange(GetEngine().DefaultSearchPaths);
    return paths.Distinct();
  }

  static bool IsSyntaxError(PythonException error)
  {
    using var builtins = Py.Import("builtins");
    using var syntaxError = builtins.GetAttr("SyntaxError");
    return error.Type.IsSubclass(syntaxError);
  }

  static int ToInt(PyObject value, int none) => value.IsNone() ? none : value.As<int>();

  static void WriteError(RunContext context, string text)
  {
    if (!context.HasErrorStream)
    {
      Console.Error.Write(text);
      return;
    }
    var bytes = System.Text.Encoding.UTF8.GetBytes(text);
    context.ErrorStream.Write(bytes, 0, bytes.Length);
    context.ErrorStream.Flush();
  }

  // Python lists and tuples become lists of their items; other values the .NET value pythonnet gives them (a number, a
  // string, the .NET object a script was handed).
  static object ToManaged(PyObject value)
  {
    if (!PyList.IsListType(value) && !PyTuple.IsTupleType(value))
      return value.AsManagedObject(typeof(object));
    var items = new List<object>();
    using var iterator = value.GetIterator();
    while (iterator.MoveNext())
      items.Add(ToManaged(iterator.Current));
    return items;
  }
}
