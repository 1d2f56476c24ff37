/*
 * Builds the help text and search-box placeholder for a package environment, chosen by the exact
 * family string of the environs' taxon. The public UpdateTip first calls the protected UpdateTip,
 * which sends each known family to its own Set...Tip builder and sends null or unknown environs to
 * ClearTip. It then picks a placeholder from the example fields using the same family strings.
 * Each builder writes search examples under a search header, then a blank line, then reference
 * directives under a reference header, and stores the result in TipText. Derived classes supply
 * all header wording and the generic tip.
 */
using System.Text;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// A base class for package specification tips.
  /// Derived classes should define the tips for their specific package environment.
  /// </summary>
  public abstract class PackageSpecTip : TipAspect
  {
    protected abstract string GetGenericTip();
    protected abstract string GetSearchTipHeader();
    protected abstract string GetSearchLibraryTipHeader();
    protected abstract string GetSearchWheelTipHeader();
    protected abstract string GetReferenceTipHeader();

    /// <summary>
    /// Placeholder examples returned by UpdateTip. They are not used by the Set...Tip builders,
    /// which write their own literal examples, so changing a field does not change the tip text.
    /// </summary>
    protected string m_genericSpecExample = "package>=1.2.3";
    protected string m_nuGetExample = "RestSharp, 112.1.0";
    protected string m_pyPIExample = "numpy>=2.3.1";
    protected string m_wheelExample = "natsort-3.5.5-py2.py3-none-any.whl";
    protected string m_yakExample = "LunchBox, 2025.5.5.0";
    protected string m_libraryExample = "Galapagos.dll";

    /// <summary>
    /// Initializes a new instance of the <see cref="PackageSpecTip"/> class.
    /// </summary>
    /// <param name="kind">Kind of tip.</param>
    /// <param name="header">Tip header.</param>
    /// <param name="tip">Tip text.</param>
    public PackageSpecTip(MessageKind kind, string header, string tip)
    : base(kind, header, tip)
    {
      // ClearTip calls the abstract GetGenericTip from this base constructor, before any derived
      // constructor body runs. An override must not depend on state that the derived constructor
      // sets.
      ClearTip();
    }

    /// <summary>
    /// choice must not be null because its Environs is read directly. A null Environs is allowed:
    /// the protected UpdateTip clears the tip, and the null family falls to the generic
    /// placeholder.
    /// </summary>
    public virtual void UpdateTip(EnvironsChoice choice, out string searchPlaceholder)
    {
      var environs = choice.Environs;
      UpdateTip(environs);

      // These case labels mirror the ones in the protected UpdateTip, so the tip and the
      // placeholder describe the same family. For example, "pip" selects SetPython3Tip there and
      // m_pyPIExample here. The match is exact and case-sensitive, so "NuGet" falls to the default
      // case.
      switch (environs?.Id.Taxon.Family)
      {
        case "nuget":
          searchPlaceholder = m_nuGetExample;
          break;
        case "pip":
          searchPlaceholder = m_pyPIExample;
          break;
        case "wheel":
          searchPlaceholder = m_wheelExample;
          break;
        case "yak":
          searchPlaceholder = m_yakExample;
          break;
        case "lib":
          searchPlaceholder = m_libraryExample;
          break;
        default:
          searchPlaceholder = m_genericSpecExample;
          break;
      }
    }

    /// <summary>
    /// Resets the tip to the generic tip.
    /// </summary>
    public void ClearTip()
    {
      TipText = GetGenericTip();
      // HasTip is set to true even for the generic text, so a tip is shown whenever the tip is
      // cleared.
      HasTip = true;
    }

    protected virtual void UpdateTip(IEnvirons environs)
    {
      if(environs is null)
      {
        ClearTip();
        return;
      }

      // Each known family sets HasTip after its builder runs. The default case relies on ClearTip
      // to set both the text and the flag.
      switch (environs.Id.Taxon.Family)
      {
        case "nuget":
          SetNuGetTip();
          HasTip = true;
          break;
        case "pip":
          SetPython3Tip();
          HasTip = true;
          break;
        case "wheel":
          SetPython2Tip();
          HasTip = true;
          break;
        case "yak":
          SetYakTip();
          HasTip = true;
          break;
        case "lib":
          SetAssemblyTip();
          HasTip = true;
          break;
        default:
          ClearTip();
          break;
      }
    }

    protected virtual void SetNuGetTip()
    {
      var buf = new StringBuilder();
      buf.AppendLine(GetSearchTipHeader());
      buf.AppendLine($"RestSharp, 112.1.0");
      buf.AppendLine($"Rhino.Scripting>=0.7.0");
      buf.AppendLine();
      buf.AppendLine(GetReferenceTipHeader());
      // The final line uses Append rather than AppendLine, so TipText carries no trailing newline.
      // Every builder keeps this pattern.
      buf.Append("#r \"nuget: Rhino.Scripting, 0.7.0\"");
      TipText = buf.ToString();
    }

    protected virtual void SetYakTip()
    {
      var buf = new StringBuilder();
      buf.AppendLine(GetSearchTipHeader());
      buf.AppendLine($"LunchBox, 2025.5.5.0");
      buf.AppendLine($"LunchBox>=2025.5.5.0");
      buf.AppendLine();
      buf.AppendLine(GetReferenceTipHeader());
      buf.AppendLine($"#r \"yak: LunchBox\"");
      buf.AppendLine($"#r \"yak: LunchBox, 2025.5.5.0\"");
      buf.Append($"#r \"yak: LunchBox, 2025.5.5.0, LunchBoxML.gha\"");
      TipText = buf.ToString();
    }

    protected virtual void SetAssemblyTip()
    {
      var buf = new StringBuilder();
      buf.AppendLine(GetSearchLibraryTipHeader());
      buf.AppendLine($"Galapagos.dll");
      // Only the path examples depend on the target OS. Windows gets backslash separators and a
      // drive-letter absolute path, while other systems get forward slashes and a root-based
      // absolute path.
      if (RhinoCode.TargetOS is TargetOS.Windows)
      {
        buf.AppendLine($"relative\\path\\to\\Library.dll");
        buf.AppendLine($"C:\\path\\to\\Library.dll");
        buf.AppendLine();
        buf.AppendLine(GetReferenceTipHeader());
        buf.AppendLine($"#r \"lib: Galapagos.dll\"");
        buf.AppendLine($"#r \"lib: relative\\path\\to\\Library.dll\"");
        buf.Append($"#r \"lib: C:\\path\\to\\Library.dll\"");
      }
      else
      {
        buf.AppendLine($"relative/path/to/Library.dll");
        buf.AppendLine($"/path/to/Library.dll");
        buf.AppendLine();
        buf.AppendLine(GetReferenceTipHeader());
        buf.AppendLine($"#r \"lib: Galapagos.dll\"");
        buf.AppendLine($"#r \"lib: relative/path/to/Library.dll\"");
        buf.Append($"#r \"lib: /path/to/Library.dll\"");
      }
      TipText = buf.ToString();
    }

    protected virtual void SetPython3Tip()
    {
      var buf = new StringBuilder();
      buf.AppendLine(GetSearchTipHeader());
      buf.AppendLine($"numpy");
      buf.AppendLine($"numpy scipy");
      buf.AppendLine($"numpy>=2.3.1");
      buf.AppendLine($"numpy>=1.24 scipy");
      buf.AppendLine();
      buf.AppendLine(GetReferenceTipHeader());
      // The bare "#r:" form lists packages without a family prefix, next to the explicit "pip:"
      // form. The last two lines show extra installer arguments passed inside the same directive.
      buf.AppendLine($"#r: numpy scipy");
      buf.AppendLine($"#r \"pip: numpy scipy\"");
      buf.AppendLine($"#r \"pip: git+https://github.com/huggingface/transformers.git\"");
      buf.AppendLine($"#r \"pip: package --index-url https://custom.pypi.org/simple\"");
      buf.Append($"#r \"pip: package --find-links https://example.com/packages\"");
      TipText = buf.ToString();
    }

    protected virtual void SetPython2Tip()
    {
      var buf = new StringBuilder();
      buf.AppendLine(GetSearchWheelTipHeader());
      // The header and the first search example are the same on every OS. The branch only changes
      // the path separators and the absolute-path form of the search and reference examples.
      if (RhinoCode.TargetOS is TargetOS.Windows)
      {
        buf.AppendLine($"natsort-3.5.5-py2.py3-none-any.whl");
        buf.AppendLine($"relative\\path\\to\\package.whl");
        buf.AppendLine($"C:\\path\\to\\package.whl");
        buf.AppendLine();
        buf.AppendLine(GetReferenceTipHeader());
        buf.AppendLine($"#r: natsort-3.5.5-py2.py3-none-any.whl");
        buf.AppendLine($"#r: relative\\path\\to\\package.whl");
        buf.AppendLine($"#r: C:\\path\\to\\package.whl");
        buf.AppendLine($"#r \"wheel: natsort-3.5.5-py2.py3-none-any.whl\"");
        buf.AppendLine($"#r \"wheel: relative\\path\\to\\package.whl\"");
        buf.Append($"#r \"wheel: C:\\path\\to\\package.whl\"");
      }
      else
      {
        buf.AppendLine($"natsort-3.5.5-py2.py3-none-any.whl");
        buf.AppendLine($"/path/to/package.whl");
        buf.AppendLine();
        buf.AppendLine(GetReferenceTipHeader());
        buf.AppendLine($"#r: natsort-3.5.5-py2.py3-none-any.whl");
        buf.AppendLine($"#r: relative/path/to/package.whl");
        buf.AppendLine($"#r: /path/to/package.whl");
        buf.AppendLine($"#r \"wheel: natsort-3.5.5-py2.py3-none-any.whl\"");
        buf.AppendLine($"#r \"wheel: relative/path/to/package.whl\"");
        buf.Append($"#r \"wheel: /path/to/package.whl\"");
      }
      TipText = buf.ToString();
    }
  }
}
