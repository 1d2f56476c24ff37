/*
 * A resizable pink test window. Double-clicking its panel writes screen and coordinate diagnostics
 * to the Rhino command line.
 */
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.Testing;

public sealed class ScreenDpiTestForm : Form
{
  private Panel _panel;

  public static ScreenDpiTestForm ShowForm()
  {
    ScreenDpiTestForm form = new ScreenDpiTestForm();
    form.Show();
    return form;
  }

  public ScreenDpiTestForm()
  {
    Title = "Grasshopper 2 Screen Test";
    ClientSize = new Size(800, 400);
    Resizable = true;

    _panel = new Panel();
    Content = _panel;

    _panel.MouseDoubleClick += PanelOnMouseDoubleClick;
    _panel.BackgroundColor = Colors.DeepPink;
  }

  /// <summary>
  /// Logs the mouse position, then each screen's bounds, working area, DPI and logical pixel size,
  /// numbered from 0. It also logs the bounds of the screen under the mouse.
  /// </summary>
  private void PanelOnMouseDoubleClick(object sender, MouseEventArgs mouseEventArgs)
  {
    Rhino.RhinoApp.WriteLine("=====================================================");
    Rhino.RhinoApp.WriteLine("Eto Screen Test Start:");
    Rhino.RhinoApp.WriteLine("Mouse (x,y): ({0:0.0}, {1:0.0})", Mouse.Position.X, Mouse.Position.Y);
    int i = 0;
    foreach (Screen screen in Screen.Screens)
    {
      Rhino.RhinoApp.WriteLine("Screen #{0}:", i++);
      Rhino.RhinoApp.WriteLine("  Bounds: {0}", screen.Bounds);
      Rhino.RhinoApp.WriteLine("  Working Area: {0}", screen.WorkingArea);
      Rhino.RhinoApp.WriteLine("  Dots per inch: {0:0.0}", screen.DPI);
      Rhino.RhinoApp.WriteLine("  Logpixel size: {0:0.0}", screen.LogicalPixelSize);
      Rhino.RhinoApp.WriteLine();
    }

    RectangleF screenBounds = Screen.FromPoint(Mouse.Position).Bounds;
    Rhino.RhinoApp.WriteLine("Screen containing mouse: {0}", screenBounds);

    // The panel's rectangle starts at its own origin. It is mapped to screen space, and the screen
    // under the mouse is mapped back into panel space, so both conversions can be compared.
    RectangleF panelBounds = new RectangleF(0, 0, _panel.Width, _panel.Height);
    RectangleF panelBoundsScreen = _panel.RectangleToScreen(panelBounds);
    RectangleF screenBoundsPanel = _panel.RectangleFromScreen(screenBounds);

    Rhino.RhinoApp.WriteLine("Panel in screen coordinates: {0}", panelBoundsScreen);
    Rhino.RhinoApp.WriteLine("Screen in panel coordinates: {0}", screenBoundsPanel);

    Rhino.RhinoApp.WriteLine("=====================================================");
  }
}
