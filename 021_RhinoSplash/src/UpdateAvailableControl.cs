/*
 * Shows an update notice panel with a label and a button, which slides in from the right. SlideIn
 * remembers the current location as the target, moves the control one width to the right, shows it
 * and starts a timer whose ticks ease it back. Clicking the button raises UpdateAvailable. The
 * rest are drawing helpers that fill rectangles or stroke rounded and flared GraphicsPath
 * outlines.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RhinoSplash.Properties;
using RhinoWindows.Forms;
using RhinoWindows.WindowsLocalization;

namespace RhinoSplash
{
  internal partial class UpdateAvailableControl : UserControl
  {
    Point m_destination_location;        // The Location we slide to.
    readonly Timer m_slide_timer = new Timer();

    public UpdateAvailableControl()
    {
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      RhinoWindows.Forms.FormUtilities.InitializeUserControl(this);
      InitializeComponent();
      // The first tick waits 500 ms; the tick handler then drops the interval to 20 ms.
      m_slide_timer.Interval = 500;
      m_slide_timer.Tick += m_slide_timer_Tick;
    }

    public event Action UpdateAvailable;

    void m_slide_timer_Tick(object sender, EventArgs e)
    {
      m_slide_timer.Interval = 20;
      if (Location.X > m_destination_location.X)
      {
        // Each tick keeps two thirds of the remaining offset minus one pixel, with Math.Max
        // stopping at the target: 300 px goes 199, 131, 86 and on to 0, and the next tick stops
        // the timer.
        Location = new Point(Math.Max(m_destination_location.X, m_destination_location.X + 2 * (Location.X - m_destination_location.X) / 3 - 1), Location.Y);
        Invalidate();
      }
      else
        m_slide_timer.Stop();
    }

    public void SlideIn()
    {
      Program.DebugTrace("View.UpdateAvailable.SlideIn() called");

      // Location and Visible must be set on the UI thread, so other threads re-enter through
      // Invoke, which waits for the call.
      if (InvokeRequired)
      {
        Program.DebugTrace("View.UpdateAvailable.SlideIn() invoking self");
        Invoke(new Action(SlideIn));
        return;
      }

      m_destination_location = Location;
      Location = new Point(Location.X + Width, Location.Y);
      Visible = true;
      m_slide_timer.Start();
      Program.DebugTrace("View.UpdateAvailable.SlideIn() returning");
    }


    void UpdateAvailable_Paint(object sender, PaintEventArgs e)
    {
      Graphics g = e.Graphics;
      g.SmoothingMode = SmoothingMode.HighQuality;

      Pen p = Pens.Gray;
      // Point and Size convert implicitly to PointF and SizeF, selecting the overload that fills
      // the background and draws a square border.
      DrawBackground(g, p, new Point(0, 0), Size, 6.0f);
    }

    public void DrawBackground(Graphics g, Pen p, RectangleF rect, float radius)
    {
      DrawRoundedRectangle(g, p, rect.X, rect.Y, rect.Width, rect.Height, radius);
    }

    public void DrawBackground(Graphics g, Pen p, PointF location, SizeF size, float radius)
    {
      g.FillRectangle(new SolidBrush(UiColors.UpdatesAvailableBackground), location.X, location.Y, size.Width, size.Height);
      // Subtracting one keeps the right and bottom border lines inside the control.
      g.DrawRectangle(new Pen(UiColors.Border), location.X, location.Y, size.Width - 1f, size.Height - 1f);
    }

    public static GraphicsPath GetRoundedRectangle(float x, float y, float width, float height, float radius)
    {
      GraphicsPath roundedRect = new GraphicsPath();
      if (radius < 0.1f)
        radius = 0.1f;
      // The figure runs clockwise from the top edge, arc by arc around the corners; the caller
      // owns the returned path and must dispose it, as DrawRoundedRectangle does.
      roundedRect.AddLine(x + radius, y, x + width - radius * 2, y);
      roundedRect.AddArc(x + width - radius * 2, y, radius * 2, radius * 2, 270, 90);
      roundedRect.AddLine(x + width, y + radius, x + width, y + height - radius * 2);
      roundedRect.AddArc(x + width - radius * 2, y + height - radius * 2, radius * 2, radius * 2, 0, 90);
      roundedRect.AddLine(x + width - radius * 2, y + height, x + radius, y + height);
      roundedRect.AddArc(x, y + height - radius * 2, radius * 2, radius * 2, 90, 90);
      roundedRect.AddLine(x, y + height - radius * 2, x, y + radius);
      roundedRect.AddArc(x, y, radius * 2, radius * 2, 180, 90);
      roundedRect.CloseFigure();
      return roundedRect;
    }

    public void DrawRoundedRectangle(Graphics g, Pen p, float x, float y, float width, float height, float radius)
    {
      GraphicsPath gp = GetRoundedRectangle(x, y, width, height, radius);
      g.DrawPath(p, gp);
      gp.Dispose();
    }

    public void DrawRoundyUpperExtension(Graphics g, Pen p, Brush b, float x, float y, float width, float height, float radius)
    {
      float diameter = radius * 2.0f;
      float TopOfhalfRoundTop = y;
      float BottomOfhalfRoundTop = y + height - 1.0f;
      float LeftOfhalfRoundRight = x + radius;
      float RightOfhalfRoundRight = x + width - radius;
      GraphicsPath gp = new GraphicsPath();
      // The top arcs sit outside the body, which spans x + radius to x + width - radius, so the
      // top flares outward, while the negative sweeps round the lower corners. Stroking before
      // CloseFigure leaves the top edge filled but undrawn.
      gp.AddArc(LeftOfhalfRoundRight - diameter, TopOfhalfRoundTop, diameter, diameter, 270, 90);
      gp.AddLine(LeftOfhalfRoundRight, TopOfhalfRoundTop + radius, LeftOfhalfRoundRight, BottomOfhalfRoundTop - diameter);
      gp.AddArc(LeftOfhalfRoundRight, BottomOfhalfRoundTop - diameter, diameter, diameter, 180, -90);
      gp.AddLine(LeftOfhalfRoundRight + radius, BottomOfhalfRoundTop, RightOfhalfRoundRight - radius, BottomOfhalfRoundTop);
      gp.AddArc(RightOfhalfRoundRight - diameter, BottomOfhalfRoundTop - diameter, diameter, diameter, 90, -90);
      gp.AddLine(RightOfhalfRoundRight, BottomOfhalfRoundTop - diameter, RightOfhalfRoundRight, TopOfhalfRoundTop + radius);
      gp.AddArc(RightOfhalfRoundRight, TopOfhalfRoundTop, diameter, diameter, 180, 90);
      g.DrawPath(p, gp);
      gp.CloseFigure();
      LinearGradientBrush linGrBrush = new LinearGradientBrush(new PointF(x, y), new PointF(x, y + height), Color.FromArgb(255, 253, 235), Color.FromArgb(255, 238, 185));
      g.FillPath(linGrBrush, gp);
      gp.Dispose();
    }

    void UpdateAvailableButtonClick(object sender, EventArgs e)
    {
      if (UpdateAvailable != null)
        UpdateAvailable();
    }

    void UpdateAvailableControl_Load(object sender, EventArgs e)
    {
      // Localization runs first since it may change text and sizes; only then is the label widened
      // and the button pinned 10 px from the bottom-right corner.
      this.LocalizeControl();

      if (label1.Width < Width)
        label1.Width = Width;

      UpdateAvailableButton.Left = this.Width - UpdateAvailableButton.Width - 10;
      UpdateAvailableButton.Top = this.Height - UpdateAvailableButton.Height - 10;
    }

  }
}
