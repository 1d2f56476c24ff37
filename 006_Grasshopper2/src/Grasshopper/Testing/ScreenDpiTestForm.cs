/*
 * Provides a diagnostic window: a resizable 800 by 400 form filled with a deep pink panel.
 * Double-clicking the panel prints to the Rhino command line the mouse position; each screen's
 * bounds, working area, DPI and logical pixel size; the screen under the mouse; and the
 * panel-to-screen coordinate conversions in both directions.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;

namespace Grasshopper.Testing
{
    public sealed class ScreenDpiTestForm : Form
    {
        #region static  members

        /// <summary>
        /// Creates the form, shows it without blocking, and returns it so the caller keeps a
        /// reference.
        /// </summary>
        public static ScreenDpiTestForm ShowForm()
        {
            var form = new ScreenDpiTestForm();
            form.Show();
            return form;
        }

        #endregion
        
        private readonly Panel _panel;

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

        private void PanelOnMouseDoubleClick(object sender, MouseEventArgs mouseEventArgs)
        {
            RhinoApp.WriteLine("=====================================================");
            RhinoApp.WriteLine("Eto Screen Test Start:");

            RhinoApp.WriteLine("Mouse (x,y): ({0:0.0}, {1:0.0})", Mouse.Position.X, Mouse.Position.Y);
            
            // Numbers screens from zero, in the order that Screen.Screens returns them.
            int count = 0;
            foreach (Screen scr in Screen.Screens)
            {
                RhinoApp.WriteLine("Screen #{0}:", count++);
                RhinoApp.WriteLine("  Bounds: {0}", scr.Bounds);
                RhinoApp.WriteLine("  Working Area: {0}", scr.WorkingArea);
                RhinoApp.WriteLine("  Dots per inch: {0:0.0}", scr.DPI);
                RhinoApp.WriteLine("  Logpixel size: {0:0.0}", scr.LogicalPixelSize);
                RhinoApp.WriteLine();
            }

            var area = Screen.FromPoint(Mouse.Position).Bounds;
            RhinoApp.WriteLine("Screen containing mouse: {0}", area);

            // The panel's own rectangle in local coordinates is mapped out to screen coordinates.
            // The bounds of the screen under the mouse are mapped into panel coordinates, so both
            // directions of conversion get printed.
            var bounds = new RectangleF(
                0f, 0f,
                _panel.Width, _panel.Height);

            var  pscreen = _panel.RectangleToScreen(bounds);
            var pscreen2 = _panel.RectangleFromScreen(area);

            RhinoApp.WriteLine("Panel in screen coordinates: {0}", pscreen);
            RhinoApp.WriteLine("Screen in panel coordinates: {0}", pscreen2);
            
            RhinoApp.WriteLine("=====================================================");
        }
    }
}
