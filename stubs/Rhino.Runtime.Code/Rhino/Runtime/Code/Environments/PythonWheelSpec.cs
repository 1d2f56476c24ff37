// Stand-in for the host scripting core (Rhino.Runtime.Code): a python wheel (.whl) package specification.

namespace Rhino.Runtime.Code.Environments;

public class PythonWheelSpec : PackageSpec
{
  PythonWheelSpec(string id, string version, string location) : base(id, version) { Location = location; }

  public string Location { get; }

  /// <summary>A spec from a wheel file name (id-version-python-abi-platform.whl).</summary>
  public static bool TryCreateFromPath(string path, out PythonWheelSpec spec)
  {
    spec = null;
    if (string.IsNullOrWhiteSpace(path) || !path.EndsWith(".whl", StringComparison.OrdinalIgnoreCase)) return false;
    var parts = System.IO.Path.GetFileName(path).Split('-');
    if (parts.Length != 5) return false;
    spec = new PythonWheelSpec(parts[0], parts[1], path);
    return true;
  }

  public override bool TryGetPath(out string path)
  {
    path = Location;
    return true;
  }
}
