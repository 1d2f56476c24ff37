/*
 * Models one row of a documentation table of contents as a tree node that lays itself out,
 * hit-tests and paints itself with Eto drawing. The sign of the depth decides the row kind:
 * non-negative rows can expand, and negative rows are selectable leaves. Subclasses supply
 * children through ChildItems and grow or shrink the tree through Add and Remove. Layout must run
 * before ItemAt or Draw, because it assigns Bounds by stacking each visible row downward through
 * the shared y0 reference and skipping collapsed subtrees. Draw walks rows in the same order and
 * passes incomingEdge from row to row, so each expand column joins the one drawn before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentationPlatform;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;

namespace Grasshopper.Documentation
{
  abstract class TocItem
  {
    /// <summary>
    /// Row heights in pixels. ThinItem also sets the size of the state icon.
    /// </summary>
    protected const int ThinItem = 20;
    protected const int TallItem = 28;

    public Guid Id { get; } = Guid.NewGuid();

    /// <summary>
    /// Negative depth marks a selectable leaf. For example, -2 gives Depth 2, Expandable false and
    /// Selectable true. Null text becomes empty so sorting and drawing have a string to work with.
    /// </summary>
    protected TocItem(int depth, int height, string text, Color colour, IIcon icon)
    {
      Depth = Math.Abs(depth);
      Expandable = depth >= 0;
      Icon = icon;
      Text = text ?? string.Empty;
      Height = height;
      Colour = colour;
    }

    /// <summary>
    /// Orders rows case-insensitively by Text with invariant culture. Subclasses use it to keep
    /// their children alphabetical.
    /// </summary>
    protected static int Sort(TocItem a, TocItem b)
    {
      return string.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase);
    }

    public int Depth { get; }
    public int Height { get; }
    public bool Expandable { get; }
    public bool Selectable => !Expandable;
    public string Text { get; }
    public IIcon Icon { get; }
    public Color Colour { get; }

    /// <summary>
    /// Indents by 6 pixels per level, so depth 0 is 12 wide and depth 2 is 24 wide, which gives the
    /// nested columns their staircase.
    /// </summary>
    private int ExpandWidth => 12 + Depth * 6;

    public Rectangle Bounds { get; private set; }
    public Rectangle ExpandBox
    {
      get
      {
        var box = Bounds;
        box.Width = ExpandWidth;
        return box;
      }
    }

    /// <summary>
    /// The content area is what is left after removing the expand column on the left and the select
    /// column on the right.
    /// </summary>
    public Rectangle ContentBox => Bounds.AdjustSides(-ExpandWidth, 0, -SelectColumn, 0);

    public Rectangle SelectBox
    {
      get
      {
        var box = Bounds;
        box.X = box.Right - SelectColumn;
        box.Width = SelectColumn;
        return box;
      }
    }

    private bool _selected;
    /// <summary>
    /// The flag reports true only when the row kind allows it, so setting Selected on an expandable
    /// row has no visible effect.
    /// </summary>
    public bool Selected { get => _selected && Selectable; set => _selected = value; }

    private bool _expanded;
    public bool Expanded { get => _expanded && Expandable; set => _expanded = value; }

    public const int ExpandColumn = 6;
    public const int SelectColumn = 16;

    public Content Content { get; protected set; }
    /// <summary>
    /// Reports None when no content is attached.
    /// </summary>
    public ProcessState State => Content?.State ?? ProcessState.None;

    /// <summary>
    /// Yields in depth-first preorder and includes children of collapsed rows.
    /// </summary>
    public IEnumerable<TocItem> AllSelected
    {
      get
      {
        if (Selectable && Selected)
          yield return this;

        foreach (var child in ChildItems)
        foreach (var selected in child.AllSelected)
          yield return selected;
      }
    }

    /// <summary>
    /// Yields this row and then all descendants, ignoring Expanded. TopicTopItem counts these to
    /// detect an empty group.
    /// </summary>
    public IEnumerable<TocItem> AllItems
    {
      get
      {
        yield return this;

        foreach (var child in ChildItems)
        foreach (var node in child.AllItems)
          yield return node;
      }
    }

    /// <summary>
    /// Searches depth-first and stops at the first match. The match is marked selected and each
    /// ancestor on the path is expanded, so the row becomes visible after the next Layout. Returns
    /// null when nothing matches.
    /// </summary>
    public TocItem SelectItem(ContentIdentifier id)
    {
      if (id.Matches(Content))
      {
        Selected = true;
        return this;
      }

      foreach (var node in ChildItems)
      {
        var item = node.SelectItem(id);
        if (item != null)
        {
          Expanded = true;
          return item;
        }
      }

      return null;
    }

    protected virtual IEnumerable<TocItem> ChildItems
    {
      get { yield break; }
    }

    /// <summary>
    /// Relies on Bounds from the last Layout. Collapsed children are skipped because their Bounds
    /// were not refreshed.
    /// </summary>
    public virtual TocItem ItemAt(PointF point)
    {
      if (Bounds.Contains(point))
        return this;

      if (Expanded)
      {
        foreach (var item in ChildItems)
        {
          var subItem = item.ItemAt(point);
          if (subItem != null)
            return subItem;
        }
      }

      return null;
    }

    /// <summary>
    /// Example: rows of height 28, 20 and 20 laid out from y0 = 0 get tops 0, 28 and 48, and y0
    /// ends at 68.
    /// </summary>
    public virtual void Layout(int x0, int x1, ref int y0)
    {
      Bounds = Rectangle.FromSides(x0, y0, x1, y0 + Height);
      y0 += Height;

      if (!Expanded)
        return;

      foreach (var item in ChildItems)
        item.Layout(x0, x1, ref y0);
    }

    public virtual void Draw(Context context, RectangleF limits, ref int incomingEdge)
    {
      // A row starting below the visible area is skipped with its whole subtree. A row above the
      // top is not painted, but its children are still visited.
      if (Bounds.Top > limits.Bottom)
        return;

      if (Bounds.Bottom > limits.Top)
      {
        DrawExpandColumn(context, ref incomingEdge);
        DrawSelectColumn(context);
        DrawContentColumn(context);
      }

      if (!Expanded)
        return;

      // Recurse through child items until they fall below the visible limits
      foreach (var item in ChildItems)
      {
        // Children sit in layout order, so once one starts below the limits, every later one does
        // too.
        if (item.Bounds.Top > limits.Bottom)
          break;

        item.Draw(context, limits, ref incomingEdge);
      }
    }

    private void DrawExpandColumn(Context context, ref int incomingEdge)
    {
      var expandBox = ExpandBox;

      var bg0 = Colour;
      var bg1 = bg0.Darken(0.2f);

      var fg = bg0.Darken(0.5f);

      using (var brush = new LinearGradientBrush(bg0, bg1, expandBox.TopLeft, expandBox.TopRight))
        context.Graphics.FillRectangle(brush, expandBox);

      using (var pen = new Pen(fg))
      {
        pen.LineCap = PenLineCap.Round;

        // If the previous row's expand column ends at the same x, only a vertical edge is drawn.
        // Otherwise a step runs along the top from the previous edge, joining rows of different
        // depth. This row's right edge is then stored for the next row.
        if (incomingEdge == expandBox.Right)
          context.Graphics.DrawLine(pen, expandBox.TopRight, expandBox.BottomRight);
        else
          context.Graphics.DrawLines(pen, new PointF[] { new PointF(incomingEdge, expandBox.Top), expandBox.TopRight, expandBox.BottomRight });

        incomingEdge = expandBox.Right;
      }

      if (Expandable)
      {
        using (var pen = new Pen(Colour.MoveTo(Colors.White, 0.7f, true), 2))
        {
          pen.LineCap = PenLineCap.Round;

          // Draws a minus sign, and adds the vertical stroke to make a plus while the row is
          // collapsed.
          PointF center = expandBox.Center;
          center = center.Move(-0.5f, -0.5f);
          context.Graphics.DrawLine(pen, center.Move(-3f, 0f), center.Move(3f, 0f));

          if (!Expanded)
            context.Graphics.DrawLine(pen, center.Move(0f, -3f), center.Move(0f, 3f));
        }
      }
    }

    private void DrawSelectColumn(Context context)
    {
      var selectBox = SelectBox;

      var bg0 = Colour;
      var bg1 = bg0.Darken(0.2f);

      var fg = bg0.Darken(0.5f);

      var bg2 = bg1.WithA(0.25f);
      var bg3 = bg1.WithA(0f);

      // Paints a faint fade 120 pixels wide that ends at the select column's right edge and
      // reaches back over the content area.
      var fadeRect = Rectangle.FromSides(selectBox.Right - 120, selectBox.Top, selectBox.Right, selectBox.Bottom);
      using (var fadeBrush = new LinearGradientBrush(bg3, bg2, fadeRect.TopLeft, fadeRect.TopRight))
        context.Graphics.FillRectangle(fadeBrush, fadeRect);

      using (var brush = new LinearGradientBrush(bg1, bg0, selectBox.TopLeft, selectBox.TopRight))
      {
        // Selected rows get a chevron notch cut 8 pixels into the left side of the select box.
        if (Selectable && Selected)
        {
          var diag = selectBox.MiddleLeft.Move(8, 0);

          using (var pen = new Pen(fg, 1.5f))
          {
            pen.LineCap = PenLineCap.Round;
            context.Graphics.DrawLines(pen, new PointF[] { selectBox.TopLeft, diag, selectBox.BottomLeft });
          }

          context.Graphics.FillPolygon(brush, new PointF[] { selectBox.TopLeft, diag, selectBox.BottomLeft, selectBox.BottomRight, selectBox.TopRight });
        }
        else
        {
          context.Graphics.FillRectangle(brush, selectBox);

          using (var pen = new Pen(fg))
          {
            pen.LineCap = PenLineCap.Round;
            context.Graphics.DrawLine(pen, selectBox.TopLeft, selectBox.BottomLeft);
          }
        }
      }
    }

    private void DrawContentColumn(Context context)
    {
      var box = ContentBox;

      // A state icon takes 24 pixels on the right. An icon takes a square as wide as the row is
      // tall on the left. The text gets what remains.
      if (State != ProcessState.None)
      {
        box.SplitHorizontal(box.Right - 24, out box, out var stateBox);
        stateBox = Rectangle.FromCenter(stateBox.Center, new Size(ThinItem, ThinItem));

        var stateArgs = new IconContext(context, stateBox, SystemColors.WindowBackground);
        StandardIcons.DocumentationState(State).Draw(stateArgs);
      }

      if (Icon != null)
      {
        box.SplitHorizontal(box.Left + box.Height, out var iconBox, out box);
        iconBox = iconBox.AdjustSides(-2);

        var args = new IconContext(context, iconBox, SystemColors.WindowBackground);
        Icon.Draw(args);
      }

      box = box.AdjustSides(-4, 0, -2, 0);

      // Top-level rows are bold, deeper expandable rows are italic and leaves are regular. Leaves
      // use the control text colour, and other rows use the row colour.
      var fontStyle = FontStyle.None;
      if (Depth == 0)
        fontStyle = FontStyle.Bold;
      else if (Expandable)
        fontStyle = FontStyle.Italic;

      var fg = Selectable ? SystemColors.ControlText : Colour;
      context.Graphics.DrawTextInFrame(StandardFonts.Sans(FontSize.Normal, fontStyle), fg, Text, box, TextAlignment.Left);

      context.Graphics.DrawLine(SystemColors.ControlText.WithA(0.1f), Bounds.BottomLeft, Bounds.BottomRight);
    }

    /// <summary>
    /// The base returns null, meaning the content was not taken. Subclasses return the row they
    /// created or updated.
    /// </summary>
    public virtual TocItem Add(Content content)
    {
      return null;
    }

    public virtual TocItem Remove(ContentIdentifier id)
    {
      return null;
    }
  }
}
