using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// A square button that previews one icon of the icon selector (the light or the dark one, on a background of that
/// appearance); a right click opens the context menu registered on it.
/// </summary>
public class PreviewSplitButton : Button
{
    public PreviewSplitButton(int size, bool dark)
    {
        Size = new Size(size, size);
        BackgroundColor = dark ? Colors.Black : Colors.White;
    }

    public void RegisterContextMenu(ContextMenu menu)
    {
        MouseDown += (s, e) =>
        {
            if (e.Buttons != MouseButtons.Alternate)
                return;
            e.Handled = true;
            menu.Show(this);
        };
    }
}
