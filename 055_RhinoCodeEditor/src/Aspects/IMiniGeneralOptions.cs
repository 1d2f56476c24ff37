/*
 * Adds layout settings to the general editor options, each given as a three-way aspect and as a
 * bool.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;

public interface IMiniGeneralOptions : IEditorGeneralOptions
{
  string MiniOptionHeader { get; }
  /// <summary>
  /// The three-way aspects are the editable settings; the bools further down are plain read-only
  /// values.
  /// </summary>
  IToggle3WayAspect ShowDashboardAspect { get; }
  IToggle3WayAspect CompactDashboardAspect { get; }
  IToggle3WayAspect CompactTabsAspect { get; }
  IToggle3WayAspect CompactBrowserAspect { get; }
  IToggle3WayAspect CompactConsoleAspect { get; }


  bool ShowDashboard { get; }
  bool CompactDashboard { get; }
  bool CompactTabs { get; }
  bool CompactBrowser { get; }
  bool CompactConsole { get; }
}
