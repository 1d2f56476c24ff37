using System.Windows.Controls;
using System.Windows.Media;

namespace RhinoWindows.Controls
{
  /// <summary>
  /// A WPF button that shows an icon.
  /// </summary>
  public class IconButton : Button
  {
    public IconButton()
    {
      Content = m_image;
    }

    readonly Image m_image = new Image { Stretch = Stretch.None };
  }
}
