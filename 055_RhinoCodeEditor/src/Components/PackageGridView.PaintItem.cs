/*
 * Paints one package grid cell from left to right: an optional icon, the package id, then an
 * availability tag, each centred vertically in the cell's clip rectangle.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Environments;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public partial class PackageGridView
{
  /// <summary>
  /// A candidate package: its icon and id, then the installed or upgrade-available tag when it has one.
  /// </summary>
  protected void PaintItem(object sender, CellPaintEventArgs e)
  {
    // With no theme there are no fonts or colours to paint with, and rows whose item is not a
    // package stay blank.
    if (Theme is null || e.Item is not IPackageInfo package)
      return;

    var g = e.Graphics;
    var bounds = (Rectangle)e.ClipRectangle;
    int x = bounds.X + Ruler.Spacing;

    // A package with no icon starts its id at the spacing from the cell's left edge.
    if (Theme.TryGetIcon(package, out var icon))
    {
      g.DrawImage(icon, x, bounds.Y + (bounds.Height - icon.Height) / 2);
      x += icon.Width + Ruler.Spacing;
    }

    var font = Theme.FontPrimary;
    var id = package.Id ?? string.Empty;
    var size = (Size)g.MeasureString(font, id);
    g.DrawText(font, Theme.TextActiveColor, x, bounds.Y + (bounds.Height - size.Height) / 2, id);
    x += size.Width;

    if (package.Availability == PackageAvailability.Installed)
      DrawTag(g, Theme.FontSmall, Theme.PackageLocalColor, Theme.PackageLocalTextColor, x, bounds.Y, bounds.Height, InstalledText);
    else if (package.Availability == PackageAvailability.HasUpdates)
      DrawTag(g, Theme.FontSmall, Theme.PackageUpgradeColor, Theme.PackageUpgradeTextColor, x, bounds.Y, bounds.Height, UpgradeAvailableText);
  }
}
