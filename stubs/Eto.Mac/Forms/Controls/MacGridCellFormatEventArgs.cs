// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Forms.Controls.MacGridCellFormatEventArgs,
// the cell formatting arguments of Eto.Mac's grids, with whether the font was set. The cell's AppKit
// values need AppKit.
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Mac.Forms.Controls
{
  public class MacGridCellFormatEventArgs : GridCellFormatEventArgs
  {
    public MacGridCellFormatEventArgs(GridColumn column, object item, int row) : base(column, item, row) { }

    public bool FontSet { get; set; }
    public override Font Font { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public override Color BackgroundColor { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public override Color ForegroundColor { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }
}
