/*
 * Builds a drawable tree that mirrors undo history nodes. Each lump wraps one Node and creates
 * lumps for that node's children. UpdatePositions assigns integer grid cells and animation
 * targets. Layout turns the animated pivot and expand width into name, icon and grip rectangles.
 * The hit-test and draw methods then read those rectangles, so Layout must run after positions
 * change and before any Find or Draw call. Most queries recurse through Children, and hit tests
 * only descend when the point or box reaches below this lump's top edge.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Undo
{
  sealed class Lump
  {
    #region constructor
    public Lump(Lump parent, Node node)
    {
      Node = node ?? throw new ArgumentNullException(nameof(node));
      // NameSize has no setter, so the name is measured once here and never re-measured.
      NameSize = GetNameSize(Node.Record.Name.ToString() ?? string.Empty);

      Parent = parent;

      // Initialise the layout.
      GridX = -1;
      // A grid of (-1, -1) marks a lump that UpdatePositions has not placed yet. PivotUi is left
      // null so that its first placement snaps into place instead of animating.
      GridY = -1;
      Pivot = Template.PointAt(GridX, GridY);
      Expanded = false;
      // The expand animator starts finished at width 0, so a new lump shows no icon bar until it
      // is expanded.
      ExpandUi = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);

      // Recursively construct children
      Children = [];
      // Children is empty at this point, so the hierarchy check fails for any non-leaf node and
      // the whole subtree is built recursively.
      UpdateHierarchy();
    }
    #endregion

    #region layout
    private static SizeF GetNameSize(string name)
    {
      var font = StandardFonts.Sans(FontSize.Normal);
      var size = font.MeasureString(name);

      // The text width is padded by 6 px and then rounded up to a multiple of 10. For example,
      // 37.4 becomes 43, then ceil(4.3) * 10 = 50.
      size.Width = (float)(int)(size.Width + 6);
      size.Width = (float)(int)(10 * Math.Ceiling(0.1 * size.Width));
      // Long names are capped at 150 px wide; DrawLump trims the overflow with an ellipsis.
      size.Width = Math.Min(size.Width, 150);

      size.Height = 24;

      return size;
    }

    public Node Node { get; private set; }

    public bool Selected { get; set; }

    private bool _expanded;

    public bool Expanded
    {
      get => _expanded;
      set
      {
        if (value == _expanded)
          return;

        _expanded = value;
        // The new width target is 26 px per action in the record, or 0 when collapsed. For
        // example, 3 actions give 78 px, which matches the 26 px stride DrawIcons uses.
        ExpandUi += Expanded ? 26 * Node.Record.Count : 0;
      }
    }
    private Animated<float> ExpandUi { get; set; }

    /// <summary>
    /// This is a depth-first search that returns the first lump whose Bounds contain the point,
    /// checking a parent before its children.
    /// </summary>
    public Lump FindLumpAt(PointF point)
    {
      if (Bounds.Contains(point, 0f))
        return this;

      if (Bounds.Top < point.Y)
      {
        foreach (var child in Children)
        {
          var found = child.FindLumpAt(point);
          if (found is object)
            return found;
        }
      }

      return null;
    }

    /// <summary>
    /// Window selection adds only lumps fully inside the box, whereas the crossing variant below
    /// adds any lump the box touches. Both skip a lump's subtree when the box ends at or above that
    /// lump's top.
    /// </summary>
    public void FindLumpsInWindowBox(RectangleF box, List<Lump> lumps)
    {
      if (box.Contains(Bounds))
        lumps.Add(this);

      if (Bounds.Top < box.Bottom)
      {
        foreach (var child in Children)
          child.FindLumpsInWindowBox(box, lumps);
      }
    }
    public void FindLumpsInCrossingBox(RectangleF box, List<Lump> lumps)
    {
      if (box.Intersects(Bounds))
        lumps.Add(this);

      if (Bounds.Top < box.Bottom)
      {
        foreach (var child in Children)
          child.FindLumpsInCrossingBox(box, lumps);
      }
    }

    /// <summary>
    /// Arrows count as hit within 4 px of their line. A lump with no children tests only its
    /// dangling stub.
    /// </summary>
    public bool FindArrowAt(PointF point, out (Lump, Lump, LineF) arrow)
    {
      arrow = default;

      if (point.Y < Bounds.Top)
        return false;

      if (Children.IsNullOrEmpty())
      {
        var dangling = DanglingArrow;
        var closest1 = dangling.Item3.ClosestPoint(point, true);
        if (closest1.Distance(point) < 4)
        {
          arrow = dangling;
          return true;
        }

        return false;
      }

      // This lump's own arrows are tested only when the point lies vertically between this lump's
      // middle and its primary child's middle.
      if (Bounds.MiddleY < point.Y && PrimaryChild.Bounds.MiddleY > point.Y)
      {
        foreach (var a in Arrows)
        {
          var line = a.Item3;
          var closest = line.ClosestPoint(point, true);
          if (closest.Distance(point) < 4)
          {
            arrow = a;
            return true;
          }
        }
      }

      // Not our arrows, but maybe those of our children?
      foreach (var child in Children)
      {
        if (child.FindArrowAt(point, out arrow))
          return true;
      }

      return false;
    }


    /// <summary>
    /// When continuePastUnselected is false, recursion stops at the first unselected lump, so only
    /// a connected run of selected lumps starting here is collected. When includeNonPrimaryChildren
    /// is false, only the primary chain is followed.
    /// </summary>
    public void SelectedLumps(List<Lump> list, bool continuePastUnselected, bool includeNonPrimaryChildren)
    {
      if (Selected)
        list.Add(this);
      else if (!continuePastUnselected)
        return;

      if (includeNonPrimaryChildren)
      {
        foreach (var child in Children)
          child.SelectedLumps(list, continuePastUnselected, includeNonPrimaryChildren);
      }
      else
        PrimaryChild?.SelectedLumps(list, continuePastUnselected, includeNonPrimaryChildren);
    }

    /// <summary>
    /// Adds every descendant in pre-order but not this lump itself.
    /// </summary>
    public void CompleteHierarchy(List<Lump> list)
    {
      foreach (var child in Children)
      {
        list.Add(child);
        child.CompleteHierarchy(list);
      }
    }

    /// <summary>
    /// Collects each non-primary child together with its full subtree, leaving out the primary
    /// branch.
    /// </summary>
    public void SecondaryHierarchy(List<Lump> list)
    {
      foreach (var child in SecondaryChildren)
      {
        list.Add(child);
        child.CompleteHierarchy(list);
      }
    }

    public void SelectAll()
    {
      Selected = true;
      foreach (var child in Children)
        child.SelectAll();
    }
    public void DeselectAll()
    {
      Selected = false;
      foreach (var child in Children)
        child.DeselectAll();
    }
    public void InvertSelection()
    {
      Selected = !Selected;
      foreach (var child in Children)
        child.InvertSelection();
    }

    /// <summary>
    /// Only selected lumps change their flag, and setting Expanded starts the width animation.
    /// </summary>
    public void ExpandSelection()
    {
      if (Selected)
        Expanded = true;

      foreach (var child in Children)
        child.ExpandSelection();
    }

    public void CollapseSelection()
    {
      if (Selected)
        Expanded = false;

      foreach (var child in Children)
        child.CollapseSelection();
    }

    public Lump Parent { get; private set; }
    public Lump[] Children { get; private set; }
    /// <summary>
    /// Index 0 is the primary child, matching Node's ordering of ChildIds.
    /// </summary>
    public Lump PrimaryChild => Children.IsNullOrEmpty() ? null : Children[0];
    public IEnumerable<Lump> SecondaryChildren
    {
      get
      {
        if (Children is null)
          yield break;

        for (var i = 1; i < Children.Length; i++)
          yield return Children[i];
      }
    }

    public void UpdateHierarchy() => UpdateHierarchy(null);
    /// <summary>
    /// The population argument lets lumps from elsewhere in the tree be reused, so their animation
    /// state and selection survive a rebuild.
    /// </summary>
    public void UpdateHierarchy(IEnumerable<Lump> population)
    {
      // Clear if this is a leaf node
      if (Node.ChildIds.Length == 0)
      {
        Children = [];
        return;
      }

      // Update if the cached hierarchy was invalid
      if (!IsHierarchyValid())
      {
        // The array is sized to the id count, and any unfound ids stay null until they are
        // filtered out below.
        var children = new Lump[Node.ChildIds.Length];
        for (var i = 0; i < Node.ChildIds.Length; i++)
        {
          var childNode = Node.History.Find(Node.ChildIds[i]);
          // A child id missing from the history leaves a null slot in the array, and null slots
          // are dropped before the array is stored.
          if (childNode is null)
            continue;

          // Reused lumps get Parent reassigned because they may come from a different parent, such
          // as a grandchild pulled up by Node.TryMerge.
          children[i] = TryFindLump(childNode, population);
          if (children[i] is null)
            children[i] = new Lump(this, childNode);
          else
            children[i].Parent = this;
        }

        // Each child is then refreshed recursively even when this level was valid, because deeper
        // levels may have changed independently.
        Children = children.Where(c => c is not null).ToArray();
      }

      // Update each child's hierarchy
      foreach (var child in Children)
        child.UpdateHierarchy(population);
    }

    /// <summary>
    /// The cached children are valid only if they hold the same node ids in the same order as
    /// Node.ChildIds.
    /// </summary>
    private bool IsHierarchyValid()
    {
      if (Node.ChildIds.Length != Children.Length)
        return false;

      for (var i = 0; i < Children.Length; i++)
      {
        if (Children[i].Node.Id != Node.ChildIds[i])
          return false;
      }

      return true;
    }
    /// <summary>
    /// Lookup order is current children, then grandchildren, then the population. Matching is by
    /// Node reference, not by id.
    /// </summary>
    private Lump TryFindLump(Node node, IEnumerable<Lump> population)
    {
      // Check the current children
      foreach (var child in Children)
      {
        if (ReferenceEquals(child.Node, node))
          return child;

        // Check the current grandchildren
        foreach (var grandchild in child.Children)
        {
          if (ReferenceEquals(grandchild.Node, node))
            return grandchild;
        }
      }

      // Check the rest of the population
      if (population is not null)
      {
        foreach (var p in population)
        {
          if (ReferenceEquals(p.Node, node))
            return p;
        }
      }

      return null;
    }

    public void UpdatePositions()
    {
      UpdatePositions(new Template(), 0, 0);
    }
    /// <summary>
    /// Each call records its cell in the grid before placing children, so later siblings' Fits
    /// tests see the cells occupied by earlier subtrees.
    /// </summary>
    public void UpdatePositions(Template grid, int x, int y)
    {
      GridX = x;
      GridY = y;

      // Fill the grid
      grid.Occlude(x, y);

      // Commit the Pivot
      if (PivotUi is null)
      {
        Pivot = Template.PointAt(x, y);
        // On first placement the animator is created already finished at the target point.
        // Afterwards += hands it the new point.
        PivotUi = PivotUi = Animators.Finished(Pivot, Duration.Slow, Motion.Bounce);
      }
      else
        PivotUi += Template.PointAt(x, y);

      // First child always low aligns to our position
      // Subsequent children do not. Skip forward until fit is found
      var cx = x + 1;
      var cy = y + 1;
      for (var i = 0; i < Children.Length; i++)
      {
        if (i == 0)
          Children[i].UpdatePositions(grid, x, cy);
        else
        {
          // cx carries over between siblings, so each secondary child starts its search right of
          // the previous one. For example, a lump at (2, 5) puts its primary child at (2, 6) and
          // tests the next child from (3, 6) onward.
          while (true)
          {
            if (grid.Fits(Children[i], cx, cy))
            {
              Children[i].UpdatePositions(grid, cx, cy);
              cx++;
              break;
            }
            else
              cx++;
          }
        }
      }
    }

    public int GridX { get; private set; }
    public int GridY { get; private set; }

    private PointF Pivot { get; set; }
    private Animated<PointF> PivotUi { get; set; }

    private SizeF NameSize { get; }

    public RectangleF NameBounds { get; private set; }
    public RectangleF IconBounds { get; private set; }
    public RectangleF GripBounds { get; private set; }
    public RectangleF Bounds => RectangleF.Union(NameBounds, GripBounds);

    /// <summary>
    /// Pivot is replaced by the animator's current value each frame, so all rectangles derived from
    /// it follow the animation.
    /// </summary>
    public void Layout(Context context)
    {
      // Always commit to animation end rectangle
      Pivot = context.Animate(PivotUi);
      var expand = context.Animate(ExpandUi);

      NameBounds = RectangleF.FromCenter(Pivot, NameSize);
      // The icon bar sits right of the name with the animated width, and the 12 px grip follows
      // it. Bounds therefore spans all three.
      IconBounds = new RectangleF(NameBounds.Right, NameBounds.Top, expand, NameBounds.Height);
      GripBounds = new RectangleF(IconBounds.Right, NameBounds.Top, 12, NameBounds.Height);

      foreach (var child in Children)
        child.Layout(context);
    }
    #endregion

    #region drawing

    public IEnumerable<(Lump parent, Lump child, LineF line)> Arrows
    {
      get
      {
        foreach (var child in Children)
        {
          // Each arrow runs from this lump's edge point nearest the child's name centre to the
          // child's edge point nearest that start. For records whose state is not None, the
          // endpoints are swapped, reversing the direction.
          var start = Bounds.ClosestPointOn(child.NameBounds.Center);
          var stop = child.Bounds.ClosestPointOn(start);

          // Arrow is not double ended
          var line = child.Node.Record.State is State.None ? new LineF(start, stop) : new LineF(stop, start);

          // Shorten by 3px to avoid point bleeding through arrow
          line = new LineF(line.Start, line.PointAt(1 - 3 / line.Length));

          yield return (this, child, line);
        }
      }
    }
    /// <summary>
    /// Leaves get a 20 px downward stub from the bottom middle of their name; lumps with children
    /// return the default tuple.
    /// </summary>
    public (Lump parent, Lump child, LineF line) DanglingArrow
    {
      get
      {
        if (Children.Length > 0)
          return default;

        var start = Bounds.ClosestPointOn(NameBounds.MiddleBottom);
        var stop = start.Move(0, 20);

        // Arrow is not double ended
        var line = Node.Record.State is State.None ? new LineF(start, stop) : new LineF(stop, start);

        // Shorten by 3px to avoid point bleeding through arrow
        line = new LineF(line.Start, line.PointAt(1 - 3 / line.Length));

        return (this, null, line);
      }
    }

    /// <summary>
    /// Once this lump lies below or right of the frame, its whole subtree is skipped.
    /// </summary>
    public void DrawArrows(Context context, RectangleF frame)
    {
      if (NameBounds.Top > frame.Bottom)
        return;

      if (NameBounds.Left > frame.Right)
        return;

      foreach (var (parent, child, line) in Arrows)
      {
        context.Graphics.DrawArrow(Colors.Black, 2, line);
        child.DrawArrows(context, frame);
      }
    }
    public void DrawDanglingArrows(Context context, RectangleF frame, float factor)
    {
      if (NameBounds.Top > frame.Bottom)
        return;

      if (NameBounds.Left > frame.Right)
        return;

      if (Children.IsNullOrEmpty())
      {
        context.Graphics.DrawArrow(Colors.Black.WithA(factor), 2, DanglingArrow.line);
      }

      foreach (var child in Children)
        child.DrawDanglingArrows(context, frame, factor);
    }

    /// <summary>
    /// The lump itself is drawn before the culling test, since DrawLump does its own intersection
    /// check; only the child recursion is culled.
    /// </summary>
    public void DrawLumps(Context context, RectangleF frame)
    {
      DrawLump(context, frame);

      if (NameBounds.Top > frame.Bottom)
        return;

      if (NameBounds.Left > frame.Right)
        return;

      foreach (var child in Children)
        child.DrawLumps(context, frame);
    }

    private Shade ResolveShade()
    {
      var background = OpenColor.Gray8;

      // Root is dark gray, None state is light gray, Redo is mid gray and any other state is
      // orange. Selected lumps are shifted 25% toward lime.
      if (Node.IsRoot)
        background = OpenColor.Gray8;
      else if (Node.Record.State is State.None)
        background = OpenColor.Gray3;
      else if (Node.Record.State is State.Redo)
        background = OpenColor.Gray6;
      else
        background = OpenColor.Orange3;

      if (Selected)
        background = background.MoveTo(OpenColor.Lime5, 0.25f, true);

      return new Shade(background);
    }
    private void DrawLump(Context context, RectangleF frame)
    {
      if (!Bounds.Intersects(frame))
        return;

      var shade = ResolveShade();

      var a = new SlabF(Bounds, 1, (CornerRadii)2);

      context.Graphics.DrawShape(a, shade);
      context.Graphics.DrawText(StandardFonts.Sans(FontSize.Normal), new SolidBrush(shade.Text), NameBounds.Move(0, 1), Node.Record.Name.ToString(), FormattedTextWrapMode.None, FormattedTextAlignment.Center, FormattedTextTrimming.CharacterEllipsis);
      context.Graphics.DrawBarDimples(GripBounds.Center);

      DrawIconBar(context, shade);
    }

    private void DrawIconBar(Context context, Shade shade)
    {
      // A bar under 1 px wide is treated as collapsed and not drawn.
      if (IconBounds.Width < 1)
        return;

      var background = SystemColors.Control;

      context.Graphics.FillRectangle(background, IconBounds.AdjustSides(0f, -0.5f));

      DrawIcons(context, background);

      // Draw edges
      var line1 = new LineF(IconBounds.BottomLeft, IconBounds.TopLeft);
      var line2 = new LineF(IconBounds.TopRight, IconBounds.BottomRight);

      context.Graphics.DrawEdgeShadow(line1, 6, 0.1f);
      context.Graphics.DrawEdgeShadow(line2, 6, 0.1f);

      context.Graphics.DrawLine(shade.Edge, 1, line1);
      context.Graphics.DrawLine(shade.Edge, 1, line2);
    }

    private void DrawIcons(Context context, Color background)
    {
      if (IconBounds.IsEmpty)
        return;

      // Icons may not spill over the icon bounds, any overflow is clipped.
      context.Graphics.SetClip(IconBounds);

      // Icons are 24 px squares laid out on a 26 px stride. The clip hides icons that don't fit
      // while the bar's width is animating.
      var ic = new IconContext(context, RectangleF.Empty, background);
      for (int i = 0; i < Node.Record.Count; i++)
      {
        // Determine bounds
        var bounds = new RectangleF(IconBounds.Left + 26 * i, IconBounds.Top, 24, 24);

        // Modify icon context to match the icon bounds
        var used = ic.Modify(bounds);

        // Perform the draw
        Node.Record[i].Icon?.Draw(used);
      }

      // The clip is reset so later drawing is not confined to this lump's icon bar.
      context.Graphics.ResetClip();
    }
    #endregion
  }
}
