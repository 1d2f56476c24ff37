using Eto.Forms;

namespace RhinoWindows.Controls
{
  /// <summary>
  /// Hosts an Eto control in Windows Forms through its native WPF element.
  /// </summary>
  public class EtoElementHost : WpfElementHost
  {
    public EtoElementHost(Control control)
      : base(control.ToNative(), null)
    {
    }
  }
}
