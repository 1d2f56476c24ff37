// Stand-in for the host SDK: Rhino.UI.UserInterfaceCheckBox, a check box drawn in a viewport; a mouse up over it toggles it.
using System;

namespace Rhino.UI
{
  public class UserInterfaceCheckBox : UserInterfaceControl
  {
    bool m_checked;

    public UserInterfaceCheckBox(string text)
    {
      Text = text;
    }

    public string Text { get; set; }

    public bool Checked
    {
      get => m_checked;
      set
      {
        if (m_checked == value)
          return;
        m_checked = value;
        CheckedChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public event EventHandler CheckedChanged;

    protected override void OnMouseUp(MouseState mouse) => Checked = !Checked;
  }
}
