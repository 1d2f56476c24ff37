// Stand-in for the host scripting core (Rhino.Runtime.Code): the Python 3 engine. It hands on to pythonnet (NuGet package
// pythonnet), which runs the machine's CPython through its shared library: PYTHONNET_PYDLL names the library (pythonnet's own
// variable), else the newest libpython3.X found in the system's library folders (Debian's libpython3.X package) is taken.
// The engine starts once for the process and is shared by every code of the language.
using Python.Runtime;

namespace Rhino.Runtime.Code.Languages.PythonNet;

public sealed class CPythonEngine
{
  /// <summary>The environment variable that names the shared Python library to run.</summary>
  public const string LibraryVariable = "PYTHONNET_PYDLL";

  static readonly object s_lock = new object();
  static CPythonEngine s_engine;

  // Writes what a run prints to the run's output: print calls write() on sys.stdout, which hands the text to a .NET writer.
  const string StreamSource = @"
class ContextStream:
  def __init__(self, write):
    self._write = write
  def write(self, text):
    self._write(text)
    return len(text)
  def flush(self):
    pass
";

  readonly PyObject m_streamClass;

  CPythonEngine(string library)
  {
    Library = library;
    using (Py.GIL())
    {
      Version = PythonEngine.Version.Split(' ')[0];
      using var sys = Py.Import("sys");
      DefaultSearchPaths = ((string[])sys.GetAttr("path").AsManagedObject(typeof(string[]))).ToArray();
      var helpers = Py.CreateScope("__rhinocode_streams__");
      helpers.Exec(StreamSource);
      m_streamClass = helpers.Get("ContextStream");
    }
  }

  /// <summary>The shared library the engine runs.</summary>
  public string Library { get; }

  /// <summary>The version of the CPython that runs (e.g. "3.11.2").</summary>
  public string Version { get; }

  /// <summary>The module search paths of the engine as it started.</summary>
  public string[] DefaultSearchPaths { get; }

  /// <summary>Starts the engine (once); throws when no shared Python 3 library is found.</summary>
  public static CPythonEngine Start(string runtimeId)
  {
    lock (s_lock)
    {
      if (s_engine is not null)
        return s_engine;

      var library = FindLibrary()
        ?? throw new DirectoryNotFoundException($"Python 3 runtime {runtimeId} is missing (no shared Python 3 library, libpython3.X, is installed; {LibraryVariable} may name one)");
      global::Python.Runtime.Runtime.PythonDLL = library;
      PythonEngine.Initialize();
      // Releases the lock the starting thread holds, so that any thread can take it (GIL) to run code.
      PythonEngine.BeginAllowThreads();
      return s_engine = new CPythonEngine(library);
    }
  }

  /// <summary>Stops the engine if it runs.</summary>
  public static void Shutdown()
  {
    lock (s_lock)
    {
      if (s_engine is null)
        return;
      PythonEngine.Shutdown();
      s_engine = null;
    }
  }

  static string FindLibrary()
  {
    var named = Environment.GetEnvironmentVariable(LibraryVariable);
    if (!string.IsNullOrEmpty(named))
      return named;

    var folders = new List<string> { "/usr/local/lib", "/usr/lib", "/usr/lib64", "/opt/homebrew/lib" };
    if (System.IO.Directory.Exists("/usr/lib"))
      folders.AddRange(System.IO.Directory.GetDirectories("/usr/lib", "*-linux-gnu*"));
    var found = folders.Where(System.IO.Directory.Exists)
      .SelectMany(f => System.IO.Directory.GetFiles(f, "libpython3.*"))
      .Select(path => (path, match: s_libraryName.Match(System.IO.Path.GetFileName(path))))
      .Where(l => l.match.Success);
    // The newest minor version; of its files, the plainest name.
    return found.OrderByDescending(l => int.Parse(l.match.Groups["minor"].Value)).ThenBy(l => l.path.Length)
      .Select(l => l.path).FirstOrDefault();
  }

  // libpython3.11.so, libpython3.11.so.1.0, libpython3.12.dylib
  static readonly System.Text.RegularExpressions.Regex s_libraryName =
    new System.Text.RegularExpressions.Regex(@"^libpython3\.(?<minor>\d+)[a-z]*\.(so(\.[\d.]+)?|dylib)$");

  /// <summary>Holds the interpreter lock until disposed.</summary>
  public IDisposable GIL() => Py.GIL();

  /// <summary>A file object whose write() hands the text to <paramref name="write"/> (the lock must be held).</summary>
  internal PyObject CreateStream(Action<string> write) => m_streamClass.Invoke(write.ToPython());
}
