/*
 * Lays out a panel with a one-row header board above a content container that takes the remaining
 * height. The header's left tray holds a title label whose text is trimmed to fit the width the
 * right tray leaves free. This is recomputed on every resize from the untrimmed title, which is
 * kept separately. Subclasses put content into m_container, may add items to the header's trays
 * and can react to header clicks.
 */
using Eto.Forms;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Themes;
using Theme = RhinoCodeEditor.Themes.Theme;
using System;

namespace RhinoCodeEditor.Controls
{
  internal abstract class HeaderedPanel : BasePanel
  {
    #region fields..

    protected readonly ControlBoard m_header;
    protected readonly ControlBoardLabel m_headerLabel;
    protected readonly Panel m_container;
    private string _headerText;

    #endregion fields..

    #region constructors..
    public HeaderedPanel() : base()
    {
      m_header = new ControlBoard
      {
        TopBorderThickness = 1,
        DisplayPointerCursor = false,
        LeftTraysSpacing = Theme.LayoutSpacing,
        LeftTraysPadding = Theme.LayoutPadding,
        RightTraysSpacing = Theme.LayoutSpacing,
        RightTraysPadding = Theme.LayoutPadding
      };

      m_headerLabel = new ControlBoardLabel
      {
        Text = string.Empty,
        TextAlignment = TextAlignment.Center,
        VerticalAlignment = VerticalAlignment.Top
      };

      m_container = new Panel();
      _headerText = string.Empty;

      m_header.LeftTray.AddToTray(m_headerLabel, fit: false);
      m_header.Clicked += OnHeaderClicked;

      Content = new TableLayout
      {
        Rows =
        {
          m_header,
          new()
          {
            Cells = { m_container },
            ScaleHeight = true
          }
        }
      };

      // Set through base so the panel itself stays transparent behind its header and content.
      base.BackgroundColor = Eto.Drawing.Colors.Transparent;
    }
    #endregion constructors..

    #region methods..
    public override void UpdateTheme()
    {
      m_header.UpdateTheme();

      var theme = ThemeRegistry.ActiveTheme;
      m_headerLabel.TextColor = theme.TrayTextColor;
    }

    protected virtual void OnHeaderClicked(object? sender, MouseEventArgs e)
    {
    }

    #endregion methods..

    #region event handlers..

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      // Refits from the stored full title, so text trimmed at a narrow width can grow back.
      m_headerLabel.Text = RefitHeaderText(_headerText);
    }

    /// <summary>
    /// Before layout the width is 0 or less, and the full text is returned. For example, a width of
    /// 300 with tray paddings of 4 and 4 and right tray items of 60 leaves 232 pixels for the
    /// label. If no space is left, the text is returned untrimmed.
    /// </summary>
    private string RefitHeaderText(string text)
    {
      var size = Size.Width;
      if (size <= 0) return text;

      // Total horizontal available space.
      int hSpace = size;

      // inner-tray paddings
      hSpace -= m_header.RightTraysPadding;
      hSpace -= m_header.LeftTraysPadding;

      // visible items
      hSpace -= m_header.RightTray.GetItemsWidth();

      return (hSpace > 0) ? m_header.LeftTray.FitTextToLabel(hSpace, text, m_headerLabel) : text;
    }

    #endregion event handlers..

    #region properties..

    public string Title
    {
      get => _headerText;
      set
      {
        _headerText = value ?? string.Empty;
        m_headerLabel.Text = RefitHeaderText(_headerText);
      }
    }

    #endregion properties..
  }
}
