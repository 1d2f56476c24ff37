using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Themes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodeEditor.Controls
{
  /// <summary>
  /// Represents a bottom control panel with pluggable progress indicators, side trays
  /// for content, and message support for editor status updates.
  /// </summary>
  internal class ControlBoard : BaseDrawable, IPicture
  {
    /// <summary>
    /// Defines a pluggable progress indicator (e.g., animated indicator, text-only, no indicator).
    /// </summary>
    public interface ICanvas : IThemeable
    {
      /// <summary>
      /// Determines if an indicator has a frame animation operation.
      /// </summary>
      bool HasFrames { get; }

      /// <summary>
      /// Fits the specified size. It's time to (re)align controls size, positioning, etc.
      /// </summary>
      /// <param name="size">The specified size.</param>
      void Fit(Size size);

      /// <summary>
      /// Gets the tray widget style of current progress indicator for specified side.
      /// </summary>
      /// <param name="side">The specified side.</param>
      ControlBoardProgressTrayStyle GetTrayStyle(ControlBoardTraySide side);

      /// <summary>
      /// Draws graphics, based on specified frame settings.
      /// </summary>
      /// <param name="graphics">The control's graphics context.</param>
      /// <param name="bounds">The control's size.</param>
      /// <param name="padding">The content's padding setting (for indicator).</param>
      /// <param name="border">The border settings.</param>
      void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border);

      void HandleMouseEnter(MouseEventArgs e);

      void HandleMouseMove(MouseEventArgs e);

      void HandleMouseLeave(MouseEventArgs e);

      void HandleMouseDown(MouseEventArgs e);

      void HandleMouseUp(MouseEventArgs e);
    }

    /// <summary>
    /// Plain canvas used by Clear: fills with the given background and draws borders, with no
    /// frames and default tray styles.
    /// </summary>
    private sealed class BG : ControlBoardProgress
    {
      public BG(Color backgroundColor, Color borderColor)
      {
        m_progressBarColor = backgroundColor;
        m_borderColor = borderColor;
      }
    }


    /// <summary>
    /// Occurs when the control has been clicked.
    /// </summary>
    public event EventHandler<MouseEventArgs> Clicked;

    /// <summary>
    /// The center cell scales by default, so both trays size to their content until a tray-fit flag
    /// is set.
    /// </summary>
    private readonly TableCell _cellCenter = new()
    {
      ScaleWidth = true
    };
    private readonly TableCell _cellLeft;
    private readonly TableCell _cellRight;

    protected Color m_border = Colors.Black;
    protected ICanvas m_canvas = null;
    protected readonly Panel m_containerL = new();
    protected readonly List<ControlBoardTray> m_traysL = new();
    protected readonly Panel m_containerR = new();
    protected readonly List<ControlBoardTray> m_traysR = new();

    public bool DisplayPointerCursor
    { get; set; } = true;

    /// <summary>
    /// Whether the current canvas has frame animation or not.
    /// </summary>
    public virtual bool HasFrames
    {
      get
      {
        return m_canvas?.HasFrames ?? false;
      }
    }

    /// <summary>
    /// Invoke it when there's a new frame to be drawn.
    /// </summary>
    public virtual void NextFrame()
    {
      Invalidate();
    }

    /// <summary>
    /// Gets the progress bar location.
    /// </summary>
    public ControlBoardProgressLocation ProgressBarLocation
    { get; set; } = ControlBoardProgressLocation.Bottom;

    /// <summary>
    /// Gets the height of the progress bar.
    /// </summary>
    public int ProgressBarHeight
    { get; set; } = 2;

    /// <summary>
    /// Gets the index of the left tray.
    /// </summary>
    public int LeftTrayIndex
    { get; private set; }

    /// <summary>
    /// Gets the index of the right tray.
    /// </summary>
    public int RightTrayIndex
    { get; private set; }

    /// <summary>
    /// Gets the left tray.
    /// </summary>
    public ControlBoardTray LeftTray
    { get; }

    /// <summary>
    /// Gets the right tray.
    /// </summary>
    public ControlBoardTray RightTray
    { get; }

    /// <summary>
    /// Gets or sets the left trays item spacing.
    /// </summary>
    public int LeftTraysSpacing
    {
      get
      {
        // Reads only the first tray's spacing; the setter writes every left tray, so both agree
        // unless a tray's spacing is changed directly.
        return LeftTray?.Spacing ?? 0;
      }
      set
      {
        m_traysL.ForEach(t => t.Spacing = value);
      }
    }

    /// <summary>
    /// Gets or sets the left trays padding size.
    /// </summary>
    public int LeftTraysPadding
    {
      get
      {
        return m_containerL.Padding.Left;
      }
      set
      {
        // Only the left edge is padded, and OnPaint passes this value on to the canvas as content
        // padding.
        m_containerL.Padding = new(value, 0, 0, 0);
      }
    }

    /// <summary>
    /// Gets or sets the right trays item spacing.
    /// </summary>
    public int RightTraysSpacing
    {
      get
      {
        return RightTray?.Spacing ?? 0;
      }
      set
      {
        m_traysR.ForEach(t => t.Spacing = value);
      }
    }

    /// <summary>
    /// Gets or sets the right trays padding size.
    /// </summary>
    public int RightTraysPadding
    {
      get
      {
        return m_containerR.Padding.Right;
      }
      set
      {
        // Only the right edge is padded, mirroring LeftTraysPadding.
        m_containerR.Padding = new(0, 0, value, 0);
      }
    }

    /// <summary>
    /// Gets or sets the progress bar background color.
    /// </summary>
    public new Color BackgroundColor
    {
      get
      {
        return base.BackgroundColor;
      }
      set
      {
        base.BackgroundColor = value;
        // Clear rebuilds the background canvas, because BG copies the colour when it is built and
        // would otherwise keep painting the old one.
        Clear();
      }
    }

    /// <summary>
    /// Gets or sets the border color.
    /// </summary>
    public Color BorderColor
    {
      get
      {
        return m_border;
      }
      set
      {
        m_border = value;
        // Rebuilds the canvas for the same reason as BackgroundColor: BG holds a copy of the
        // border colour.
        Clear();
      }
    }

    /// <summary>
    /// Gets or sets the thickness of the top border.
    /// </summary>
    public int TopBorderThickness
    {
      get
      {
        // Border thickness is stored as the layout's padding, so the trays sit inside the border
        // that the canvas paints; the cast needs Content to stay a TableLayout.
        return ((TableLayout)Content).Padding.Top;
      }
      set
      {
        var p = ((TableLayout)Content).Padding;
        ((TableLayout)Content).Padding = new(p.Left, value, p.Right, p.Bottom);
      }
    }

    /// <summary>
    /// Gets or sets the thickness of the bottom border.
    /// </summary>
    public int BottomBorderThickness
    {
      get
      {
        return ((TableLayout)Content).Padding.Bottom;
      }
      set
      {
        var p = ((TableLayout)Content).Padding;
        ((TableLayout)Content).Padding = new(p.Left, p.Top, p.Right, value);
      }
    }

    /// <summary>
    /// Gets or sets the tickness of the left border.
    /// </summary>
    public int LeftBorderThickness
    {
      get
      {
        return ((TableLayout)Content).Padding.Left;
      }
      set
      {
        var p = ((TableLayout)Content).Padding;
        ((TableLayout)Content).Padding = new(value, p.Top, p.Right, p.Bottom);
      }
    }

    /// <summary>
    /// Gets or sets the thickness of the right border.
    /// </summary>
    public int RightBorderThickness
    {
      get
      {
        return ((TableLayout)Content).Padding.Right;
      }
      set
      {
        var p = ((TableLayout)Content).Padding;
        ((TableLayout)Content).Padding = new(p.Left, p.Top, value, p.Bottom);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating a preference to resize the left tray to fit its content,
    /// allowing the center area to fill remaining space.
    /// </summary>
    public bool LeftTrayFit
    {
      get
      {
        return _cellLeft.ScaleWidth;
      }
      set
      {
        // Exactly one cell scales at a time; enabling one tray's fit takes scaling away from the
        // center and the other tray.
        if (value)
        {
          _cellLeft.ScaleWidth = true;
          _cellCenter.ScaleWidth = false;
          _cellRight.ScaleWidth = false;
        }
        else if (!RightTrayFit)
        {
          _cellLeft.ScaleWidth = false;
          _cellCenter.ScaleWidth = true;
          _cellRight.ScaleWidth = false;
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating a preference to resize the right tray to fit its content,
    /// allowing the center area to fill remaining space.
    /// </summary>
    public bool RightTrayFit
    {
      get
      {
        return _cellRight.ScaleWidth;
      }
      set
      {
        // Mirror of LeftTrayFit: setting this after LeftTrayFit = true overrides it, so the last
        // true wins.
        if (value)
        {
          _cellLeft.ScaleWidth = false;
          _cellCenter.ScaleWidth = false;
          _cellRight.ScaleWidth = true;
        }
        else if (!LeftTrayFit)
        {
          _cellLeft.ScaleWidth = false;
          _cellCenter.ScaleWidth = true;
          _cellRight.ScaleWidth = false;
        }
      }
    }

    /// <summary>
    /// Gets whether the board has an instance, which is also an instance of <see cref="ControlBoardProgress"/> type.
    /// </summary>
    public bool HasProgress
    {
      get
      {
        // False for the background canvas set by Clear, for any ICanvas that does not derive from
        // ControlBoardProgress, and also after SetCanvas(null).
        return m_canvas is ControlBoardProgress and not BG;
      }
    }

    /// <summary>
    /// Creates an instance of this type.
    /// </summary>
    public ControlBoard()
    {
      _cellLeft = new()
      {
        ScaleWidth = false,
        Control = m_containerL
      };
      _cellRight = new()
      {
        ScaleWidth = false,
        Control = m_containerR
      };

      var layout = new TableLayout
      {
        Rows =
        {
          new TableRow
          {
            Cells = { _cellLeft, _cellCenter, _cellRight }
          }
        }
      };

      // Tray index 0 is the default tray on each side; RemoveLeftTray and RemoveRightTray refuse
      // to remove it, so LeftTray and RightTray stay in the lists.
      LeftTray = CreateLeftTray();
      SetLeftTray(LeftTrayIndex);

      RightTray = CreateRightTray();
      SetRightTray(RightTrayIndex);

      // Content must be the TableLayout before any border-thickness property is used, because
      // those properties cast it.
      Content = layout;

      // Starts with a background canvas so painting and mouse handling have a canvas from the
      // first frame.
      Clear();
    }

    #region Progress
    /// <summary>
    /// Shows specified progress style, based in message kind.
    /// </summary>
    /// <param name="kind">The message kind.</param>
    public virtual void ShowMessage(ControlBoardMessageKind kind)
    {
      ShowMessage(kind, string.Empty);
    }

    /// <summary>
    /// Shows specified progress style, based in message kind.
    /// </summary>
    /// <param name="kind">The message kind.</param>
    /// <param name="message">Message text.</param>
    public virtual void ShowMessage(ControlBoardMessageKind kind, string message)
    {
      ShowProgress(new ControlBoardMessageByKind(kind, message));
    }

    /// <summary>
    /// Shows specified progress style, based in message kind.
    /// </summary>
    /// <param name="kind">The message kind.</param>
    /// <param name="position">A value between 0 and 1 indicating where to draw the progress line.</param>
    public virtual void ShowProgress(ControlBoardMessageKind kind, float position)
    {
      ShowProgress(kind, position, string.Empty);
    }

    /// <summary>
    /// Shows specified progress style, based in message kind.
    /// </summary>
    /// <param name="kind">The message kind.</param>
    /// <param name="position">A value between 0 and 1 indicating where to draw the progress line.</param>
    /// <param name="message">Message text.</param>
    public virtual void ShowProgress(ControlBoardMessageKind kind, float position, string message)
    {
      ShowProgress(new ControlBoardRangeProgressByKind(kind, position, message));
    }

    /// <summary>
    /// Shows specified progress style, based in message kind.
    /// </summary>
    /// <param name="kind">The message kind.</param>
    public virtual void ShowProgress(ControlBoardMessageKind kind)
    {
      ShowProgress(kind, string.Empty);
    }

    /// <summary>
    /// Shows specified progress style, based in message kind.
    /// </summary>
    /// <param name="kind">The message kind.</param>
    /// <param name="message">Message text.</param>
    public virtual void ShowProgress(ControlBoardMessageKind kind, string message)
    {
      // Each call builds a new busy indicator from the current bar location and height; changing
      // those later does not affect one already shown.
      ShowProgress(new ControlBoardBusyProgressByKind(kind, message, ProgressBarLocation, ProgressBarHeight, 128, 6, 4));
    }

    /// <summary>
    /// Shows specified progress style, based in a stock color.
    /// </summary>
    /// <param name="color">Color.</param>
    public virtual void ShowProgress(Color color)
    {
      ShowProgress(color, string.Empty);
    }

    /// <summary>
    /// Shows specified progress style, based in a stock color.
    /// </summary>
    /// <param name="color">Color.</param>
    /// <param name="message">Message text.</param>
    public virtual void ShowProgress(Color color, string message)
    {
      ShowProgress(new ControlBoardBusyProgressByColor(color, message, ProgressBarLocation, ProgressBarHeight, 128, 6, 4));
    }

    /// <summary>
    /// Shows specified progress style.
    /// </summary>
    /// <param name="progress">Progress!</param>
    public virtual void ShowProgress(ControlBoardProgress progress)
    {
      if (progress == null)
      {
        throw new ArgumentNullException(nameof(progress));
      }
      SetCanvas(progress);
    }

    /// <summary>
    /// Clear progress bars and remove messages.
    /// </summary>
    public virtual void Clear()
    {
      // Captures the current colours; after a colour change, Clear has to run again to apply them.
      SetCanvas(new BG(BackgroundColor, BorderColor));
    }
    #endregion

    public ControlBoardTray CreateLeftTray()
    {
      // Takes the current spacing, read from the first tray, so new trays match the existing ones.
      var tray = new ControlBoardTray
      {
        Spacing = LeftTraysSpacing
      };

      m_traysL.Add(tray);

      return tray;
    }

    public ControlBoardTray CreateRightTray()
    {
      var tray = new ControlBoardTray
      {
        Spacing = RightTraysSpacing
      };

      m_traysR.Add(tray);

      return tray;
    }

    public void SetLeftTray(int index)
    {
      // An index out of range, including a negative one, is ignored and leaves the current tray
      // and index unchanged.
      var tray = m_traysL.ElementAtOrDefault(index);
      if (tray is not null)
      {
        m_containerL.Content = tray;
        LeftTrayIndex = index;
      }
    }

    public void SetRightTray(int index)
    {
      var tray = m_traysR.ElementAtOrDefault(index);
      if (tray is not null)
      {
        m_containerR.Content = tray;
        RightTrayIndex = index;
      }
    }

    public void RemoveLeftTray(int index)
    {
      // Index 0 is never removed. Removing the displayed tray does not clear the container, and
      // LeftTrayIndex is not adjusted.
      if (index == 0 || index >= m_traysL.Count)
      {
        return;
      }
      m_traysL.RemoveAt(index);
    }

    public void RemoveRightTray(int index)
    {
      // Same rules as RemoveLeftTray, for the right side.
      if (index == 0 || index >= m_traysR.Count)
      {
        return;
      }
      m_traysR.RemoveAt(index);
    }

    public override void UpdateTheme()
    {
      var theme = ThemeRegistry.ActiveTheme;
      // These setters each call Clear, then the final Clear replaces any progress canvas, so a
      // theme change drops an active message.
      BackgroundColor = theme.TrayColor;
      BorderColor = theme.BorderColor;
      m_canvas?.UpdateTheme();
      m_traysL.ForEach(t => t.UpdateTheme());
      m_traysR.ForEach(t => t.UpdateTheme());
      Clear();
    }

    protected void SetCanvas(ICanvas canvas)
    {
      m_canvas = canvas;

      if (m_canvas is not null)
      {
        // Fit runs before the first draw, so the canvas knows the board size when it paints.
        m_canvas.Fit(Size);
        ToggleContainers();
      }
      else
      {
        // With no canvas, trays return to the default style and both containers show.
        ToggleContainersDefault();
      }

      PictureProcessor.Instance.Draw(this);
    }

    protected void ToggleContainers()
    {
      var style = m_canvas.GetTrayStyle(ControlBoardTraySide.Left);
      m_traysL.ForEach(t => t.SetStyle(style));
      // A Hidden style hides the whole side container, not only the tray's contents.
      m_containerL.Visible = ControlBoardProgressTrayStyle.Hidden != style;

      style = m_canvas.GetTrayStyle(ControlBoardTraySide.Right);
      m_traysR.ForEach(t => t.SetStyle(style));
      m_containerR.Visible = ControlBoardProgressTrayStyle.Hidden != style;
    }

    protected void ToggleContainersDefault()
    {
      m_traysL.ForEach(t => t.SetStyle(ControlBoardProgressTrayStyle.Default));
      m_containerL.Visible = true;

      m_traysR.ForEach(t => t.SetStyle(ControlBoardProgressTrayStyle.Default));
      m_containerR.Visible = true;
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      // The pointer cursor shows only while enabled; OnMouseLeave always restores the arrow
      // cursor.
      if (Enabled && DisplayPointerCursor)
      {
        Cursor = Cursors.Pointer;
      }
      base.OnMouseEnter(e);
      m_canvas?.HandleMouseEnter(e);
      PictureProcessor.Instance.Draw(this);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      m_canvas?.HandleMouseMove(e);
      PictureProcessor.Instance.Draw(this);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      Cursor = Cursors.Arrow;
      base.OnMouseLeave(e);
      m_canvas?.HandleMouseLeave(e);
      PictureProcessor.Instance.Draw(this);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      // Clicked fires on mouse down, not mouse up, and only while the board is enabled.
      if (Enabled)
      {
        OnClicked(e);
      }
      base.OnMouseDown(e);
      m_canvas?.HandleMouseDown(e);
      PictureProcessor.Instance.Draw(this);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      m_canvas?.HandleMouseUp(e);
      PictureProcessor.Instance.Draw(this);
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      // Refits the canvas on every resize so its layout follows the board size.
      m_canvas?.Fit(Size);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      var g = e.Graphics;
      // The full control area is passed as the bounds, so canvases size what they draw from the
      // whole board.
      var b = new RectangleF(0, 0, Width, Height);
      var p = new Padding(LeftTraysPadding, 0, RightTraysPadding, 0);
      var r = new Padding(LeftBorderThickness, TopBorderThickness, RightBorderThickness, BottomBorderThickness);
      OnPaint(g, b, p, r);
    }

    protected virtual void OnPaint(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
    {
      m_canvas?.Draw(graphics, bounds, padding, border);
    }

    protected virtual void OnClicked(MouseEventArgs e)
    {
      Clicked?.Invoke(this, e);
    }
  }
}
