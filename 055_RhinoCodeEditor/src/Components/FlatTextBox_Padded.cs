/*
 * Wraps an Eto TextBox inside a table layout and passes text, placeholder, text color and
 * background through to it, raising property change notifications. Focus, focus state and the
 * themed font also go to the inner box. TextBinding uses the wrapper's TextChanged event. A
 * second, borderless text box subclass takes its font from the theme and selects all text on
 * focus.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.UI;

using System;

namespace RhinoCodeEditor.Components
{
  public class FlatTextBox_Padded: BaseTableLayout
  {
    #region Properties (Binding & CLR)
    /// <summary>
    /// All text state lives in this inner box, and the Text, PlaceholderText and TextColor
    /// properties read and write it directly.
    /// </summary>
    protected readonly TextBox m_tbox;

    /// <summary>
    /// The binding reads and writes Text and subscribes to TextChanged, so bound targets update
    /// when that event fires, not on PropertyChanged.
    /// </summary>
    public BindableBinding<FlatTextBox_Padded, string> TextBinding
      => new(this, c => c.Text, (c, v) => c.Text = v, (c, h) => c.TextChanged += h, (c, h) => c.TextChanged -= h);

    public string Text
    {
      get => m_tbox.Text;
      set
      {
        // Comparing first means assigning the current value raises no redundant notification.
        if(m_tbox.Text != value)
        {
          m_tbox.Text = value;
          OnPropertyChanged(nameof(Text));
        }
      }
    }

    public string PlaceholderText
    {
      get => m_tbox.PlaceholderText;
      set
      {
        if(m_tbox.PlaceholderText != value)
        {
          m_tbox.PlaceholderText = value;
          OnPropertyChanged(nameof(PlaceholderText));
        }
      }
    }

    public Color TextColor
    {
      get => m_tbox.TextColor;
      set
      {
        if(m_tbox.TextColor != value)
        {
          m_tbox.TextColor = value;
          OnPropertyChanged(nameof(TextColor));
        }
      }
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Because this hides rather than overrides, only assignments made through this type also
    /// recolor the inner box; setting it through a base-type reference colors the container alone.
    /// </summary>
    public new Color BackgroundColor
    {
      get => base.BackgroundColor;
      set
      {
        // Both get the same color so the padding area and the text area look like one surface; the
        // notification fires even when the value is unchanged.
        base.BackgroundColor = value;
        m_tbox.BackgroundColor = value;
        OnPropertyChanged(nameof(BackgroundColor));
      }
    }
    #endregion

    #region Events (CLR & Binding)
    public event EventHandler<EventArgs> TextChanged;
    #endregion

    #region Properties (Override)
    /// <summary>
    /// Focus is read from the inner box, matching Focus, which moves focus there.
    /// </summary>
    public override bool HasFocus => m_tbox.HasFocus;
    #endregion

    #region Methods (Override)
    public override void Focus()
    {
      // The base call runs first and the inner box is focused last, so the inner box ends up
      // holding focus.
      base.Focus();
      m_tbox.Focus();
    }
    #endregion

    protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);
    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      m_tbox.Font = Theme.FontMedium;
    }
    private void OnTextBoxTextChanged(object s, EventArgs e) => OnTextChanged(e);
  }

  public class FlatTextBox: BaseTextBox, System.ComponentModel.INotifyPropertyChanged, IThemeable
  {
    protected Padding m_padding = Padding.Empty;
    public Padding Padding
    {
      get => m_padding;
      // Unlike Size below, this setter notifies on every assignment, including one that repeats
      // the current value.
      set
      {
        m_padding = value;
        OnPropertyChanged(nameof(Padding));
      }
    }

    #region Override (Eto.Forms.Control)
    public override Size Size
    {
      get => base.Size;

      set
      {
        if(value != base.Size)
        {
          base.Size = value;
          OnPropertyChanged(nameof(Size));
        }
      }
    }
    #endregion

    #region Override (Eto.Forms.TextControl)
    public FlatTextBox() : base()
    {
      // Hides the border and, with AutoSelectMode.Always, selects all text whenever the box gains
      // focus.
      ShowBorder = false;
      AutoSelectMode = AutoSelectMode.Always;
    }
    #endregion

    #region Methods (Override)
    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      Font = Theme.FontMedium;
    }
    #endregion
  }
}
