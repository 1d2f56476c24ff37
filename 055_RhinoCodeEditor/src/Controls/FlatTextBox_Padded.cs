/*
 * Wraps an inner TextBox in a themeable table layout and forwards text, placeholder, text colour,
 * focus and focus state to it. TextChanged is raised through the virtual OnTextChanged, so
 * subclasses can delay or filter it.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Components;
using System;

namespace RhinoCodeEditor.Controls
{
  internal class FlatTextBox_Padded : BaseTableLayout
  {
    #region fields..

    private readonly TextBox _tbox;

    #endregion fields..

    #region event handlers..

    private void tf(object s, EventArgs e) => OnTextChanged(e);

    protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);

    #endregion event handlers..

    #region methods..

    public override void Focus()
    {
      base.Focus();
      // Focus goes to the layout first, then to the inner box so that typing lands there.
      _tbox.Focus();
    }
    #endregion methods..

    #region properties..

    public event EventHandler TextChanged;

    public string Text
    {
      get => _tbox.Text;
      set => _tbox.Text = value;
    }

    public string PlaceholderText
    {
      get => _tbox.PlaceholderText;
      set => _tbox.PlaceholderText = value;
    }

    public Color TextColor
    {
      get => _tbox.TextColor;
      set => _tbox.TextColor = value;
    }

    public new Color BackgroundColor
    {
      get => base.BackgroundColor;
      set
      {
        // Painted on both so the layout around the box matches the box itself.
        base.BackgroundColor = value;
        _tbox.BackgroundColor = value;
      }
    }

    public override bool HasFocus => _tbox.HasFocus;

    #endregion properties..
  }
}
