// Stand-in (compiled into part 028's Toolbars assembly) for RMA.WinForms.RMAUISeparatorLabel, a Windows
// Forms control of the host's UI library (not in the repository): a label with a line after its text.
using System.Drawing;
using System.Windows.Forms;

namespace RMA.WinForms
{
  class RMAUISeparatorLabel : Label
  {
    /// <summary>The label is at least as wide as its text.</summary>
    public bool AutoSizeMinimumWidth { get; set; }

    /// <summary>The line takes the host's highlight colour rather than the text's.</summary>
    public bool RMAUI_UseSpecialColor { get; set; }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      var text = TextRenderer.MeasureText(e.Graphics, Text, Font);
      if (AutoSizeMinimumWidth && Width < text.Width)
        Width = text.Width;
      int y = Height / 2;
      using (var pen = new Pen(RMAUI_UseSpecialColor ? SystemColors.Highlight : ForeColor))
        e.Graphics.DrawLine(pen, text.Width + 2, y, Width, y);
    }
  }
}
