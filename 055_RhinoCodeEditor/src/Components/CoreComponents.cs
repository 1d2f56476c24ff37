/*
 * Basic layout and text-entry controls built on themed base classes. SpacerPanel gives gaps one
 * spacing unit wide or high. HeaderedPanel stacks a themed header bar holding a title label above
 * a content panel that fills the remaining height, and it shortens the title to fit whenever the
 * title or the panel size changes. PaddedTextControl hosts a text control inside a drawable that
 * paints a theme background and an optional border, with padding that depends on the platform.
 * PaddedTextBox binds its inner box two-way for text and derives a placeholder that can be hidden
 * while the box is disabled.
 */
using System;
using System.Text;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  #region --- Panels ---
  public class SpacerPanel : BasePanel
  {
    public static SpacerPanel NewH() => new SpacerPanel { Width = Ruler.Spacing };
    public static SpacerPanel NewV() => new SpacerPanel { Height = Ruler.Spacing };
  }

  public class SimplePanel : BasePanel
  {
    //Default
  }

  public abstract class HeaderedPanel : BasePanel
  {
    protected readonly ControlBoard m_header;
    protected readonly ControlBoardLabel m_headerLabel;
    protected readonly Panel m_container;
    protected string m_title;

    public BindableBinding<HeaderedPanel, string> TitleBinding =>
      new BindableBinding<HeaderedPanel, string>(this, Binding.Property<string>("Title"));

    public virtual string Title
    {
      get => m_title;
      set
      {
        // Null is stored as empty, so comparisons and text fitting never see null.
        value = value ?? string.Empty;
        if (m_title != value)
        {
          m_title = value;
          OnPropertyChanged("Title");
        }
      }
    }

    public HeaderedPanel()
    {
      m_header = new ControlBoard
      {
        BorderTop = 1,
        DisplayPointerCursor = false,
        LeftTraysSpacing = Ruler.Spacing,
        LeftTraysPadding = Ruler.Padding,
        RightTraysSpacing = Ruler.Spacing,
        RightTraysPadding = Ruler.Padding,
        ProgressBarLocation = ControlBoardLocation.Bottom,
        ProgressBarHeight = 2,
        MessageBarLocation = ControlBoardLocation.Bottom,
        MessageBarHeight = 2,
      };

      m_headerLabel = new ControlBoardLabel
      {
        Text = string.Empty,
        TextAlignment = TextAlignment.Center,
        VerticalAlignment = VerticalAlignment.Top,
      };
      m_container = new Panel();
      m_title = string.Empty;

      // On its way from Title to the label, the title passes through RefitHeaderText, so a new
      // title is shortened to the current width.
      m_headerLabel
        .TextBinding
        .Convert(t => t, t => RefitHeaderText(t))
        .Bind(this, c => c.Title);

      m_headerLabel
        .ThemeBinding
        .Bind(this, c => c.Theme);

      m_header
        .LeftTray
        .AddToTray(m_headerLabel, false);

      m_header
        .Clicked += OnHeaderClicked;

      m_header
        .ThemeBinding
        .Bind(this, c => c.Theme);

      // The header row keeps its natural height, and the container row scales to take the rest.
      Content = new TableLayout
      {
        Rows =
        {
          m_header,
          new TableRow{ Cells = { m_container }, ScaleHeight = true }
        }
      };

      BackgroundColor = Colors.Transparent;
    }

    protected virtual void OnHeaderClicked(object sender, MouseEventArgs e)
    {
      //Default
    }

    /// <summary>
    /// Refitting starts again from the full stored title rather than the shortened label text, so
    /// widening the panel can restore characters cut earlier.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      m_headerLabel.Text = RefitHeaderText(m_title);
    }

    /// <summary>
    /// Suppose the width is 300, both tray paddings are 4 and the right tray items take 60: the
    /// title is fitted into 232. Before layout (width 0 or less), or when nothing is left over, the
    /// text is returned unchanged.
    /// </summary>
    protected string RefitHeaderText(string text)
    {
      if (Size.Width <= 0)
        return text;
      int w = Size.Width;
      w -= m_header.RightTraysPadding;
      w -= m_header.LeftTraysPadding;
      w -= m_header.RightTray.GetItemsWidth();
      if (w > 0)
        return m_header.LeftTray.FitTextToLabel(w, text, m_headerLabel);
      return text;
    }
  }
  #endregion

  #region --- Text ---
  public abstract class PaddedTextControl<TTextCtrl> : BaseDrawable
    where TTextCtrl : TextControl
  {
    protected readonly TTextCtrl m_textCtrl;
    protected bool m_borderThick;
    protected bool m_border;
    protected bool m_showDisabled;
    protected string m_text;
    protected string m_placeholder;
    protected Font m_font;
    
    public BindableBinding<PaddedTextControl<TTextCtrl>, string> TextBinding =>
      new BindableBinding<PaddedTextControl<TTextCtrl>, string>(this, Binding.Property<string>("Text"));

    /// <summary>
    /// Null is stored as empty, and a change goes through OnTextChanged so subclasses can hook into
    /// it before the notification.
    /// </summary>
    public string Text
    {
      get => m_text;
      set
      {
        value = value ?? string.Empty;
        if (m_text != value)
        {
          m_text = value;
          OnTextChanged();
        }
      }
    }

    public BindableBinding<PaddedTextControl<TTextCtrl>, string> PlaceholderTextBinding =>
      new BindableBinding<PaddedTextControl<TTextCtrl>, string>(this, Binding.Property<string>("PlaceholderText"));

    public string PlaceholderText
    {
      get => m_placeholder;
      set
      {
        value = value ?? string.Empty;
        if (m_placeholder != value)
        {
          m_placeholder = value;
          OnPropertyChanged("PlaceholderText");
        }
      }
    }

    public BindableBinding<PaddedTextControl<TTextCtrl>, Font> FontBinding =>
      new BindableBinding<PaddedTextControl<TTextCtrl>, Font>(this, Binding.Property<Font>("Font"));

    /// <summary>
    /// The font is only stored and announced here; PaddedTextBox passes it to its inner box through
    /// a binding.
    /// </summary>
    public Font Font
    {
      get => m_font;
      set
      {
        if (m_font == value)
          return;
        m_font = value;
        OnPropertyChanged("Font");
      }
    }

    public BindableBinding<PaddedTextControl<TTextCtrl>, bool> ShowDisabledBinding =>
      new BindableBinding<PaddedTextControl<TTextCtrl>, bool>(this, Binding.Property<bool>("ShowDisabled"));

    /// <summary>
    /// This and the two border flags change what OnPaint draws, so each change repaints the
    /// control.
    /// </summary>
    public bool ShowDisabled
    {
      get => m_showDisabled;
      set
      {
        if (m_showDisabled != value)
        {
          m_showDisabled = value;
          OnPropertyChanged("ShowDisabled");
          Invalidate();
        }
      }
    }

    public BindableBinding<PaddedTextControl<TTextCtrl>, bool> ShowBorderBinding =>
      new BindableBinding<PaddedTextControl<TTextCtrl>, bool>(this, Binding.Property<bool>("ShowBorder"));

    public bool ShowBorder
    {
      get => m_border;
      set
      {
        if (m_border != value)
        {
          m_border = value;
          OnPropertyChanged("ShowBorder");
          Invalidate();
        }
      }
    }

    public BindableBinding<PaddedTextControl<TTextCtrl>, bool> ThickBorderBinding =>
      new BindableBinding<PaddedTextControl<TTextCtrl>, bool>(this, Binding.Property<bool>("ThickBorder"));

    public bool ThickBorder
    {
      get => m_borderThick;
      set
      {
        if (m_borderThick != value)
        {
          m_borderThick = value;
          OnPropertyChanged("ThickBorder");
          Invalidate();
        }
      }
    }

    public PaddedTextControl(TTextCtrl control)
    {
      m_border = true;
      m_showDisabled = true;
      m_text = string.Empty;
      m_placeholder = string.Empty;
      m_textCtrl = control;
      // Starts from the inner control's own font, so Font is never null before a caller sets it.
      m_font = m_textCtrl.Font;
      Height = Ruler.BoxHeight;
      // Padding is 4 on the left and right and 2 at the bottom; the top is 7 on Mac and 5
      // elsewhere.
      Padding = new Padding(4, RhinoCode.TargetOS == TargetOS.Mac ? 7 : 5, 4, 2);
      Content = m_textCtrl;
    }

    /// <summary>
    /// Focus is passed on to the inner control so that keystrokes reach it.
    /// </summary>
    public override void Focus()
    {
      base.Focus();
      m_textCtrl.Focus();
    }

    protected virtual void OnTextChanged()
    {
      OnPropertyChanged("Text");
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      if (Theme is null)
        return;

      // With ShowDisabled on, an enabled control gets the active fill and a disabled one the plain
      // fill; with it off, the active fill is used either way.
      var c2 = m_showDisabled ? Enabled ? Theme.EntryFieldActiveColor : Theme.EntryFieldColor : Theme.EntryFieldActiveColor;
      e.Graphics.Clear(c2);

      if (m_border)
        DrawBorder(e, Theme.EntryFieldBorderColor);
    }

    protected void DrawBorder(PaintEventArgs e, Color color)
    {
      int thick = m_borderThick ? 2 : 1;
      // The border is 1 or 2 pixels thick and drawn inset within the clip rectangle, so it stays
      // inside the painted area.
      e.Graphics.DrawInsetRectangle(color, color, e.ClipRectangle, thick);
    }
  }

  public class PaddedTextBox : PaddedTextControl<PureTextBox>
  {
    protected bool m_hidePholderOnDisabled;

    public PureTextBox InnerTextBox => m_textCtrl;

    public bool HidePlaceholderWhenDisabled
    {
      get => m_hidePholderOnDisabled;
      set
      {
        if (m_hidePholderOnDisabled != value)
        {
          m_hidePholderOnDisabled = value;
          // Forces the placeholder binding to recompute now, so the new setting shows without
          // waiting for a change to Enabled or PlaceholderText.
          m_textCtrl.PlaceholderTextBinding.Update(BindingUpdateMode.Destination);
          OnPropertyChanged("HidePlaceholderWhenDisabled");
        }
      }
    }

    public PaddedTextBox()
      : base(new PureTextBox())
    {
      m_textCtrl.ShowBorder = false;
      m_textCtrl.AutoSelectMode = AutoSelectMode.Never;

      // The inner box shows Text, and what the user types is written back to it.
      m_textCtrl.TextBinding.Bind(this, p => p.Text, mode: DualBindingMode.TwoWay);
      // Both of these bindings ignore the value that comes in and call GetPlaceholder, so a change
      // to either PlaceholderText or Enabled recomputes the shown placeholder.
      m_textCtrl.PlaceholderTextBinding.Convert<string>(null, e => GetPlaceholder()).Bind(this, p => p.PlaceholderText);
      m_textCtrl.PlaceholderTextBinding.Convert<bool>(null, e => GetPlaceholder()).Bind(this, p => p.Enabled);
      m_textCtrl.FontBinding.Bind(this, p => p.Font);
      m_textCtrl.EnabledBinding.Bind(this, p => p.Enabled);
    }

    protected string GetPlaceholder()
    {
      // The placeholder is blanked only when hiding is requested and the box is disabled;
      // otherwise the stored text is shown.
      if (HidePlaceholderWhenDisabled && !Enabled)
        return string.Empty;
      return m_placeholder;
    }
  }
  #endregion
}
