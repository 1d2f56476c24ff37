// Stand-in for the host scripting core (Rhino.Runtime.Code): reads package directives ("# env: id==version, ...") from the first lines of a code's text.
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Environments;

public class PackageSpecifierByText
{
  static readonly System.Text.RegularExpressions.Regex s_directive =
    new System.Text.RegularExpressions.Regex(@"^#\s*(?<env>[\w.-]+)\s*:\s*(?<specs>.+)$");

  protected readonly int m_maxLines;

  public PackageSpecifierByText() : this(100) { }

  public PackageSpecifierByText(int maxLines) { m_maxLines = maxLines; }

  /// <summary>The packages of <paramref name="pkgSpecSet"/>, as entries of <paramref name="code"/>.</summary>
  public virtual PackageSpecifierResult Specify(ICode code, PackageSpecSet pkgSpecSet)
    => new PackageSpecifierResult(code, new PackageSpecEntries(pkgSpecSet.Specs.Select(s => new PackageSpecEntry(0, s)), Array.Empty<Diagnostic>()));

  /// <summary>The package entries of the directives in the first lines of <paramref name="text"/>; lines that fail to parse give errors.</summary>
  public PackageSpecEntries QueryEntries(ICode code, string text)
  {
    var entries = new List<PackageSpecEntry>();
    var diagnostics = new List<Diagnostic>();
    int lineNumber = 0;
    foreach (var line in text.ToLinesLazy(true, true))
    {
      if (++lineNumber > m_maxLines) break;
      if (!line.StartsWith("#")) continue;
      if (TryParsePackageSpecsDirective(line, out var directive, out var parseEx))
        entries.AddRange(Specify(code, directive.Specs).Entries.Entries.Select(e => new PackageSpecEntry(lineNumber, e.Spec)));
      else if (parseEx is not null)
        diagnostics.Add(new Diagnostic(DiagnosticSeverity.Error, parseEx.Message));
    }
    return new PackageSpecEntries(entries, diagnostics);
  }

  protected virtual bool TryParsePackageSpecsDirective(string line, out PackageSpecDirective directive, out Exception parseEx)
  {
    directive = null;
    parseEx = null;
    return TryParsePackageSpecsText(line, out var environsSpec, out var pkgsSpecified)
        && TryParsePackageSpecsDirective(environsSpec, pkgsSpecified, out directive, out parseEx);
  }

  protected bool TryParsePackageSpecsText(string line, out EnvironsSpec environsSpec, out string pkgsSpecified)
  {
    var match = s_directive.Match(line.Trim());
    environsSpec = match.Success ? new EnvironsSpec(match.Groups["env"].Value) : null;
    pkgsSpecified = match.Success ? match.Groups["specs"].Value : null;
    return match.Success;
  }

  protected bool TryParsePackageSpecsDirective(EnvironsSpec environsSpec, string pkgsSpecified, out PackageSpecDirective directive, out Exception parseEx)
  {
    directive = null;
    parseEx = null;
    var specs = pkgsSpecified.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Select(s => new PackageSpec(s)).ToArray();
    if (specs.Length == 0)
    {
      parseEx = new EnvironException($"No package in \"{pkgsSpecified}\"");
      return false;
    }
    directive = new PackageSpecDirective(null, new PackageSpecSet(environsSpec, specs), pkgsSpecified);
    return true;
  }

  protected bool TryCreatePackageSpecEntry(IEnvirons environs, ICode code, PackageSpecSet pkgSpecSet, out PackageSpecEntries entrySet)
  {
    entrySet = new PackageSpecEntries(pkgSpecSet.Specs.Select(s => new PackageSpecEntry(0, s)), Array.Empty<Diagnostic>());
    return pkgSpecSet.Specs.Length > 0;
  }
}
