// Stand-in for the host scripting core (Rhino.Runtime.Code): reads python package specs ("# r: id==version") from a code's lines.

namespace Rhino.Runtime.Code.Environments;

public class PythonPackageSpeciferByText
{
  static readonly System.Text.RegularExpressions.Regex s_requirements =
    new System.Text.RegularExpressions.Regex(@"^#\s*(r|requirements)\s*:\s*(?<specs>.+)$");

  protected virtual bool TryParsePackageSpec(int lineNumber, string line, out IEnumerable<PackageSpecEntry> packageSpecs)
  {
    packageSpecs = Enumerable.Empty<PackageSpecEntry>();
    var match = s_requirements.Match(line.Trim());
    if (!match.Success) return false;
    var specs = match.Groups["specs"].Value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0)
      .Select(s => (PackageSpec)new NuGetPackageSpec(new PackageSpec(s).Id, new PackageSpec(s).Version.Value));
    packageSpecs = GetPackageSpecEntries(lineNumber, specs).ToArray();
    return true;
  }

  protected virtual IEnumerable<PackageSpecEntry> GetPackageSpecEntries(int lineNumber, IEnumerable<PackageSpec> packageSpecs)
    => packageSpecs.Select(s => new PackageSpecEntry(lineNumber, s));
}
