/*
 * Plain data holders for a legacy dock bar, read from legacy toolbar files. LegacyDockBar carries
 * identity, name, source references and a style, and links to one LegacyDockBarPlacement and one
 * LegacyDockBarTab. The placement records float and docked positions and sizes, visibility and
 * dock locations. The tab names a toolbar through a LegacyRefResource. No class here checks or
 * validates its values.
 */
using System;
using Eto.Drawing;
namespace Rhino.Toolbars.IO.Legacy
{
  internal class LegacyDockBar : ILegacyToolbarElement
  {
    public bool Modified { get; set; }
    public Guid SourceGuid { get; set; }
    public Guid Id { get; set; }
    /// <summary>
    /// Default builds a new placement on every read, so each dock bar gets its own object and
    /// changing one placement never reaches another.
    /// </summary>
    public LegacyDockBarPlacement Placement { get; set; } = LegacyDockBarPlacement.Default;

    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// A single tab object rather than a list, and it stays null until assigned.
    /// </summary>
    public LegacyDockBarTab Tabs { get; set; }
    public Guid SourceGroupFile { get; set; }
    public Guid SourceGroup { get; set; }
    public bool Unmanaged { get; set; }
    public LegacyDockStyle DockStyle { get; set; }
  }

  internal class LegacyDockBarPlacement
  {
    /// <summary>
    /// Returns a new instance per call rather than a shared one, so callers may change the result
    /// freely.
    /// </summary>
    public static LegacyDockBarPlacement Default => new LegacyDockBarPlacement();
    /// <summary>
    /// X,Y
    /// </summary>
    public PointF FloatPoint { get; set; } = new PointF(0, 0);
    /// <summary>
    /// X,Y
    /// </summary>
    public Size FloatSize { get; set; } = new Size(0, 0);
    /// <summary>
    /// X,Y
    /// </summary>
    public Size DockBandSize { get; set; } = new Size(0, 0);
    /// <summary>
    /// Starts true, so a placement whose visibility is never read from the file is shown.
    /// </summary>
    public bool Visible { get; set; }=true;
    public LegacyDockSiteLocation DockLocation { get; set; }
    public LegacyDockSiteLocation RecentDockLocation { get; set; }
    /// <summary>
    /// Separate from LegacyDockBar.DockStyle; nothing here keeps the two values in step.
    /// </summary>
    public LegacyDockStyle DockStyle { get; set; }
    /// <summary>
    /// X,Y
    /// </summary>
    public Size DockBandItemSize { get; set; }
    public Guid DockBarId { get; set; }
    /// <summary>
    /// X,Y
    /// </summary>
    public PointF DockedPlacement { get; set; }
  }

  internal class LegacyDockBarTab
  {
    public string Name { get; set; } = string.Empty;
    public LegacyTabType Type { get; set; }
    public LegacyItemDisplayStyle DisplayStyle { get; set; }
    public bool CanBeEmpty { get; set; }
    public Guid SelectedItem { get; set; } = Guid.Empty;
    /// <summary>
    /// Starts as the None reference rather than null.
    /// </summary>
    public LegacyRefResource<LegacyToolbar> ToolBar { get; set; } = LegacyRefResource<LegacyToolbar>.None;
  }
}
