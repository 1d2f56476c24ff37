/*
 * Keeps an ordered mix of tab groups and tab labels for one strip of tabs, passes on the name
 * changes of the labels it holds, and paints them. A label's handler is attached in Add and
 * detached in Clear, so emptying the layout through Clear is what stops old labels from raising
 * this layout's NameChanged. DrawLabelsAndGroups paints every group first and then every label,
 * refreshing each label's localised name just before it is drawn. DrawActiveTabShape is separate
 * and outlines the active label joined to the content area below it, using the paths that
 * ShapePaths builds. Shrinkage and elevation are animated values that are read through the drawing
 * context on each draw.
 */
#region Using directives

using System;
using System.Collections.Generic;

using Eto.Drawing;

using Grasshopper.Extensions;
using Grasshopper.Localisation;
using Grasshopper.UI.Animation;

using Rhino;

#endregion

namespace Grasshopper.UI.TabbedPanel
{
    /// <summary>
    /// Holds a list of elements to be laid out horizontally within a tab in a tab panel.
    /// </summary>
    public sealed class TabLayout
    {
        /// <summary>
        /// Backing store for the list of objects.
        /// </summary>
        private readonly List<object> _list = new List<object>();

        /// <summary>
        /// Internal event called whenever the name is changed.
        /// </summary>
        internal event EventHandler NameChanged;

        #region Public properties

        public bool IsEmpty => _list.Count == 0;

        #endregion

        #region Public methods

        /// <summary>
        /// Detaches this layout's handler from each label before emptying the list, so a label that
        /// outlives the layout no longer reaches this layout's NameChanged.
        /// </summary>
        public void Clear()
        {
            foreach (var element in _list)
                if (element is TabLabel label)
                {
                    label.NameChanged -= LabelNameChangedHandler;
                }

            _list.Clear();
        }

        public void Add(TabGroup group)
        {
            // Null groups are ignored without error, and the same group can be added more than
            // once.
            if (group != null) _list.Add(group);
        }

        public void Add(TabLabel label)
        {
            if (label != null)
            {
                _list.Add(label);
                // Adding the same label twice subscribes twice, so each of its name changes would
                // be forwarded twice; Clear then also unsubscribes twice, once for each entry.
                label.NameChanged += LabelNameChangedHandler;
            }
        }

        private void LabelNameChangedHandler(object sender, EventArgs e)
        {
            // Forwards with the label as sender, not this layout, so listeners can tell which
            // label was renamed.
            NameChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Yields groups and labels mixed together in the order they were added.
        /// </summary>
        public IEnumerable<object> Elements
        {
            get { for (var i = 0; i < _list.Count; i++) yield return _list[i]; }
        }

        public IEnumerable<TabGroup> Groups
        {
            get
            {
                for (var i = 0; i < _list.Count; i++)
                    if (_list[i] is TabGroup item)
                        yield return item;
            }
        }

        public IEnumerable<TabLabel> Labels
        {
            get
            {
                for (var i = 0; i < _list.Count; i++)
                    if (_list[i] is TabLabel item)
                        yield return item;
            }
        }

        #region Drawing methods

        /// <summary>
        /// Draws onto a graphics object the bounds corresponding to all tab labels and groups.
        /// </summary>
        public void DrawLabelsAndGroups(Context context)
        {
            // Groups are drawn before labels, so label text is painted over any group shape it
            // overlaps.
            foreach (var group in Groups) DrawTabGroup(context, group);

            var language = Settings.PrimaryUiLanguage;

            foreach (var tab in Labels)
            {
                // UpdateLocalisedName returns at once when the language has not changed, so
                // calling it on every draw only starts a translation after the UI language setting
                // changes.
                tab.UpdateLocalisedName(language);
                DrawTabLabel(context, tab);
            }
        }

        private void DrawTabGroup(Context context, TabGroup group)
        {
            // The group rectangle is adjusted by -2 on every side and then scaled by the animated
            // shrinkage.
            var bounds = group.Bounds.AdjustSides(-2f);
            
            var shrinkage = context.Animate(group.Shrinkage);
            // Below 0.01 the group would be almost invisible, so nothing is drawn and no path or
            // font is created.
            if (shrinkage < 0.01) return; // fail fast..!
            
            bounds = bounds.Scale(shrinkage);

            using (var shape = bounds.ToRoundedRectangle(bounds.Height))
            {
                var count = group.Count.ToString();
                var font = StandardFonts.Sans(FontSize.Normal, FontStyle.Bold);
                // The font scales with the shrinkage, so the count text shrinks with its box; for
                // example, at shrinkage 0.5 the bold font is drawn at half its normal size.
                font = font.Resize(font.Size * shrinkage);

                var location = bounds.Center.Move(0f, -1f);
                context.Graphics.FillPath(SystemColors.Control.MoveTo(SystemColors.ControlText, 0.2f),
                    shape);
                // The text is the number of tabs currently in the group.
                context.Graphics.DrawCenteredText(location, font, SystemColors.Control, count);
            }
        }

        private void DrawTabLabel(Context context, TabLabel label)
        {
            var elevation = context.Animate(label.Elevation); // for animation with the vertical motion of the label
            var shrinkage = context.Animate(label.Shrinkage); // for horizontal albeit smooth thin out of the label
            // A label whose shrinkage has run down toward 0 (it was made invisible) is skipped
            // entirely.
            if (shrinkage < 0.01) return; // fail fast..!

            var font = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
            font = font.Resize(font.Size * shrinkage);

            var location = label.Bounds.Center.Move(0f, 1f);
            // Elevation runs between 0 and 1, so a raised label's text moves up by as much as 2
            // units; at elevation 0.5 it is lifted by 1.
            location.Y -= elevation * 2f;
            
            context.Graphics.DrawCenteredText(location, font, SystemColors.ControlText, label.DisplayName);
        }

        public void DrawActiveTabShape(Context context, TabLabel tab, RectangleF content)
        {
            // Fills the outline with Control, paints the bar (when one was made) in the chapter
            // colour or in ControlText when the chapter has none, then strokes the edge path and
            // disposes all the paths.
            ShapePaths(tab.Bounds, content, out var bar, out var edge, out var shape);

            var colour = tab.Chapter.Colour ?? SystemColors.ControlText;

            context.Graphics.FillPath(SystemColors.Control, shape);
            if (bar != null) context.Graphics.FillPath(colour, bar);
            context.Graphics.DrawPath(SystemColors.ControlText, edge);

            bar?.Dispose();
            shape.Dispose();
            edge?.Dispose();
        }

        private static void ShapePaths(RectangleF label, RectangleF content, out GraphicsPath bar, out GraphicsPath edge,
            out GraphicsPath shape)
        {
            // Clamps the radius to between 0 and half the tab height, so the two top arcs of the
            // label cannot overlap.
            var radius = Layout.TabRadius.Clip(0, Layout.TabHeight / 2);
            // Traces the outline from the content's top-left along its top edge, up the label's
            // left side, across its top, down its right side, along the content top to the right,
            // then around the content's right, bottom and left sides.
            var vertices = new[]
            {
                content.TopLeft,
                label.BottomLeft.Move(-radius, 0f),
                label.BottomLeft,
                label.BottomLeft.Move(0f, -radius),
                label.TopLeft.Move(0f, radius),
                label.TopLeft.Move(radius, 0f),
                label.TopRight.Move(-radius, 0f),
                label.TopRight.Move(0f, radius),
                label.BottomRight.Move(0f, -radius),
                label.BottomRight,
                label.BottomRight.Move(radius, 0f),
                content.TopRight,
                content.BottomRight,
                content.BottomLeft
            };

            bar = label.RoundedTopPath(new CornerRadii(radius, 0f, radius, 0f), Layout.TabColour);

            shape = new GraphicsPath();

            // A curved foot into the label is drawn only when the content's left edge lies at or
            // left of the point one radius before the label's bottom-left corner; otherwise the
            // label is too close to that edge and one straight line runs from the content's
            // top-left to the label's left side.
            if (vertices[0].X <= vertices[1].X)
            {
                shape.AddLine(
                    vertices[0],
                    vertices[1]);
                shape.AddArc(ArcF.CreateTangent(
                    vertices[1],
                    vertices[3],
                    new SizeF(1f, 0f)));
                shape.AddLine(
                    vertices[3],
                    vertices[4]);
            }
            else
            {
                shape.AddLine(
                    vertices[0],
                    vertices[4]);
            }

            // With a radius of 0 the top corners are square, so the arcs are skipped and the
            // straight lines meet at the corners.
            if (radius > 0)
                shape.AddArc(ArcF.CreateTangent(
                    vertices[4],
                    vertices[5],
                    new SizeF(0f, -1f)));

            shape.AddLine(
                vertices[5],
                vertices[6]);

            if (radius > 0)
                shape.AddArc(ArcF.CreateTangent(
                    vertices[6],
                    vertices[7],
                    new SizeF(1f, 0f)));

            // Mirrors the left side: a curved foot is drawn only when there is room of at least
            // one radius between the label's right edge and the content's right edge.
            if (vertices[10].X <= vertices[11].X)
            {
                shape.AddLine(
                    vertices[7],
                    vertices[8]);
                shape.AddArc(ArcF.CreateTangent(
                    vertices[8],
                    vertices[10],
                    new SizeF(0f, 1f)));
                shape.AddLine(
                    vertices[10],
                    vertices[11]);
            }
            else
            {
                shape.AddLine(
                    vertices[7],
                    vertices[11]);
            }

            // The edge is copied before the content's right, bottom and left sides are added, so
            // the stroke covers only the label and the content's top edge, while the shape is
            // closed around the whole content area for filling.
            edge = (GraphicsPath)shape.Clone();

            shape.AddLines(
                vertices[11],
                vertices[12],
                vertices[13],
                vertices[0]);
        }

        #endregion

        #endregion
    }
}
