// Stand-in for the host scripting core (Rhino.Runtime.Code): a wheel package spec read from a script line.

namespace Rhino.Runtime.Code.Environments;

public sealed class PythonWheelSpecEntry : PackageSpecEntry
{
  public PythonWheelSpecEntry(int lineNumber, PythonWheelSpec spec) : base(lineNumber, spec) { }

  public static bool TryCreateFromPath(int lineNumber, string path, out PythonWheelSpecEntry entry)
  {
    entry = PythonWheelSpec.TryCreateFromPath(path.Trim(), out var spec) ? new PythonWheelSpecEntry(lineNumber, spec) : null;
    return entry is not null;
  }
}
