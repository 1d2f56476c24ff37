/*
 * A status board at the standard tray height, with 6-pixel spacing and padding for both tray sides
 * and a one-pixel top border.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  public class StatusBar : StatusBoard
  {
    public StatusBar()
    {
      LeftTraysSpacing = 6;
      LeftTraysPadding = 6;
      RightTraysSpacing = 6;
      RightTraysPadding = 6;

      Height = Ruler.TrayHeight;

      DisplayPointerCursor = false;

      BorderTop = 1;
    }
  }
}
