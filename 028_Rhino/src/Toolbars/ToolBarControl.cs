using System;
using System.Drawing;
using System.Windows.Forms;
using Rhino.UI.Controls;
using Rhino.UI.Controls.Internal;

namespace Toolbars
{
  /// <summary>
  /// A toolbar's buttons in a row: each shows its left macro's picture (or text), a left click runs the
  /// left macro, a right click the right macro, and a button linked to another toolbar pops it up.
  /// </summary>
  class ToolBarControl : Control
  {
    const int Padding = 3;
    ToolBar m_tool_bar;

    public ToolBarControl()
    {
      SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }

    /// <summary>The toolbar shown; the control takes the size of its buttons.</summary>
    public ToolBar EmbeddedToolBar
    {
      get => m_tool_bar;
      set
      {
        m_tool_bar = value;
        var button = ButtonSize;
        Size = new Size(Math.Max(1, (m_tool_bar?.Count ?? 0) * button.Width), button.Height);
        Invalidate();
      }
    }

    static Size ButtonSize
    {
      get
      {
        var picture = RuiSettings.ToolBarBitmapSize(true);
        return new Size(picture.Width + 2 * Padding, picture.Height + 2 * Padding);
      }
    }

    /// <summary>The index of the button at the point of the control; -1 when there is none.</summary>
    public int ItemIndexFromPoint(Point point)
    {
      if (m_tool_bar == null || point.X < 0 || point.Y < 0 || point.Y >= ButtonSize.Height)
        return -1;
      int index = point.X / ButtonSize.Width;
      return index < m_tool_bar.Count ? index : -1;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      if (m_tool_bar == null)
        return;
      var size = ButtonSize;
      for (int i = 0; i < m_tool_bar.Count; i++)
      {
        var item = m_tool_bar[i];
        var macro = item.LeftMacro ?? item.RightMacro;
        var bounds = new Rectangle(i * size.Width, 0, size.Width, size.Height);
        bool drawn = item.DisplayStyle != RuiSettings.ItemDisplayStyle.Text && macro != null
          && m_tool_bar.File.DrawBitmap(macro.BitmapId, e.Graphics, RuiSettings.ToolBar, new Point(bounds.X + Padding, bounds.Y + Padding));
        if (!drawn && macro != null)
          TextRenderer.DrawText(e.Graphics, macro.ButtonTextString, Font, bounds, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      var item = m_tool_bar?.ItemFrom(ItemIndexFromPoint(e.Location));
      if (item == null)
        return;
      if (e.Button == MouseButtons.Left && item.LinkedToolBar != null && item.LinkStyle != ToolbarItemLinkStyle.Unlinked)
      {
        RhinoXmlUiRuiManager.PopUpToolBar(PointToScreen(new Point(e.X, Height)), item.LinkedToolBar);
        return;
      }
      var macro = e.Button == MouseButtons.Right ? item.RightMacro : item.LeftMacro;
      if (macro == null)
        return;
      Utilities.RunScript(this, macro, true);
    }
  }
}
