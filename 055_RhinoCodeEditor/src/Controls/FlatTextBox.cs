/*
 * Provides a borderless text box that selects all its text on focus. It takes part in theming
 * through an empty UpdateTheme that subclasses can override.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Controls
{
  internal class FlatTextBox : TextBox, IThemeable
  {
    #region fields..

    private Padding _padding = Padding.Empty;

    #endregion fields..

    #region constructors..

    public FlatTextBox() : base()
    {
      ShowBorder = false;
      AutoSelectMode = AutoSelectMode.Always;
    }

    #endregion constructors..

    #region methods..

    public virtual void UpdateTheme()
    {
    }

    #endregion methods..

    #region properties..

    public Padding Padding
    {
      get => _padding;
      set => _padding = value;
    }

    public override Size Size
    {
      get => base.Size;
      set
      {
        var oldSize = base.Size;
        // Forwards the size to the base control only when it actually differs.
        if (value != oldSize)
        {
          base.Size = value;
        }
      }
    }

    #endregion properties..
  }
}
