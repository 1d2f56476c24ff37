// Stand-in for the older node editor's SDK: a text box in a context menu (Windows Forms build only).
#if WINFORMS
using System.Windows.Forms;

namespace Grasshopper.GUI
{
  public class GH_MenuTextBox : ToolStripTextBox
  {
    public delegate void KeyDownEventHandler(GH_MenuTextBox sender, KeyEventArgs e);
    public delegate void TextChangedEventHandler(GH_MenuTextBox sender, string text);

    public GH_MenuTextBox(ToolStripDropDown menu, string text, bool lockOnFocus)
    {
      Text = text ?? string.Empty;
      base.KeyDown += (s, e) => KeyDown?.Invoke(this, e);
      base.TextChanged += (s, e) => TextChanged?.Invoke(this, Text);
      menu.Items.Add(this);
    }

    public new event KeyDownEventHandler KeyDown;
    public new event TextChangedEventHandler TextChanged;
  }
}
#endif
