// Stand-in for the host SDK: Rhino.UI.UserInterfaceRadioButton, a radio button drawn in a viewport.
// Checking one unchecks the other radio buttons of the same grid.
using System;

namespace Rhino.UI
{
  public class UserInterfaceRadioButton : UserInterfaceControl
  {
    bool m_checked;

    public UserInterfaceRadioButton(string text)
    {
      Text = text;
    }

    public string Text { get; set; }
    internal UserInterfaceGrid Parent { get; set; }

    public bool Checked
    {
      get => m_checked;
      set
      {
        if (m_checked == value)
          return;
        m_checked = value;
        if (value)
          Parent?.UncheckOtherRadioButtons(this);
        CheckedChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public event EventHandler CheckedChanged;

    protected override void OnMouseUp(MouseState mouse) => Checked = true;
  }
}
