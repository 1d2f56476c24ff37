// Stand-in for the host SDK: Rhino.UI.MouseCallbackEventArgs, a mouse event in a view.
using System.ComponentModel;
using Rhino.Display;

namespace Rhino.UI
{
  public class MouseCallbackEventArgs : CancelEventArgs
  {
    /// <summary>Hook for the host example: a mouse event in the view with the button and keys given.</summary>
    public MouseCallbackEventArgs(RhinoView view, MouseButton mouseButton, bool ctrlKeyDown, bool shiftKeyDown)
    {
      View = view;
      MouseButton = mouseButton;
      CtrlKeyDown = ctrlKeyDown;
      ShiftKeyDown = shiftKeyDown;
    }

    public RhinoView View { get; }
    public MouseButton MouseButton { get; }
    public bool CtrlKeyDown { get; }
    public bool ShiftKeyDown { get; }
  }
}
