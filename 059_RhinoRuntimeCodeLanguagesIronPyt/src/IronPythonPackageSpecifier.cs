/*
 * Reads IronPython package directives from code text and adds wheel-file handling to the
 * text-based specifier. A wheel path can come from a "# wheel: x.whl" shorthand line or from the
 * base text syntax with a wheel environs spec. Anything else falls back to the base parsing.
 */
using System;
using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
  public class IronPythonPackageSpecifier : PackageSpecifierByText
  {
    protected readonly IronPythonEnvirons m_environs;

    public IronPythonPackageSpecifier(IronPythonEnvirons environs) => m_environs = environs;

    public IronPythonPackageSpecifier(IronPythonEnvirons environs, int maxLines) : base(maxLines) => m_environs = environs;


    /// <summary>
    /// Matches lines like "# wheel: pkg.whl". The group takes the text up to the last ".whl", and
    /// with no end anchor anything after it is ignored.
    /// </summary>
    private static readonly Regex s_shortHandParser = new Regex(@"^#\s*(wheel): (?<wheel>.+\.whl)");
    private static readonly EnvironsSpec s_wheelSpec = new EnvironsSpec("wheel");

    public override PackageSpecifierResult Specify(ICode code, PackageSpecSet pkgSpecSet)
    {
      // For a wheel set, an entry is built from the environs first. If that fails, the base
      // handling runs instead.
      if (s_wheelSpec.Matches(pkgSpecSet.EnvironsSpec) && TryCreatePackageSpecEntry(m_environs, code, pkgSpecSet, out var entrySet))
      {
        return new PackageSpecifierResult(code, entrySet);
      }

      return base.Specify(code, pkgSpecSet);
    }

    protected override bool TryParsePackageSpecsDirective(string line, out PackageSpecDirective directive, out Exception parseEx)
    {
      parseEx = null;
      var shortHandMatch = s_shortHandParser.Match(line);
      if (shortHandMatch.Success)
      {
        var specifierMatch = shortHandMatch.Groups["wheel"].Value ?? String.Empty;
        // A shorthand path that fails to parse is not rejected here. The line falls through to the
        // generic text parser below.
        if (IronPythonPackageSpec.TryCreateFromPath(specifierMatch.Trim(), out var pkgSpec))
        {
          directive = new PackageSpecDirective(m_environs, new PackageSpecSet(s_wheelSpec, pkgSpec), line);
          return true;
        }
      }
      if (TryParsePackageSpecsText(line, out var environsSpec, out var pkgsSpecified))
      {
        if (s_wheelSpec.Matches(environsSpec) && IronPythonPackageSpec.TryCreateFromPath(pkgsSpecified.Trim(), out var pkgSpec))
        {
          directive = new PackageSpecDirective(m_environs, new PackageSpecSet(s_wheelSpec, pkgSpec), line);
          return true;
        }
        else
        {
          // A non-wheel spec, or a wheel spec with an unparsable path, goes to the inherited
          // overload with the spec and package text already split.
          return TryParsePackageSpecsDirective(environsSpec, pkgsSpecified, out directive, out parseEx);
        }
      }

      return base.TryParsePackageSpecsDirective(line, out directive, out parseEx);
    }
  }
}
