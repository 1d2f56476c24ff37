/*
 * Describes the publish form of the publisher aspect: label, button and tip texts for each field,
 * plus tip-dot visibility and two tip aspects.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Serialization;
using IBinder = Rhino.Runtime.Code.Editor.IBinder;

namespace RhinoCodeEditor.Aspects;

public interface IMainPublisher : IPublisherAspect
{
  IEditorTipCard TipCard { get; }

  /// <summary>
  /// Package actions are a separate feature that this flag reports on. Their menu is obtained
  /// through TryGetPackageActionsMenu, and there are several button texts for their states.
  /// </summary>
  bool SupportsPackageActions { get; }
  string PackageButtonDefaultText { get; }
  string PackageButtonTestText { get; }
  string PackageButtonLoadText { get; }
  string PackageActionButtonText { get; }
  string PackageButtonText { get; }

  string PublishButtonText { get; }
  string SaveButtonText { get; }
  string GuidLabelText { get; }
  string NameLabelText { get; }
  string DescLabelText { get; }
  string TagsLabelText { get; }
  string AuthorLabelText { get; }
  string AuthManageButtonTip { get; }
  string VersionLabelText { get; }
  string VersionBetaOptionText { get; }
  string CopyrightLabelText { get; }
  string CopyrightButtonTip { get; }
  string LicenseLabelText { get; }
  string UrlLabelText { get; }
  string TargetLabelText { get; }
  string DestinationLabelText { get; }
  string BuildPathLabelText { get; }
  string BuildPathPlaceholder { get; }

  string TestsPathLabelText { get; }
  string PathBrowseButtonTip { get; }
  string PathOpenButtonTip { get; }
  string ShowTipDotsButtonTip { get; }
  /// <summary>
  /// This is the only settable member here; every other member is read-only.
  /// </summary>
  bool ShowTipDots { get; set; }


  string EditTitle { get; }

  ITipAspect VersionTip { get; }
  ITipAspect ButtonsTip { get; }


  bool TryGetPackageActionsMenu(out IGroupMenu menu);
  /// <summary>
  /// Despite the Try prefix this returns void, so callers get no success flag from the call itself.
  /// </summary>
  void TryReadLegacy(IReader reader);
}
