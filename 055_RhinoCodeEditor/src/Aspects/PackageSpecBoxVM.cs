using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// ViewModel of <see cref="Rhino.Runtime.Code.Editor.Aspects.PackageSpecAspect"/>.
/// </summary>
public class PackageSpecBoxVM : PackageSpecAspect
{
  public string BrowseText { get; protected set; } = Localization.LocalizeString("Browse", 462);

  /// <summary>
  /// Gets the <see cref="Rhino.UI.Localization.LocalizeString"/> for the search box.
  /// </summary>
  public string SearchLabelText { get; protected set; } = Localization.LocalizeString("Search / Specify Package(s)", 481);

  /// <summary>
  /// Gets the <see cref="Rhino.UI.Localization.LocalizeString"/> for the search box null text.
  /// </summary>
  public string SearchPlaceholder { get; protected set; } = Localization.LocalizeString("Search", 500);

  /// <summary>
  /// Gets the <see cref="Rhino.UI.Localization.LocalizeString"/> for the source label.
  /// </summary>
  public string PackageSourceLabelText { get; protected set; } = Localization.LocalizeString("Package Source", 505);

  /// <summary>
  /// Gets the <see cref="Rhino.UI.Localization.LocalizeString"/> for the
  /// installed text.
  /// </summary>
  public string InstalledText { get; protected set; } = Localization.LocalizeString("Installed", 506);

  /// <summary>
  /// Gets the <see cref="Rhino.UI.Localization.LocalizeString"/> for the
  /// upgrade text.
  /// </summary>
  public string UpgradeAvailableText { get; protected set; } = Localization.LocalizeString("Upgrade Available", 508);
  /// <summary>
  /// Gets the version qualifier example.
  /// </summary>
  public string GenericSpecExample { get; protected set; } = "package>=1.2.3";
  public string PyPIExample { get; protected set; } = "numpy>=2.3.1";
  public string WheelExample { get; protected set; } = "natsort-3.5.5-py2.py3-none-any.whl";
  public string NuGetExample { get; protected set; } = "RestSharp, 112.1.0";
  public string YakExample { get; protected set; } = "LunchBox, 2025.5.5.0";
  public string LibraryExample { get; } = "Galapagos.dll";

  /// <summary>
  /// Gets the <see cref="Rhino.UI.Localization.LocalizeString"/> for the package spec tip.
  /// </summary>
  public string SpecTip { get; protected set; } = Localization.LocalizeString(
    "Search by name, or specify name and version e.g. \"{0}\"", 509);

  /// <summary>
  /// Gets the <see cref="Rhino.UI.Localization.LocalizeString"/> for the wheel spec tip.
  /// </summary>
  public string WheelSpecTip { get; protected set; } = Localization.LocalizeString(
    "Specify relative or absolute wheel path e.g. \"{0}\"", 510);

  /// <summary>
  /// Gets the <see cref="Rhino.UI.Localization.LocalizeString"/> for the library file spec tip.
  /// </summary>
  public string LibrarySpecTip { get; protected set; } = Localization.LocalizeString(
    "Search by name, or specify library file name (including extension) or path " +
    "(absolute or relative) e.g. \"{0}\"", 520);

  protected readonly Host m_host;
  protected readonly string m_corruptEnvMsg = Localization.LocalizeString(
    "Corrupt Environment. Restart {0} or Open Logs for Details", 448);

  public PackageSpecBoxVM(Host host, Code code) : base(code)
  {
    m_host = host;
  }

  public bool HandleEnvironsShortcuts(KeyEventArgs e)
  {
    var targetModifier = RhinoCode.TargetOS == TargetOS.macOS ? Keys.Application : Keys.Control;
    // Only the low byte of the key is compared. Keys 40 to 48 map to environment indexes 0 to 8,
    // e.g. key 42 selects index 2.
    var key = (int) e.Key & 255;
    // All bits of the platform modifier must be held (Application on macOS, Control elsewhere).
    // Extra modifiers do not block the shortcut.
    if (key >= 40 && key <= 48 && (e.Modifiers & targetModifier) == targetModifier)
    {
      var index = key - 40;
      // The index is not checked against the number of environments, so out-of-range handling is
      // left to CurrentIndex.
      Environs.CurrentIndex = index;
      e.Handled = true;
      return true;
    }

    return false;
  }

  protected override string GetQueryingSpecsMessage()
  {
    // Formats the current search term into the message at the time it is asked for, e.g.
    // "Searching for \"numpy\"".
    return string.Format(Localization.LocalizeString("Searching for \"{0}\"", 528), SearchTerm);
  }

  protected override string GetQueryingLocalsMessage()
  {
    return Localization.LocalizeString("Searching for installed packages", 532);
  }

  protected override string GetQueryingSpecsErrorMessage()
  {
    return Localization.LocalizeString("Error searching for package", 533);
  }

  protected override string GetEnvironErrorMessage()
  {
    // Fills the host process name into the corrupt-environment message so it names the application
    // to restart.
    return string.Format(m_corruptEnvMsg, m_host.ProcessName);
  }

  protected override IEnumerable<IEnvirons> CollectPackageEnvirons()
  {
    // Higher sort keys come first: NuGet, then yak, then library files, then all others. Ties keep
    // base order because OrderByDescending is stable.
    return base.CollectPackageEnvirons().OrderByDescending(EnvironsSorter);
  }

  protected static int EnvironsSorter(IEnvirons e)
  {
    // The checks run in order, so the first family that matches decides the rank.
    if (NuGetEnvirons.User.Id.Taxon.OfFamily.Matches(e.Id.Taxon))
      return 3;
    if ("yak" == e.Id.Taxon.Family)
      return 2;
    if (LibraryFileEnvirons.User.Id.Taxon.OfFamily.Matches(e.Id.Taxon))
      return 1;
    return 0;
  }
}
