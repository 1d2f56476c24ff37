/*
 * A user control that draws a stopwatch-style gauge filled clockwise from 12 o'clock in proportion
 * to PercentFull. It also draws an outline circle, a stem at the top and twelve tick marks. The
 * outline, stem and ticks use OutlineColor, and the fill uses ForeColor. Setting the properties
 * does not repaint the control by itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace RhinoSplash
{
  public partial class Clock : UserControl
  {
    public Clock()
    {
      RhinoWindows.Forms.FormUtilities.InitializeUserControl(this);
      InitializeComponent();
    }

    private void Clock_Paint(object sender, PaintEventArgs e)
    {
      Rectangle rect = ClientRectangle;
      // A 10 px margin on every side, then a square of the shorter side anchored at the top-left.
      // For example, a 120×100 client gives a 100×80 inset rectangle and an 80×80 square at
      // (10,10).
      rect.Inflate(-10, -10);

      int widthheight = Math.Min(rect.Width, rect.Height);
      rect.Width = widthheight;
      rect.Height = widthheight;

      // PercentFull 25 gives 90°, a quarter sweep from -90° (straight up). Values are not clamped.
      float angle = (360f * PercentFull) / 100f;

      e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
      e.Graphics.CompositingQuality = CompositingQuality.HighQuality;

      // fill the clock
      float start_angle = -90.0f;
      e.Graphics.FillPie(new SolidBrush(ForeColor), rect, start_angle, angle);

      // draw full clock circle
      Pen outlinePen = new Pen(OutlineColor, 3f);
      e.Graphics.DrawEllipse(outlinePen, rect);

      // draw clock stem
      Rectangle stem = rect;
      stem.Width = 14;
      // The stem is placed at fixed y offsets 2 and 6: a 14×6 cap, then a 6 px wide neck under it,
      // both centred over the square.
      stem.Location = new Point((rect.Width - stem.Width)/2 + rect.Left,2);
      stem.Height = 6;
      e.Graphics.FillRectangle(new SolidBrush(OutlineColor), stem);
      stem.Width = 6;
      stem.Location = new Point((rect.Width - stem.Width) / 2 + rect.Left, 6);
      e.Graphics.FillRectangle(new SolidBrush(OutlineColor), stem);


      Pen tick_pen = new Pen(OutlineColor, 1.4f);

      // draw ticks
      Point center = new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
      // Each tick runs 5 px inward from 4 px inside the radius. The 30° steps give 12 ticks, the
      // first at 3 o'clock.
      int start_dist = rect.Width / 2 - 4;
      int end_dist = start_dist - 5;

      for (int ticks_angle = 0; ticks_angle < 360; ticks_angle += 30)
      {
        // Get the angle's sine and cosine.
        double sin = Math.Sin(ticks_angle * Math.PI / 180.0);
        double cos = Math.Cos(ticks_angle * Math.PI / 180.0);

        // Find endpoints.
        double x1 = end_dist * cos;
        double y1 = end_dist * sin;
        double x2 = start_dist * cos;
        double y2 = start_dist * sin;

        // Draw the tick.
        e.Graphics.DrawLine(tick_pen,
          new PointF((float)x1 + center.X, (float)y1 + center.Y),
          new PointF((float)x2 + center.X, (float)y2 + center.Y));
      }
    }

    [Category("Appearance")]
    [Description("Outline color of the Clock")]
    public Color OutlineColor { get; set; }

    [Category("Appearance")]
    [Description("Percent Full")]
    public int PercentFull { get; set; }
  }
}
