/*
 * View model for the package search field. It gives the base PackageSpecAspect a tip object with
 * localized headers and sorts the package environments it finds by kind. When the current
 * environment changes, the tip and the search placeholder are refreshed from it, or both are
 * cleared if there is none. Status and error texts for searches are supplied to the base through
 * overrides.
 */
using System.Collections.Generic;
using System.Linq;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects
{
  public class PackageSpecVM : PackageSpecAspect, IEditorPackageSpec
  {
    #region Tip
    /// <summary>
    /// Supplies localized headers to the base spec tip. It is created with the Error kind and an
    /// empty body, and UpdateTip fills in the content.
    /// </summary>
    protected class TA : PackageSpecTip
    {
      public TA() 
        :base(MessageKind.Error, Localization.LocalizeString("Search Tip", 167), string.Empty)
      {
      }
      /// <summary>
      /// The {0} is a format slot for an example name and version.
      /// </summary>
      protected override string GetGenericTip() => Localization.LocalizeString("Search by name, or specify name and version e.g. \"{0}\"", 509);
      protected override string GetSearchTipHeader() => Localization.LocalizeString("Search packages:", 168);
      protected override string GetSearchLibraryTipHeader() => Localization.LocalizeString("Search by name, or specify library file name (including extension) or path (absolute or relative):", 169);
      protected override string GetSearchWheelTipHeader() => Localization.LocalizeString("Specify relative or absolute wheel path:", 170);
      protected override string GetReferenceTipHeader() => Localization.LocalizeString("or add directive to your script:", 171);
    }
    #endregion


    #region Bindings

    protected IEditorTipCard m_tipCardVM;
    public IEditorTipCard TipCard
    {
      get => m_tipCardVM;
      protected set
      {
        if (m_tipCardVM == value) return; m_tipCardVM = value;
        OnPropertyChanged(nameof(TipCard));
      }
    }

    protected string m_defaultSearchPlaceholder = Localization.LocalizeString("Search", 500);
    protected string m_searchPlaceholder = string.Empty;
    public string SearchPlaceholder
    {
      get => m_searchPlaceholder;
      protected set { var s = value ?? string.Empty; if (m_searchPlaceholder != s) { m_searchPlaceholder = s; OnPropertyChanged(nameof(SearchPlaceholder)); } }
    }

    public string LibraryBrowseText { get; protected set; } = Localization.LocalizeString("Browse", 462);
    public string SearchLabelText { get; protected set; } = Localization.LocalizeString("Search / Specify Package(s)", 481);
    public string PackageSourceLabelText { get; protected set; } = Localization.LocalizeString("Package Source", 505);
    public string PackageInstalledText { get; protected set; } = Localization.LocalizeString("Installed", 506);
    public string PackageUpgradeAvailableText { get; protected set; } = Localization.LocalizeString("Upgrade Available", 508);


    #endregion

    /// <summary>
    /// The tip card comes from the caller, which lets PackageAddVM share it; the placeholder starts
    /// as "Search" until an environment is selected.
    /// </summary>
    public PackageSpecVM(Rhino.Runtime.Code.Code code, IEditorTipCard tipCard)
      : base(code, new PackageSpecVM.TA())
    {
      m_tipCardVM = tipCard;
      SearchPlaceholder = m_defaultSearchPlaceholder;
    }

    /// <summary>
    /// Sorted from high rank to low by EnvironsSorter. OrderByDescending is stable, so environments
    /// with equal rank keep the order the base returned.
    /// </summary>
    protected override IEnumerable<IEnvirons> CollectPackageEnvirons() => 
    base.CollectPackageEnvirons().OrderByDescending(EnvironsSorter);

    #region overrides

    protected override void OnCurrentEnvironsChanged()
    {
      base.OnCurrentEnvironsChanged();
      // With a current environment, UpdateTip also produces the placeholder text for that kind of
      // search. Without one, the tip is cleared and the placeholder is emptied.
      if (TryGetCurrentEnvirons(out var environs))
      {
        (m_tip as TA).UpdateTip(environs, out string placeholderText);
        SearchPlaceholder = placeholderText;
      }
      else 
      {
        (m_tip as TA).ClearTip();
        SearchPlaceholder = string.Empty;
      }
    }


    /// <summary>
    /// A search term of numpy gives: Searching for "numpy".
    /// </summary>
    protected override string GetQueryingSpecsMessage() =>
      string.Format(Localization.LocalizeString("Searching for \"{0}\"", 528), SearchTerm);
    protected override string GetQueryingLocalsMessage() => Localization.LocalizeString("Searching for installed packages", 532);
    protected override string GetQueryingSpecsErrorMessage() => Localization.LocalizeString("Error searching for package", 533);
    protected override string GetEnvironErrorMessage() => 
      Localization.LocalizeString("Corrupt Environment. Restart Rhino or Open Logs for Details", 233);
    #endregion

    #region QueryEnvirons sorter
    /// <summary>
    /// Ranks an environment for sorting: NuGet family 3, yak family 2, library-file family 1,
    /// anything else 0. NuGet sources therefore list first and unknown ones last.
    /// </summary>
    protected static int EnvironsSorter(IEnvirons e)
    {
      // Matches against the family of the user NuGet environment's taxon, not its exact id.
      if (NuGetEnvirons.User.Id.Taxon.OfFamily.Matches(e.Id.Taxon)) return 3;
      if ("yak" == e.Id.Taxon.Family) return 2;
      if (LibraryFileEnvirons.User.Id.Taxon.OfFamily.Matches(e.Id.Taxon)) return 1;
      return 0;
    }
    #endregion

  }
}
