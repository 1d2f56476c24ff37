/*
 * The base canvas for the control board. Fit records the board size. Draw fills the whole bounds
 * with the bar color and then draws the four borders, using the border padding values as pen
 * widths. The board's mouse calls arrive through explicit ICanvas methods. Each one forwards to a
 * protected virtual no-op, so a subclass overrides only the events it needs.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
  internal abstract class ControlBoardProgress : ControlBoard.ICanvas
  {
    protected Color m_progressBarColor = Colors.Transparent;
    protected Color m_borderColor = Colors.Transparent;
    protected Size m_size = Size.Empty;

    /// <summary>
    /// This is a getter-only auto-property, so it stays false unless a subclass overrides it.
    /// </summary>
    public virtual bool HasFrames { get; }

    public virtual ControlBoardProgressTrayStyle GetTrayStyle(ControlBoardTraySide side)
    {
      return ControlBoardProgressTrayStyle.Default;
    }

    public virtual void Fit(Size size)
    {
      m_size = size;
    }

    public virtual void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
    {
      graphics.FillRectangle(m_progressBarColor, bounds);

      DrawBorders(graphics, bounds, border);
    }

    /// <summary>
    /// Refreshes only the border color. The bar color keeps the value given by the subclass.
    /// </summary>
    public virtual void UpdateTheme()
    {
      var theme = ThemeRegistry.ActiveTheme;
      m_borderColor = theme.BorderColor;
    }

    /// <summary>
    /// The padding argument here holds the border thicknesses that Draw passes in, not content
    /// padding.
    /// </summary>
    protected virtual void DrawBorders(Graphics graphics, RectangleF bounds, Padding padding)
    {
      using var top = new Pen(m_borderColor, padding.Top);
      using var bottom = new Pen(m_borderColor, padding.Bottom);
      using var left = new Pen(m_borderColor, padding.Left);
      using var right = new Pen(m_borderColor, padding.Right);

      graphics.DrawLine(top, new(0, 0), new(bounds.Width, 0)); // top

      // The bottom line is pulled up by its own thickness: a height of 30 with bottom 2 draws at y
      // = 28.
      graphics.DrawLine(
        bottom,
        new(0, bounds.Height - padding.Bottom),
        new(bounds.Width, bounds.Height - padding.Bottom)
        ); // bottom

      graphics.DrawLine(
        left,
        new(0, 0),
        new(0, bounds.Height - padding.Bottom)
        ); // left

      // The left and right lines stop at the same raised bottom edge, and the right line is moved
      // in from the right edge by its own width.
      graphics.DrawLine(
        right,
        new(bounds.Width - padding.Right, 0),
        new(bounds.Width - padding.Right, bounds.Height - padding.Bottom)
        ); // right
    }

    #region ICanvas methods
    protected virtual void OnMouseEnter(MouseEventArgs e)
    {
      _ = e;
    }

    protected virtual void OnMouseMove(MouseEventArgs e)
    {
      _ = e;
    }

    protected virtual void OnMouseLeave(MouseEventArgs e)
    {
      _ = e;
    }

    protected virtual void OnMouseDown(MouseEventArgs e)
    {
      _ = e;
    }

    protected virtual void OnMouseUp(MouseEventArgs e)
    {
      _ = e;
    }

    /// <summary>
    /// Explicit interface members keep these handlers off the public surface and route them to the
    /// overridable On* methods.
    /// </summary>
    void ControlBoard.ICanvas.HandleMouseEnter(MouseEventArgs e)
    {
      OnMouseEnter(e);
    }

    void ControlBoard.ICanvas.HandleMouseMove(MouseEventArgs e)
    {
      OnMouseMove(e);
    }

    void ControlBoard.ICanvas.HandleMouseLeave(MouseEventArgs e)
    {
      OnMouseLeave(e);
    }

    void ControlBoard.ICanvas.HandleMouseDown(MouseEventArgs e)
    {
      OnMouseDown(e);
    }

    void ControlBoard.ICanvas.HandleMouseUp(MouseEventArgs e)
    {
      OnMouseUp(e);
    }
    #endregion
  }
}
