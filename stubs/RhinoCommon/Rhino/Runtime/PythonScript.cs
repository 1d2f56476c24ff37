// Stand-in for the host SDK: the host's Python engine as plug-ins use it (plug-ins built for Rhino 7 hosts run
// their Python scripts with it): a script's variables are set and read by name, its text is run, and its modules
// are imported from its search paths. The engine is the host's: a host hands it in through Engine; the host
// example has none, so Create answers null.
using System;

namespace Rhino.Runtime
{
  public abstract class PythonScript
  {
    /// <summary>Hook for the host: makes a new engine of the host's Python.</summary>
    public static Func<PythonScript> Engine { get; set; }

    /// <summary>A new engine of the host's Python; null when the host has none.</summary>
    public static PythonScript Create() => Engine?.Invoke();

    /// <summary>Runs <paramref name="script"/>; false when it fails.</summary>
    public abstract bool ExecuteScript(string script);

    public abstract bool ContainsVariable(string name);

    public abstract object GetVariable(string name);

    public abstract void SetVariable(string name, object value);

    /// <summary>The folders (and zip archives) the scripts import modules from.</summary>
    public string[] SearchPaths
    {
      get => GetSearchPaths();
      set => SetSearchPaths(value);
    }

    protected abstract string[] GetSearchPaths();

    protected abstract void SetSearchPaths(string[] paths);
  }
}
