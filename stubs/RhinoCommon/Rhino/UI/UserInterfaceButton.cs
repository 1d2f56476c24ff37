// Stand-in for the host SDK: Rhino.UI.UserInterfaceButton, a button drawn in a viewport; a mouse up over it clicks it.
using System;

namespace Rhino.UI
{
  public class UserInterfaceButton : UserInterfaceControl
  {
    public UserInterfaceButton() { }

    public event EventHandler Click;

    public string Svg { get; private set; }
    public void SetSvg(string svg) => Svg = svg;

    protected override void OnMouseUp(MouseState mouse) => Click?.Invoke(this, EventArgs.Empty);
  }
}
