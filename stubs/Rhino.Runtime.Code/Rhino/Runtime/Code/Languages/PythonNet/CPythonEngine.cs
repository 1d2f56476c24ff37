// Stand-in for the host scripting core (Rhino.Runtime.Code): the Python 3 engine (none here).

namespace Rhino.Runtime.Code.Languages.PythonNet;

public sealed class CPythonEngine
{
  CPythonEngine() { }

  /// <summary>Holds the interpreter lock until disposed.</summary>
  public IDisposable GIL() => throw new InvalidOperationException("Python 3 runtime is missing");
}
