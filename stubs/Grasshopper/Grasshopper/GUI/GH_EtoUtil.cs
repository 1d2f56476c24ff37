// Stand-in for the older node editor's SDK: helpers between the editor's Windows Forms controls and
// Eto windows. A Windows Forms control goes into an Eto layout as a native control host; a Windows
// Forms form stands as an Eto window of the same title (nothing is shown here).
using System.Windows.Forms;

namespace Grasshopper.GUI
{
  public static class GH_EtoUtil
  {
    /// <summary>Centres the window on the mouse cursor (on the one screen, within it if asked).</summary>
    public static void CenterFormOnCursor(Eto.Forms.Window form, bool limitToScreen)
    {
      var cursor = Eto.Forms.Mouse.Position;
      var location = new Eto.Drawing.Point((int)cursor.X - form.Width / 2, (int)cursor.Y - form.Height / 2);
      if (limitToScreen)
      {
        var screen = Eto.Forms.Screen.PrimaryScreen.WorkingArea;
        location.X = (int)System.Math.Max(screen.Left, System.Math.Min(location.X, screen.Right - form.Width));
        location.Y = (int)System.Math.Max(screen.Top, System.Math.Min(location.Y, screen.Bottom - form.Height));
      }
      form.Location = location;
    }

    public static Eto.Forms.Control ToEto(this Control control) => new Eto.Forms.NativeControlHost(control);

    public static Eto.Forms.Window ToEtoWindow(this Form form) => new Eto.Forms.Form { Title = form.Text };
  }
}
