/*
 * Builds and draws a tree of boxes, one per undo-history node, and answers hit tests, selection
 * and rectangle queries against it. Creating a root Lump builds the whole subtree from each Node's
 * ChildIds, and UpdateHierarchy later rebuilds it while reusing existing lumps. UpdatePositions
 * assigns grid cells and animation targets, Layout turns the animated pivot into Bounds, and the
 * Draw and Find methods read those Bounds. Layout must therefore run after UpdatePositions, and
 * the hit tests and drawing after Layout. Child lumps take a grid row one lower than their parent
 * and a column at or right of it, and the searches and drawing use that to prune subtrees.
 */
#region Usings

using System;
using System.Collections.Generic;

using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Skinning;

#endregion

namespace Grasshopper2.Undo
{
    /// <summary>
    /// Each Lump holds a history Node plus view-only state (selection, grid cell, animated pivot,
    /// bounds), so reusing a Lump instance across hierarchy updates keeps that state.
    /// </summary>
    sealed class Lump
    {
        /// <summary>
        /// The parent may be null for the top lump. Children starts empty before UpdateHierarchy
        /// runs, so the validity check compares against zero children and the whole subtree below
        /// this node is created recursively.
        /// </summary>
        public Lump(Lump parent, Node node)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));
            NameSize = GetNameSize(Node.Record.Name.ToString() ?? string.Empty);

            Parent = parent;
            GridX = -1;
            GridY = -1;
            // GridX and GridY of -1 mark a lump that has not been positioned yet. The pivot sits
            // at that grid point until UpdatePositions places it.
            Pivot = Template.PointAt(GridX, GridY);
            Children = Array.Empty<Lump>();

            UpdateHierarchy();
        }

        /// <summary>
        /// Pads the measured text width by 6 and rounds it up to a multiple of 10, capped at 150.
        /// For example, 47.3 becomes 53, then 60, and 160 would be clamped to 150. The height is
        /// the font line height plus 6.
        /// </summary>
        static SizeF GetNameSize(string name)
        {
            var font = StandardFonts.Sans(FontSize.Normal);
            var size = font.MeasureString(name);

            size.Width  = (int)(size.Width + 6);
            size.Width  = (int)(10 * Math.Ceiling(0.1 * size.Width));
            size.Width  = Math.Min(size.Width, 150);

            size.Height = font.LineHeight + 6;

            return size;
        }

        public Node Node { get; private set; }
        public bool Selected { get; set; }

        /// <summary>
        /// Returns the first lump whose bounds contain the point, checking this lump before its
        /// children in child order, or null when nothing matches.
        /// </summary>
        public Lump FindLumpAt(PointF point)
        {
            if (Bounds.Contains(point, 0f))
                return this;

            // Children only occupy lower grid rows, so the search skips the subtree when the point
            // is not below this lump's top.
            if (Bounds.Top < point.Y)
            {
                foreach (var child in Children)
                {
                    var match = child.FindLumpAt(point);
                    if (!(match is null))
                        return match;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every lump in this subtree whose bounds lie entirely inside the box. The
        /// children are still visited when this lump itself is not added.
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

        /// <summary>
        /// Same traversal as FindLumpsInWindowBox, but a lump is added as soon as its bounds touch
        /// the box.
        /// </summary>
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
        /// Reports the first arrow whose line passes within 4 units of the point. A leaf tests only
        /// its dangling stub. Any other lump tests its own outgoing arrows and then recurses into
        /// each child.
        /// </summary>
        public bool FindArrowAt(PointF point, out (Lump, Lump, LineF) arrow)
        {
            arrow = default;

            if (point.Y < Bounds.Top)
                return false;

            if (Children.IsNullOrEmpty())
            {
                var dangling = DanglingArrow;

                var closest = dangling.Item3.ClosestPoint(point, true);
                if (closest.Distance(point) < 4)
                {
                    arrow = dangling;
                    return true;
                }

                return false;
            }

            // are we above any arrows?
            if (Bounds.MiddleY < point.Y && PrimaryChild.Bounds.MiddleY > point.Y)
            {
                // arrows
                foreach (var ar in Arrows)
                {
                    var line = ar.Item3;

                    var closest = line.ClosestPoint(point, true);
                    if (closest.Distance(point) < 4)
                    {
                        arrow = ar;
                        return true;
                    }
                }
            }

            // next recurse to children
            foreach (var child in Children)
            {
                if (child.FindArrowAt(point, out arrow))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Appends selected lumps in depth-first order. When continuePastUnselected is false, a
        /// branch stops at its first unselected lump. When includeNonPrimaryChildren is false, only
        /// the chain of first children is followed.
        /// </summary>
        public void SelectedLumps(List<Lump>  list,
                                  bool        continuePastUnselected,
                                  bool        includeNonPrimaryChildren)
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
        /// Appends all descendants in depth-first preorder, excluding this lump itself.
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
        /// Appends every descendant reached through a non-first child, together with their full
        /// subtrees. The primary chain directly below this lump is left out.
        /// </summary>
        public void SecondaryHierarchy(List<Lump> list)
        {
            foreach (var child in SecondaryChildren)
            {
                list.Add(child);
                child.CompleteHierarchy(list);
            }
        }

        /// <summary>
        /// Sets Selected on this lump and every descendant. DeselectAll and InvertSelection below
        /// walk the tree the same way.
        /// </summary>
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

        public Lump                   Parent        { get; private set; }
        public Lump[]                 Children      { get; private set; }
        /// <summary>
        /// Index 0 is the primary child, matching Node.PrimaryChild. Every later index is a
        /// secondary child.
        /// </summary>
        public Lump                   PrimaryChild  => Children.IsNullOrEmpty() ? null : Children[0];
        public IEnumerable<Lump>      SecondaryChildren
        {
            get
            {
                if (Children is null)
                    yield break;

                for (int i = 1; i < Children.Length; ++i)
                    yield return Children[i];
            }
        }

        /// <summary>
        ///     Takes <see cref="Node.ChildIds"/> and makes sure
        ///     that, for each guid, the lumps list contains the appropriate
        ///     <see cref="Lump">list</see>.
        /// </summary>
        public void UpdateHierarchy()
        {
            UpdateHierarchy(null);
        }

        /// <summary>
        ///     Takes <see cref="Node.ChildIds"/> and makes sure
        ///     that, for each guid, the lumps list contains the appropriate
        ///     <see cref="Lump">list</see>.
        /// </summary>
        public void UpdateHierarchy(IEnumerable<Lump> population)
        {
            if (Node.ChildIds.Length == 0)
            {
                Children = new Lump[0];
                return;
            }

            // When the children already match ChildIds in order, the array is kept and only the
            // recursion below runs.
            if (!IsHierarchyValid())
            {
                // remove children that are no longer in the child list
                var list = new Lump[Node.ChildIds.Length];

                for (int i = 0; i < Node.ChildIds.Length; ++i)
                {
                    var find = Node.ChildIds[i];
                    var node = Node.History.Find(find);

                    // Ids that no longer resolve in the history leave a null slot in the array, and
                    // null slots are dropped before the array is stored.
                    if (ReferenceEquals(node, null))
                        continue;

                    // Reusing a found lump preserves its view state. Only nodes with no matching
                    // lump get a fresh Lump, which builds its own subtree.
                    list[i] = TryFindLump(node, population);
                    if (ReferenceEquals(list[i], null))
                        list[i] = new Lump(this, node);
                    else
                        list[i].Parent = this; // in case previous parent was non-primary
                }

                // Drops the null slots left by ids that no longer resolve, so Children can be
                // shorter than ChildIds. The next validity check then fails on the length and
                // rebuilds again.
                Children = Array.FindAll(list, lump => lump is not null);
            }

            foreach (var child in Children)
                child.UpdateHierarchy(population);
        }

        bool IsHierarchyValid()
        {
            if (Node.ChildIds.Length != Children.Length)
                return false;

            for (int i = 0; i < Children.Length; ++i)
            {
                if (Children[i].Node.Id != Node.ChildIds[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Matches by Node reference, not by id. Grandchildren are checked because a node can move
        /// up one level when its former parent is removed or replaced.
        /// </summary>
        Lump TryFindLump(Node node, IEnumerable<Lump> population)
        {
            // first search children and grandchildren
            foreach (var child1 in Children)
            {
                if (ReferenceEquals(child1.Node, node))
                    return child1;

                foreach (var child2 in child1.Children)
                {
                    if (ReferenceEquals(child2.Node, node))
                        return child2;
                }
            }

            // next go searching
            if (population != null)
            {
                foreach (var grandchild in population)
                {
                    if (ReferenceEquals(grandchild.Node, node))
                        return grandchild;
                }
            }

            return null;
        }

        public void UpdatePositions()
        {
            // Starts a fresh occupancy template with this lump at grid cell (0,0).
            UpdatePositions(new Template(), 0, 0);
        }

        public void UpdatePositions(Template grid, int x, int y)
        {
            GridX = x;
            GridY = y;
            // The cell is marked occupied before the children are placed, so no later sibling
            // subtree is put on top of it.
            grid.Occlude(x, y);

            // The first placement snaps the pivot to its target with an already finished
            // animation. Later placements hand the new target to the existing animator.
            if (PivotUi is null)
            {
                Pivot   = Template.PointAt(x, y);
                PivotUi = Animators.Finished(Pivot, Duration.Slow, Motion.Bounce);
            }
            else
                PivotUi += Template.PointAt(x, y);

            int xh = x + 1;
            int yh = y + 1;

            // The primary child goes straight below at column x. Each secondary child takes the
            // first column from x+1 rightward that grid.Fits accepts, and the next search starts
            // one column past it. For example, a lump at (0,0) with three children puts the first
            // at (0,1) and tries the second at (1,1). If that fits, the third is tried from column
            // 2. Each child's subtree is occluded before the next sibling is placed.
            for (int i = 0; i < Children.Length; ++i)
            {
                if (i == 0)
                {
                    Children[i].UpdatePositions(grid, x, yh);
                }
                else
                {
                    // This loop has no upper bound and ends only when grid.Fits returns true for
                    // some column.
                    for (;; ++xh)
                    {
                        if (grid.Fits(Children[i], xh, yh))
                        {
                            Children[i].UpdatePositions(grid, xh, yh);
                            ++xh;

                            break;
                        }
                    }
                }
            }
        }

        public int    GridX         { get; private set; }
        public int    GridY         { get; private set; }
        PointF        Pivot         { get; set;}
        Animated<PointF> PivotUi       { get; set; }
        SizeF         NameSize      { get; }
        public RectangleF   Bounds        { get; private set; }

        /// <summary>
        /// Reads PivotUi, which only UpdatePositions assigns, so positions must be computed before
        /// the first Layout. Bounds is NameSize centred on the current animated pivot.
        /// </summary>
        public void Layout(Context context)
        {
            Pivot  = context.Animate(PivotUi);
            Bounds = RectangleF.FromCenter(Pivot, NameSize);

            foreach (var child in Children)
                child.Layout(context);
        }

        /// <summary>
        /// Each arrow starts on this lump's edge facing the child and ends on the child's edge
        /// facing that start point. It points from parent to child when the child's record is in
        /// the Undo state, and from child to parent otherwise.
        /// </summary>
        public IEnumerable<(Lump parent, Lump child, LineF arrow)> Arrows
        {
            get
            {
                foreach (var child in Children)
                {
                    var start = Bounds.ClosestPointOn(child.Bounds.Center);
                    var end   = child.Bounds.ClosestPointOn(start);
                    var line  = child.Node.Record.State == State.Undo
                                    ? new LineF(start, end)
                                    : new LineF(end, start);

                    // Pulls the end back by 3 units, leaving room for the arrowhead. For example,
                    // a 30-unit line ends at PointAt(0.9), 27 units from its start.
                    line = new LineF(line.Start, line.PointAt(1f - (3f / line.Length)));

                    yield return (this, child, line);
                }
            }
        }

        /// <summary>
        /// Only a lump without children gets a stub. The stub is a 20-unit vertical line from its
        /// bottom middle, trimmed to 17 units and directed by this node's own record state. Any
        /// other lump returns the default tuple.
        /// </summary>
        public (Lump, Lump, LineF) DanglingArrow
        {
            get
            {
                if (Children.Length != 0)
                    return default;

                var start = Bounds.ClosestPointOn(Bounds.MiddleBottom);
                var end   = start.Move(dx: 0, dy: 20);
                var line  = Node.Record.State == State.Undo
                                ? new LineF(start, end)
                                : new LineF(end, start);

                line = new LineF(line.Start, line.PointAt(1f - (3f / line.Length)));

                return (this, null, line);
            }
        }

        /// <summary>
        /// Skips the subtree once this lump lies below or right of the frame, because descendants
        /// sit at lower rows and equal or later columns. Recursion happens per arrow, so every
        /// child is visited.
        /// </summary>
        public void DrawArrows(Context context, RectangleF frame)
        {
            if (Bounds.Top > frame.Bottom)
                return;

            if (Bounds.Left > frame.Right)
                return;

            foreach ((var parent, var child, var arrow) in Arrows)
            {
                context.Graphics.DrawArrow(Colors.Black,
                                           2, arrow, 3);

                child.DrawArrows(context, frame);
            }
        }

        public void DrawDanglingArrows(Context context, RectangleF frame, float factor)
        {
            if (Bounds.Top > frame.Bottom)
                return;

            if (Bounds.Left > frame.Right)
                return;

            // Only leaves draw a stub. The factor sets the alpha of the black pen.
            if (Children.IsNullOrEmpty())
            {
                context.Graphics.DrawArrow(Colors.Black.WithA(factor),
                                           2, DanglingArrow.Item3, 3);
            }
            else
                foreach (var child in Children)
                    child.DrawDanglingArrows(context, frame, factor);
        }

        public void DrawLumps(Context  context,
                              RectangleF frame,
                              Guid?    idDiffA,
                              Guid?    idDiffB)
        {
            // This lump is drawn before the culling checks because DrawLump does its own
            // intersection test. The checks below only decide whether to descend.
            DrawLump(context, frame, idDiffA, idDiffB);

            if (Bounds.Top > frame.Bottom)
                return;

            if (Bounds.Left > frame.Right)
                return;

            foreach (var child in Children)
                child.DrawLumps(context, frame, idDiffA, idDiffB);
        }

        /// <summary>
        /// Picks the tint by priority: diff A (orange), diff B (blue), root, undoable record,
        /// redoable record, then the fallback. Selection then shifts the tint a quarter of the way
        /// toward lime.
        /// </summary>
        Shade ResolveShade(Guid? idDiffA,
                           Guid? idDiffB)
        {
            Color tint;

            if (idDiffA.HasValue && Node.Id == idDiffA)
                tint = OpenColor.Orange4;

            else if (idDiffB.HasValue && Node.Id == idDiffB)
                tint = OpenColor.Blue3;

            else if (Node.IsRoot)
                tint = OpenColor.Gray8;

            else if (Node.Record.State == State.Undo)
                tint = OpenColor.Gray3;
            else if (Node.Record.State == State.Redo)
                tint = OpenColor.Gray6;

            else
                tint = OpenColor.Orange3;

            if (Selected)
                tint = tint.MoveTo(OpenColor.Lime5, 0.25f, true);

            return new Shade(tint);
        }

        private void DrawLump(Context    context,
                              RectangleF frame,
                              Guid?      idDiffA,
                              Guid?      idDiffB)
        {
            if (!frame.Intersects(Bounds))
                return;

            var shade = ResolveShade(idDiffA, idDiffB);
            var slab = new SlabF(Bounds, 1f, 2f);

            context.Graphics.DrawShape(slab, shade);

            // The text rectangle is shifted down 3 units, and names wider than the capped box are
            // trimmed with an ellipsis.
            context.Graphics.DrawText(StandardFonts.Sans(FontSize.Normal),
                                      new SolidBrush(shade.Text),
                                      Bounds.Move(dx: 0, dy: 3),
                                      Node.Record.Name.ToString(),
                                      FormattedTextWrapMode.None,
                                      FormattedTextAlignment.Center,
                                      FormattedTextTrimming.CharacterEllipsis);
        }
    }
}
