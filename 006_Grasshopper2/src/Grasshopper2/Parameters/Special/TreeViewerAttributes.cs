/*
 * Draws a tree-viewer parameter on the canvas as a resizable capsule and shows the last tree it
 * received in one of four views: a flowing list of paths, a table of paths with item, null and
 * meta counts, or a sparse or full branch diagram. Path texts, count texts and the diagram are
 * built on first draw and cached, and the owner's StateChanged handler drops these caches so the
 * next Draw rebuilds them from the current tree. Each Draw paints the capsule background, records
 * its inner area as the scroll frame, lays out and draws the chosen view inside a clip, then
 * paints the capsule foreground. The scroll frame and content size written during layout feed the
 * nested-scroller members, which map horizontal scrolling to the path list and vertical scrolling
 * to the table. Primary clicks on the diagram select branches into a shared styling object that
 * the diagram draws with.
 */
using System.Collections;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Grasshopper2.Parameters.Special;

public sealed partial class TreeViewerAttributes : ResizableAttributes<TreeViewerObject>, IParameterAttributes, INestedScroller
{
    /// <summary>
    /// Inner area of the capsule, captured on every Draw; all layout, culling and scrolling is
    /// measured against it.
    /// </summary>
    private RectangleF _scrollFrame;
    /// <summary>
    /// Cached text lists, rebuilt lazily by the draw methods. The null and meta lists stay null
    /// when the tree has no nulls or no metas at all.
    /// </summary>
    private DarkTextList? _pathTexts;
    private DarkTextList? _itemTexts;
    private DarkTextList? _nullTexts;
    private DarkTextList? _metaTexts;
    /// <summary>
    /// Cached diagram; the mouse hooks also hit-test against it, so clicks find no branch until a
    /// diagram view has been drawn since the last state change.
    /// </summary>
    private VisualTreeNode? _diagramRoot;
    /// <summary>
    /// Scroll frame the diagram was last laid out for; LayoutDiagram does nothing while the current
    /// frame equals it.
    /// </summary>
    private RectangleF _mostRecentDiagramFrame;
    /// <summary>
    /// Content size written by the path-list and topology layouts and reported to the nested
    /// scroller.
    /// </summary>
    private SizeF _content = new(1, 1);
    /// <summary>
    /// Holds the selected branches and labels plus the colours and widths used to draw the diagram.
    /// It is never replaced, so selections outlive state changes.
    /// </summary>
    private readonly VisualTreeStyling _styling = new();

    /// <summary>
    /// The base receives a minimum size of 64 by 64 and a maximum of 2000 by 2000.
    /// </summary>
    public TreeViewerAttributes(TreeViewerObject owner) : base(owner, new SizeF(64, 64), new SizeF(2000, 2000))
    {
        // Every state change discards all cached text and the diagram. The branch selection in
        // _styling is kept.
        Owner.StateChanged += (_, _) =>
        {
            _diagramRoot = null;
            _pathTexts = null;
            _itemTexts = null;
            _metaTexts = null;
            _nullTexts = null;
        };

        Responder.MouseDownHook += MouseDownHook;
        Responder.MouseSingleClickHook += MouseSingleClickHook;
    }

    IParameter IParameterAttributes.Owner => Owner;

    public bool HasInlet => true;

    public bool HasOutlet => true;

    public PointF Inlet => Bounds.MiddleLeft;

    public PointF Outlet => Bounds.MiddleRight;

    /// <summary>
    /// Returns false, showing nothing, when the default parameter tooltip has no content for this
    /// point.
    /// </summary>
    public override bool ShowTooltipAt(PointF point)
    {
        if (!DefaultTooltipContent(point, out var icon, out var typeName, out string description,
                                   out _, out bool plural, out bool finalPointer))
            return false;

        Frame.Show(icon, typeName, description, plural, finalPointer);
        return true;
    }

    /// <summary>
    /// A primary press is claimed when it lands within 3 units of a diagram branch or when any
    /// branch is selected. Claiming it on empty space while something is selected lets the
    /// following click clear the selection.
    /// </summary>
    private Response MouseDownHook(ResponseMouseArgs args)
    {
        if (args.Buttons == MouseButtons.Primary)
        {
            if (_diagramRoot?.Find(args.ContentLocation, 3) != null || _styling.Branches.Count > 0)
                return Response.Handled;
        }

        return Response.Ignored;
    }

    /// <summary>
    /// Applies a primary click to the branch selection. A miss clears any selection and reports
    /// handled; a miss with nothing selected is ignored. Branches and labels are always edited
    /// together so both hold the same paths.
    /// </summary>
    private Response MouseSingleClickHook(ResponseMouseArgs args)
    {
        if (args.Buttons != MouseButtons.Primary)
            return Response.Ignored;

        Path? keyPath = _diagramRoot?.Find(args.ContentLocation, 3);

        if (keyPath is null)
        {
            if (_styling.Branches.Count > 0)
            {
                _styling.Branches.Clear();
                _styling.Labels.Clear();
                Owner.OnDisplayChanged();
                args.Handled = true;
                return Response.Handled;
            }

            return Response.Ignored;
        }

        // Promote replaces the selection with the hit path, Include adds it, Exclude removes it
        // and Inverse toggles it. The first three raise a display change only if the selection
        // changed; Inverse always changes it.
        switch (args.SelectionMode())
        {
            case SelectionMode.Promote:
                if (!_styling.Branches.Contains(keyPath))
                {
                    _styling.Branches.Clear();
                    _styling.Labels.Clear();
                    _styling.Branches.Add(keyPath);
                    _styling.Labels.Add(keyPath);
                    Owner.OnDisplayChanged();
                }
                break;

            case SelectionMode.Include:
                if (!_styling.Branches.Contains(keyPath))
                {
                    _styling.Branches.Add(keyPath);
                    _styling.Labels.Add(keyPath);
                    Owner.OnDisplayChanged();
                }
                break;

            case SelectionMode.Exclude:
                if (_styling.Branches.Contains(keyPath))
                {
                    _styling.Branches.Remove(keyPath);
                    _styling.Labels.Remove(keyPath);
                    Owner.OnDisplayChanged();
                }
                break;

            case SelectionMode.Inverse:
                if (_styling.Branches.Contains(keyPath))
                {
                    _styling.Branches.Remove(keyPath);
                    _styling.Labels.Remove(keyPath);
                }
                else
                {
                    _styling.Branches.Add(keyPath);
                    _styling.Labels.Add(keyPath);
                }
                Owner.OnDisplayChanged();
                break;
        }

        args.Handled = true;
        return Response.Handled;
    }

    RectangleF INestedScroller.ScrollFrame => _scrollFrame;

    SizeF INestedScroller.ScrollContent => _content;

    /// <summary>
    /// Only the path-list view scrolls sideways; other views report NaN and ignore writes.
    /// </summary>
    float INestedScroller.ScrollOffsetX
    {
        get => Owner.CanvasDisplay switch
        {
            TreeCanvasDisplay.PathList => Owner.ScrollHorizontal,
            _ => float.NaN
        };
        set
        {
            switch (Owner.CanvasDisplay)
            {
                case TreeCanvasDisplay.PathList:
                    Owner.ScrollHorizontal = value;
                    break;
            }
        }
    }

    /// <summary>
    /// Only the topology view scrolls vertically; other views report NaN and ignore writes.
    /// </summary>
    float INestedScroller.ScrollOffsetY
    {
        get => Owner.CanvasDisplay switch
        {
            TreeCanvasDisplay.Topology => Owner.ScrollVertical,
            _ => float.NaN
        };
        set
        {
            switch (Owner.CanvasDisplay)
            {
                case TreeCanvasDisplay.Topology:
                    Owner.ScrollVertical = value;
                    break;
            }
        }
    }

    /// <summary>
    /// Background and foreground capsule passes are split so the view content is drawn between
    /// them; the timer on the canvas measures only the two capsule passes.
    /// </summary>
    public override void Draw(Context context, Skin skin)
    {
        Editor.Instance?.Canvas._capsRendering.Start();

        var shade = skin.Shades[Owner];
        var capsule = Capsule.CreateFromOuter(skin.Shape, Bounds);
        capsule.AddInputPlug(Inlet.Y);
        capsule.AddOutputPlug(Outlet.Y);
        capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);

        Editor.Instance?.Canvas._capsRendering.Stop();

        // Taken from this draw's capsule, so every layout below follows resizing of the object.
        _scrollFrame = capsule.Slab.Apex;

        var tree = Owner.LastTree;
        if (tree is null)
        {
            context.Graphics.DrawTextInFrame(skin.Shape.FontCode, shade.Text.WithA(0.5f), "No tree",
                                             capsule.Slab.Apex, TextAlignment.Center);
        }
        else if (tree.PathCount == 0)
        {
            context.Graphics.DrawTextInFrame(skin.Shape.FontCode, shade.Text.WithA(0.5f), "Empty tree",
                                             capsule.Slab.Apex, TextAlignment.Center);
        }
        else
        {
            // The clip hides rows and columns scrolled past the slab edges; it is reset before the
            // foreground pass.
            context.Graphics.SetClip(capsule.Slab.ApexPath);

            switch (Owner.CanvasDisplay)
            {
                case TreeCanvasDisplay.PathList:
                    DrawPathList(context, shade, skin.Shape.FontCode, tree);
                    break;

                case TreeCanvasDisplay.Topology:
                    DrawTopology(context, shade, skin.Shape.FontCode, tree);
                    break;

                case TreeCanvasDisplay.SparseDiagram:
                    DrawDiagram(context, shade, tree, false);
                    break;

                case TreeCanvasDisplay.FullDiagram:
                    DrawDiagram(context, shade, tree, true);
                    break;
            }

            context.Graphics.ResetClip();
        }

        Editor.Instance?.Canvas._capsRendering.Start();

        capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);

        Editor.Instance?.Canvas._capsRendering.Stop();
    }

    /// <summary>
    /// Paths flow down columns. Each row gets an 8-unit colour strip to its left, consecutive
    /// coloured rows in a column share one outlined bar, and a bent arrow links the last row of a
    /// column to the first row of the next.
    /// </summary>
    private void DrawPathList(Context context, Shade shade, Font font, ITree tree)
    {
        var paths = _pathTexts ?? TreePathsToDarkText(tree, font);
        _pathTexts = paths;

        LayoutPathList(paths);

        var dark = shade.Text;
        var light = dark.WithA(0.3F);

        RectangleF colourBar = RectangleF.Empty;

        // A row is the top of its bar when it is the first row or the previous row ends below its
        // top, which happens only when the previous row sits in an earlier column. Likewise it is
        // the bottom when the next row starts above its bottom. A column with one row gets all
        // four corners rounded.
        void DrawColourBarContent(int index)
        {
            var b = paths[index].Bounds;
            RectangleF rect = new(b.Left - 9, b.Top, 8, b.Height);

            var isTop = index == 0 || paths[index - 1].Bounds.Bottom > b.Top;
            var isBtm = index == paths.Count - 1 || paths[index + 1].Bounds.Top < b.Bottom;

            if (isTop & isBtm)
            {
                using var cr = rect.ToRoundedRectangle(new CornerRadii(4f));
                context.Graphics.FillPath(paths[index].Colour!.Value, cr);
            }
            else if (isTop)
            {
                using var cr = rect.ToRoundedRectangle(new CornerRadii(4, 0, 4, 0));
                context.Graphics.FillPath(paths[index].Colour!.Value, cr);
            }
            else if (isBtm)
            {
                using var cr = rect.ToRoundedRectangle(new CornerRadii(0, 4, 0, 4));
                context.Graphics.FillPath(paths[index].Colour!.Value, cr);
            }
            else
            {
                context.Graphics.FillRectangle(paths[index].Colour!.Value, rect);
            }
        }

        // Outlines the bar collected so far, if any, and starts a new one. It runs at each column
        // start, at each uncoloured row and after the loop, so each run gets its own outline.
        void DrawColourBarOutline()
        {
            if (!colourBar.IsEmpty)
            {
                using var cr = colourBar.ToRoundedRectangle(4);
                context.Graphics.DrawPath(dark, cr);
            }
            colourBar = RectangleF.Empty;
        }

        // The line leaves the previous row's right edge, runs to a midpoint, bends with 4-unit
        // arcs, runs vertically to the next row and ends in a separate chevron figure. Example:
        // prev right 100 and next left 134 give prevRight 101, nextLeft 124 and midX (101 + 124) /
        // 2 = 112.
        void DrawFlowArrow(DarkText prev, DarkText next)
        {
            var prevRight = prev.Bounds.Right + 1;
            var nextLeft = next.Bounds.Left - 10;
            var midX = (int) ((prevRight + nextLeft) / 2);
            var prevY = prev.Bounds.MiddleY + 1;
            var nextY = next.Bounds.MiddleY + 1;

            using var pen = new Pen(dark, 1F);
            using var arrow = new GraphicsPath();
            arrow.AddLine(prevRight, prevY, midX - 2, prevY);
            arrow.AddArc(new RectangleF(midX - 4, prevY - 4, 4, 4), 90, -90);

            arrow.AddLine(midX, prevY - 2, midX, nextY + 2);
            arrow.AddArc(new RectangleF(midX, nextY, 4, 4), 180, 90);

            arrow.AddLine(midX + 2, nextY, nextLeft, nextY);
            arrow.StartFigure();
            arrow.AddLine(nextLeft - 2, nextY - 2, nextLeft, nextY);
            arrow.AddLine(nextLeft, nextY, nextLeft - 2, nextY + 2);

            context.Graphics.DrawPath(pen, arrow);
        }

        for (int i = 0; i < _pathTexts!.Count; i++)
        {
            var piece = paths[i];
            var bounds = piece.Bounds;

            if (bounds.Left > _scrollFrame.Right + 10) // too far right for this row, and all others
                break;

            if (bounds.Right < _scrollFrame.Left) // too far left for this column
                continue;

            // Rows in one column stack exactly, so a row begins a column only when it starts right
            // of the previous row's right edge.
            bool isFirstOfRow = i == 0 || bounds.Left > paths[i - 1].Bounds.Right;

            if (isFirstOfRow)
                DrawColourBarOutline();

            if (piece.Colour.HasValue)
            {
                // Same 8-unit strip as DrawColourBarContent; unioning these strips makes the bar
                // outline span the whole run.
                RectangleF temp = new(bounds.Left - 9, bounds.Top, 8, bounds.Height);
                if (colourBar.IsEmpty) colourBar = temp;
                else colourBar.Union(temp);
                DrawColourBarContent(i);
            }
            else
            {
                DrawColourBarOutline();
            }

            piece.Draw(context.Graphics, font, dark, light);

            // When a new column starts, the previous row is the last row of the prior column, so
            // the arrow joins the two columns.
            if (i > 0 & isFirstOfRow)
                DrawFlowArrow(paths[i - 1], paths[i]);
        }
        DrawColourBarOutline();
    }

    /// <summary>
    /// When no path text is cached, path, item, null and meta texts are built and cached together.
    /// </summary>
    private void DrawTopology(Context context, Shade shade, Font font, ITree tree)
    {
        var paths = _pathTexts;
        var items = _itemTexts;
        var nulls = _nullTexts;
        var metas = _metaTexts;

        if (paths is null)
        {
            paths = TreePathsToDarkText(tree, font);
            items = TreeItemsToDarkText(tree, font);
            nulls = TreeNullsToDarkText(tree, font);
            metas = TreeMetasToDarkText(tree, font);

            _pathTexts = paths;
            _itemTexts = items;
            _nullTexts = nulls;
            _metaTexts = metas;
        }

        if (paths is null)
            return;

        // A column may hold a null list; layout gives it no width and drawing skips it.
        DarkTextColumn pathColumn = new("Paths", paths);
        DarkTextColumn itemColumn = new("Items", items!);
        DarkTextColumn nullColumn = new("Nulls", nulls!);
        DarkTextColumn metaColumn = new("Metas", metas!);

        LayoutTopology(pathColumn, itemColumn, nullColumn, metaColumn, font);
        DrawTopologyColumns(context, shade, font, pathColumn, itemColumn, nullColumn, metaColumn);
        DrawTopologyFraming(context, shade, font, pathColumn, itemColumn, nullColumn, metaColumn);
    }

    /// <summary>
    /// Fills the header strip between the capsule top and the scroll frame, shades the top of the
    /// rows and draws separators and headers. A separator goes on a column's right edge only when
    /// the column to its right has width, so absent null or meta columns add no line.
    /// </summary>
    private void DrawTopologyFraming(Context context, Shade shade, Font font, DarkTextColumn pathColumn, DarkTextColumn itemColumn, DarkTextColumn nullColumn, DarkTextColumn metaColumn)
    {
        void DrawColumnSeparator(float x)
        {
            context.Graphics.DrawLine(shade.Apex.WithA(0.5f), x, Bounds.Top + 2, x, _scrollFrame.Top - 2);
            context.Graphics.DrawLine(shade.Edge.WithA(0.1f), x, _scrollFrame.Top, x, _scrollFrame.Bottom);
        }

        void DrawLeftAlignedText(string text, RectangleF bounds)
        {
            var middle = (Bounds.Top + _scrollFrame.Top) / 2;
            context.Graphics.DrawAnchoredText(font, shade.Apex, text, TextAnchor.CentreLeft, new(bounds.Left + 4, middle));
        }

        void DrawRightAlignedText(string text, RectangleF bounds)
        {
            // Headers of columns narrower than 2 units, which are the absent count columns, are
            // skipped.
            if (bounds.Width < 2)
                return;

            var middle = (Bounds.Top + _scrollFrame.Top) / 2;
            context.Graphics.DrawAnchoredText(font, shade.Apex, text, TextAnchor.CentreRight, new(bounds.Right - 4, middle));
        }

        context.Graphics.FillRectangle(shade.Edge, RectangleF.FromSides(Bounds.Left, Bounds.Top, Bounds.Right, _scrollFrame.Top));

        context.Graphics.DrawInsideShadow(_scrollFrame, ShadowEdge.Top, ShadowSize.Medium);

        if (itemColumn.Bounds.Width > 0) DrawColumnSeparator(pathColumn.Bounds.Right);
        if (nullColumn.Bounds.Width > 0) DrawColumnSeparator(itemColumn.Bounds.Right);
        if (metaColumn.Bounds.Width > 0) DrawColumnSeparator(nullColumn.Bounds.Right);

        DrawLeftAlignedText(pathColumn.Header, pathColumn.Bounds);
        DrawRightAlignedText(itemColumn.Header, itemColumn.Bounds);
        DrawRightAlignedText(nullColumn.Header, nullColumn.Bounds);
        DrawRightAlignedText(metaColumn.Header, metaColumn.Bounds);
    }

    /// <summary>
    /// Builds one text per path with each index padded to the widest number seen at that index.
    /// Indices where paths differ are drawn dark, indices all paths share are pale, and the row
    /// colour follows changes at the two deepest varying indices.
    /// </summary>
    private static DarkTextList TreePathsToDarkText(ITree tree, Font font)
    {
        // Positions past the end of a path read as -1.
        static bool PathsEqualAt(Path a, Path b, int index)
        {
            var at = index < a.Length ? a[index] : -1;
            var bt = index < b.Length ? b[index] : -1;
            return at == bt;
        }

        DarkTextList marshal = new(tree.PathCount);

        int longestPath = tree.Paths.Longest.Length;
        int shortestPath = tree.Paths.Shortest.Length;

        // Per index: -1 means not yet seen, a value of 0 or more means every path so far has that
        // value, and -2 means the paths differ there.
        int[] lastPath = [.. Enumerable.Repeat(-1, longestPath)];
        int[] maxForIndex = [.. Enumerable.Repeat(1, longestPath)];

        // Indices that only longer paths have count as varying from the start.
        for (int i = shortestPath; i < longestPath; i++)
            lastPath[i] = -2;

        for (int j = 0; j < tree.PathCount; j++)
        {
            Path path = tree.Paths[j];
            for (int i = 0; i < path.Length; i++)
            {
                // Example: for {0;0}, {0;1}, {0;2}, index 0 stays 0 and is pale, index 1 turns -2
                // and is dark, and every width is 1.
                if (lastPath[i] == -1)
                    lastPath[i] = path[i];

                else if (lastPath[i] >= 0 && lastPath[i] != path[i])
                    lastPath[i] = -2;

                maxForIndex[i] = Math.Max(maxForIndex[i], path[i].Digits());
            }
        }

        // Scanning from the deepest index, top is the deepest varying index and bottom the next
        // varying index above it.
        int top = -1, bottom = -1;

        for (int i = lastPath.Length - 1; i >= 0; i--)
        {
            if (lastPath[i] == -2)
            {
                if (top < 0) top = i;
                else if (bottom < 0) bottom = i;
            }
        }

        // With no varying index, top is the last index and bottom the one before it, or 0.
        if (top < 0) top = lastPath.Length - 1;
        if (bottom < 0) bottom = Math.Max(0, top - 1);

        int lastMajor = 12;
        int lastMinor = 9;

        // Starts by comparing with the first path itself, so the first branch always counts as
        // equal at bottom and takes family 12, shade 9.
        Path last = tree.Paths[0];

        for (int i = 0; i < tree.PathCount; i++)
        {
            Path path = tree.Paths[i];

            List<bool> dark = [true];
            List<string> fragments = ["{"];

            // A change at bottom means a new colour group after the previous path, so the family
            // steps down and wraps from 1 back to 12. The shade resets to 9.
            if (!PathsEqualAt(path, last, bottom))
            {
                lastMajor--;
                if (lastMajor < 1) lastMajor = 12;
                lastMinor = 9;
            }
            else if (!PathsEqualAt(path, last, top))
                lastMinor--;

            // Example: with top 1 and bottom 0 for the three paths above, the family stays 12 and
            // the shades run 9, 8, 7. Clip keeps the shade at 2 or more after long runs.
            Color colour = OpenColor.Create((OpenColor.Family) lastMajor, lastMinor.Clip(2, 9));

            // Each index adds a fragment padded to its width. A ';' separator is dark when either
            // neighbour is dark. An index the path lacks is filled with pale '·' characters of the
            // same width, so shorter paths line up with longer ones. The braces are always dark.
            bool lastFragmentDark = false;
            for (int j = 0; j < longestPath; j++)
            {
                string fragment;
                bool fragmentDark = lastPath[j] < 0;

                if (j < path.Length)
                {
                    if (j > 0)
                    {
                        fragments.Add(";");
                        dark.Add(fragmentDark | lastFragmentDark);
                    }
                    fragment = path[j].ToString().PadLeft(maxForIndex[j]);
                }
                else
                {
                    if (j > 0)
                    {
                        fragmentDark = false;
                        fragments.Add("·");
                        dark.Add(fragmentDark);
                    }
                    fragment = new('·', maxForIndex[j]);
                }

                fragments.Add(fragment);
                dark.Add(fragmentDark);

                lastFragmentDark = fragmentDark;
            }

            fragments.Add("}");
            dark.Add(true);

            marshal.Add(new DarkText(font, fragments, dark)
            {
                Colour = colour
            });

            last = path;
        }

        return marshal;
    }

    /// <summary>
    /// One item count per branch, always dark.
    /// </summary>
    private static DarkTextList TreeItemsToDarkText(ITree tree, Font font)
    {
        DarkTextList marshal = new(tree.PathCount);
        for (int i = 0; i < tree.PathCount; i++)
        {
            var items = tree.Twigs[i].LeafCount;
            marshal.Add(new DarkText(font, items.ToString(), true));
        }

        return marshal;
    }

    /// <summary>
    /// Returns null when the whole tree has no metas, which makes the column absent; otherwise
    /// per-branch counts, pale where zero.
    /// </summary>
    private static DarkTextList TreeMetasToDarkText(ITree tree, Font font)
    {
        if (tree.MetaCount == 0)
            return null!;

        DarkTextList marshal = new(tree.PathCount);
        for (int i = 0; i < tree.PathCount; i++)
        {
            var items = tree.Twigs[i].MetaCount;
            marshal.Add(new DarkText(font, items.ToString(), items > 0));
        }

        return marshal;
    }

    /// <summary>
    /// Returns null when the whole tree has no nulls, which makes the column absent; otherwise
    /// per-branch counts, pale where zero.
    /// </summary>
    private static DarkTextList TreeNullsToDarkText(ITree tree, Font font)
    {
        if (tree.NullCount == 0)
            return null!;

        DarkTextList marshal = new(tree.PathCount);
        for (int i = 0; i < tree.PathCount; i++)
        {
            var items = tree.Twigs[i].NullCount;
            marshal.Add(new DarkText(font, items.ToString(), items > 0));
        }

        return marshal;
    }

    private void DrawDiagram(Context context, Shade shade, ITree tree, bool full)
    {
        // Built once per state: each branch appends at most 30 nodes, each taking the next colour
        // of a gradient remapped across the capped total, so the colours span the gradient over
        // all branches. Example: branches of 10 and 40 leaves give a total of 40 and a range of 0
        // to 39.
        if (_diagramRoot is null)
        {
            _diagramRoot = VisualTreeNode.Root;

            var totalItemCount = 0;
            foreach (var twig in tree.AllTwigs)
                totalItemCount += Math.Min(30, twig.LeafCount);

            var gradient = (Owner.DisplayGradient ?? StandardGradients.HappyHappy).Remap(0, Math.Max(1, totalItemCount - 1));
            var colourCount = 0;

            for (int i = 0; i < tree.PathCount; i++)
            {
                var path = tree.Paths[i];
                var twig = tree.Twigs[i];

                for (int j = 0; j < Math.Min(30, twig.ItemCount); j++)
                {
                    var colour = gradient.ColourAt(colourCount++);
                    _diagramRoot.Append(path, colour);
                }
            }

            // Offsetting the stored frame by one makes it differ from the current frame, so
            // LayoutDiagram lays out the new root.
            _mostRecentDiagramFrame = _scrollFrame.Move(1, 1);
        }

        LayoutDiagram();

        // Styling is refreshed on every draw from the shade and zoom. Widths and text size scale
        // with inverse zoom so they keep a constant size on screen. Fruits and labels are drawn
        // only in the full diagram.
        _styling.Background = shade.Apex;
        _styling.TextColour = shade.Apex;
        _styling.LabelColour = shade.Edge;
        _styling.BranchColour = shade.Edge;
        _styling.DrawFruits = full;
        _styling.DrawLabels = full;
        _styling.DrawLayers = false;
        _styling.LayerWidth = context.ZoomInverse;
        _styling.TextSize = 8 * context.ZoomInverse;
        _styling.TwigWidth = 2 * context.ZoomInverse;
        _styling.BranchWidth = 4 * context.ZoomInverse;

        _diagramRoot.Draw(context.Graphics, _styling);
    }

    /// <summary>
    /// The root sits at the bottom centre of the frame and the apex at 0.7 of its height. Reach is
    /// the apex's smaller distance to the frame's top or left edge, less 10. Example: a 200 by 100
    /// frame at the origin puts the apex at (100, 70) and gives reach min(70, 100) - 10 = 60, with
    /// 15 and 60 passed to Layout.
    /// </summary>
    private void LayoutDiagram()
    {
        if (_scrollFrame.Equals(_mostRecentDiagramFrame))
            return;

        _mostRecentDiagramFrame = _scrollFrame;

        var rootPoint = _scrollFrame.PointAt(0.5f, 1f);
        var apexPoint = _scrollFrame.PointAt(0.5f, 0.7f);
        var reach = Math.Min(apexPoint.Y - _scrollFrame.Y, apexPoint.X - _scrollFrame.X);
        reach -= 10;

        _diagramRoot!.Layout(rootPoint, apexPoint, 0.25f * reach, reach);
    }

    /// <summary>
    /// Texts run down a column and go on at the top of the next column to the right once the frame
    /// bottom is reached. The gap between columns leaves room for the colour bar and the arrow that
    /// links one column to the next.
    /// </summary>
    private void LayoutPathList(DarkTextList paths)
    {
        // Margin pads the top and bottom, bar leaves room for the colour strip left of the first
        // column, and gap separates columns.
        const float margin = 4f, bar = 10f, gap = 24f;
        float top = _scrollFrame.Top + margin;
        // Horizontal scrolling shifts every column by moving the starting left edge.
        float left = _scrollFrame.Left + bar - Owner.ScrollHorizontal;
        float x = left, y = top, columnWidth = 0f;

        for (int i = 0; i < paths.Count; i++)
        {
            var size = paths[i].Size;
            // The y > top test keeps at least one row in each column, even a row taller than the
            // frame.
            if (y > top && y + size.Height > _scrollFrame.Bottom - margin)
            {
                x += columnWidth + gap;
                y = top;
                columnWidth = 0f;
            }

            paths[i].Bounds = new RectangleF(x, y, size.Width, size.Height);
            columnWidth = Math.Max(columnWidth, size.Width);
            y += size.Height;
        }

        // Width spans from the first column to the end of the last, plus bar and margin. Height
        // equals the frame, so the list never scrolls vertically.
        _content = new SizeF(x + columnWidth - left + bar + margin, _scrollFrame.Height);
    }

    /// <summary>
    /// The count columns sit against the right edge, each as wide as its widest text or header; a
    /// column without texts gets no width. The path column takes what is left. Rows scroll
    /// vertically together.
    /// </summary>
    private void LayoutTopology(DarkTextColumn pathColumn, DarkTextColumn itemColumn, DarkTextColumn nullColumn, DarkTextColumn metaColumn, Font font)
    {
        const float padding = 8f;
        DarkTextColumn[] countColumns = [itemColumn, nullColumn, metaColumn];

        float right = _scrollFrame.Right;
        // Columns are placed right to left (metas, nulls, items), each taking its width off the
        // remaining right edge.
        for (int c = countColumns.Length - 1; c >= 0; c--)
        {
            var column = countColumns[c];
            float width = column.Text is null ? 0f : Math.Max(column.Text.MaximumWidth, font.MeasureString(column.Header).Width) + padding;
            column.Bounds = RectangleF.FromSides(right - width, _scrollFrame.Top, right, _scrollFrame.Bottom);
            right -= width;
        }
        pathColumn.Bounds = RectangleF.FromSides(_scrollFrame.Left, _scrollFrame.Top, right, _scrollFrame.Bottom);

        var paths = pathColumn.Text;
        // Rows start 2 units below the frame top, moved up by the vertical scroll.
        float y = _scrollFrame.Top + 2 - Owner.ScrollVertical;
        for (int i = 0; i < paths.Count; i++)
        {
            var height = paths[i].Size.Height;
            // The 12-unit inset leaves room for the 8-unit colour strip drawn 9 units left of the
            // text.
            paths[i].Bounds = new RectangleF(pathColumn.Bounds.Left + 12, y, paths[i].Size.Width, height);

            // Count texts share the path row's y and height and are right-aligned half a padding
            // inside their column.
            foreach (var column in countColumns)
                if (column.Text is not null && i < column.Text.Count)
                {
                    var text = column.Text[i];
                    text.Bounds = new RectangleF(column.Bounds.Right - padding / 2 - text.Size.Width, y, text.Size.Width, height);
                }

            y += height;
        }

        // Height covers all rows plus 2 units above and below; width equals the frame, so the
        // table never scrolls sideways.
        _content = new SizeF(_scrollFrame.Width, paths.TotalHeight + 4);
    }

    private void DrawTopologyColumns(Context context, Shade shade, Font font, DarkTextColumn pathColumn, DarkTextColumn itemColumn, DarkTextColumn nullColumn, DarkTextColumn metaColumn)
    {
        var dark = shade.Text;
        var light = dark.WithA(0.3F);

        foreach (var column in new[] { pathColumn, itemColumn, nullColumn, metaColumn })
        {
            if (column.Text is null)
                continue;

            foreach (var text in column.Text.Texts)
            {
                // Rows outside the scroll frame are not drawn.
                var bounds = text.Bounds;
                if (bounds.Bottom < _scrollFrame.Top || bounds.Top > _scrollFrame.Bottom)
                    continue;

                // The path column draws the colour strip in the 12-unit inset left by
                // LayoutTopology.
                if (text.Colour.HasValue)
                    context.Graphics.FillRectangle(text.Colour.Value, new RectangleF(bounds.Left - 9, bounds.Top, 8, bounds.Height));

                text.Draw(context.Graphics, font, dark, light);
            }
        }
    }

    /// <summary>
    /// A text split into a dark and a pale layer of equal length, both drawn at the same point;
    /// spaces in each layer hold the places of the other's characters.
    /// </summary>
    private sealed class DarkText
    {
        public readonly SizeF Size;
        public readonly string? Dark;
        public readonly string? Pale;

        /// <summary>
        /// The whole text goes into a single layer.
        /// </summary>
        public DarkText(Font font, string text, bool dark)
        {
            Size = font.MeasureString(text);
            Dark = dark ? text : null;
            Pale = dark ? null : text;
        }

        /// <summary>
        /// Example: fragments "{", "0", ";", "1", "}" with dark flags true, false, true, true, true
        /// give a dark layer "{ ;1}" and a pale layer " 0   ".
        /// </summary>
        public DarkText(Font font, List<string> fragments, List<bool> dark)
        {
            var dh = new System.Text.StringBuilder();
            var ph = new System.Text.StringBuilder();
            for (int i = 0; i < fragments.Count; i++)
            {
                if (dark[i])
                {
                    dh.Append(fragments[i]);
                    ph.Append(' ', fragments[i].Length);
                }
                else
                {
                    dh.Append(' ', fragments[i].Length);
                    ph.Append(fragments[i]);
                }
            }

            Dark = dh.ToString();
            Pale = ph.ToString();
            // Size is measured from the dark layer, which has the full length.
            Size = font.MeasureString(Dark);
            // Layers holding only spaces are dropped so Draw skips them.
            if (string.IsNullOrWhiteSpace(Dark)) Dark = null;
            if (string.IsNullOrWhiteSpace(Pale)) Pale = null;
        }

        public Color? Colour { get; set; }
        public RectangleF Bounds { get; set; }

        public void Draw(Graphics graphics, Font font, Color dark, Color pale)
        {
            var bounds = Bounds;
            var location = bounds.Location;

            if (Dark != null)
                graphics.DrawText(font, dark, location, Dark);

            if (Pale != null)
                graphics.DrawText(font, pale, location, Pale);
        }
    }

    private sealed partial class DarkTextList
    {
        private readonly List<DarkText> _texts;

        /// <summary>
        /// Capacity is clipped to 1 through 1,000,000, so a tree with no paths still gets a valid
        /// list.
        /// </summary>
        public DarkTextList(int capacity = 4)
        {
            _texts = new(capacity.Clip(1, 1000000));
            MaximumWidth = 0;
            TotalHeight = 0;
        }

        public float MaximumWidth { get; private set; }

        public float TotalHeight { get; private set; }

        public int Count => _texts.Count;

        public DarkText this[int index] => _texts[index];

        /// <summary>
        /// Keeps MaximumWidth and TotalHeight current for the column widths and the topology
        /// content height.
        /// </summary>
        public void Add(DarkText text)
        {
            _texts.Add(text);
            MaximumWidth = Math.Max(MaximumWidth, text.Size.Width);
            TotalHeight += text.Size.Height;
        }

        public IEnumerable<DarkText> Texts
        {
            get
            {
                for (int i = 0; i < _texts.Count; i++)
                    yield return _texts[i];
            }
        }
    }

    /// <summary>
    /// Pairs a header with a possibly null text list; Bounds is set by LayoutTopology and read when
    /// drawing and framing.
    /// </summary>
    private sealed class DarkTextColumn(string header, DarkTextList text)
    {
        public DarkTextList Text { get; } = text;

        public string Header { get; set; } = header;

        public RectangleF Bounds { get; set; }
    }
}
