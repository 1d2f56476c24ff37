using System;
using System.Drawing;
using System.Windows.Forms;
using RhinoWindows.Forms;

namespace RhinoSplash
{
  /// <summary>
  /// The "getting started" banner: slides in from the right like UpdateAvailableControl when the
  /// splash data says there is no update (English user interface only); its link opens the
  /// getting-started pages.
  /// </summary>
  internal class GettingStartedControl : UserControl
  {
    const string GettingStartedUrl = "http://www.product.example/getting-started";
    Point m_destination_location;
    readonly Timer m_slide_timer = new Timer();
    readonly LinkLabel m_link = new LinkLabel();

    public GettingStartedControl()
    {
      FormUtilities.InitializeUserControl(this);
      Visible = false;
      m_link.Text = "New to Rhino? Get started here.";
      m_link.Dock = DockStyle.Fill;
      m_link.TextAlign = ContentAlignment.MiddleCenter;
      m_link.LinkClicked += (s, e) => SplashController.Data.OpenLink(GettingStartedUrl);
      Controls.Add(m_link);
      m_slide_timer.Interval = 500;
      m_slide_timer.Tick += m_slide_timer_Tick;
    }

    void m_slide_timer_Tick(object sender, EventArgs e)
    {
      m_slide_timer.Interval = 20;
      if (Location.X > m_destination_location.X)
        Location = new Point(Math.Max(m_destination_location.X, m_destination_location.X + 2 * (Location.X - m_destination_location.X) / 3 - 1), Location.Y);
      else
        m_slide_timer.Stop();
    }

    public void SlideIn()
    {
      if (InvokeRequired)
      {
        Invoke(new Action(SlideIn));
        return;
      }
      m_destination_location = Location;
      Location = new Point(Location.X + Width, Location.Y);
      Visible = true;
      m_slide_timer.Start();
    }
  }
}
