/*
 * Holds the tab strip's groups and labels mixed in insertion order and paints them: groups as
 * filled pills showing their label count, labels as centred text scaled by shrinkage and lifted by
 * elevation. Each label's NameChanged is forwarded as this layout's own event. It also builds and
 * paints the outline that joins the active tab to the content area beneath it.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Localisation;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.TabbedPanel
{
    public sealed class TabLayout
    {
        internal event EventHandler NameChanged;
        public bool IsEmpty => _list.Count == 0;
        public void Clear()
        {
            // Unsubscribing before clearing stops removed labels from still raising this layout's
            // NameChanged.
            foreach (object o in _list) { if (o is TabLabel l) l.NameChanged -= LabelNameChangedHandler; }
            _list.Clear();
        }
        public void Add(TabGroup group) { if (group != null) _list.Add(group); }
        public void Add(TabLabel label)
        {
            if (label != null)
            {
                _list.Add(label);
                label.NameChanged += LabelNameChangedHandler;
            }
        }
        private void LabelNameChangedHandler(object sender, EventArgs e)
        {
            NameChanged?.Invoke(sender, e);
        }
        private readonly List<object> _list = [];
        public IEnumerable<object> Elements
        {
            get { for (int i = 0; i < _list.Count; ++i) yield return _list[i]; }
        }
        public IEnumerable<TabGroup> Groups
        {
            get { for (int i = 0; i < _list.Count; ++i) if (_list[i] is TabGroup r) yield return r; }
        }
        public IEnumerable<TabLabel> Labels
        {
            get { for (int i = 0; i < _list.Count; ++i) if (_list[i] is TabLabel l) yield return l; }
        }
        public void DrawLabelsAndGroups(Context context)
        {
            foreach (var o in Groups) DrawTabGroup(context, o);
            Language lang = Settings.PrimaryUiLanguage;
            // Refreshing the localised name on each draw picks up a change of UI language;
            // UpdateLocalisedName returns early when the language is unchanged.
            foreach (var o in Labels) { o.UpdateLocalisedName(lang); DrawTabLabel(context, o); }
        }
        private void DrawTabGroup(Context context, TabGroup group)
        {
            var bounds = group.Bounds.AdjustSides(-2);
            float shrinkage = context.Animate(group.Shrinkage);
            // Below 0.01 the group is nearly collapsed and is not drawn; otherwise the pill and
            // its count font both scale with shrinkage.
            if (shrinkage < 0.01) return;
            bounds = bounds.Scale(shrinkage);
            using GraphicsPath path = bounds.ToRoundedRectangle(bounds.Height);
            string num = group.Count.ToString();
            Font f = StandardFonts.Sans(FontSize.Normal, FontStyle.Bold);
            f = f.Resize(f.Size * shrinkage);
            PointF center = bounds.Center.Move(0, -1);
            context.Graphics.FillPath(SystemColors.Control.MoveTo(SystemColors.ControlText, 0.2F, true), path);
            context.Graphics.DrawCenteredText(center, f, SystemColors.Control, num);
        }
        private void DrawTabLabel(Context context, TabLabel label)
        {
            float elevation = context.Animate(label.Elevation);
            float shrinkage = context.Animate(label.Shrinkage);
            if (shrinkage < 0.01) return;
            Font font = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
            font = font.Resize(font.Size * shrinkage);
            PointF point = label.Bounds.Center.Move(0, +1);
            // Text sits 1 below centre and rises 2 per unit of elevation: at 0.5 it moves 1 up and
            // sits exactly centred.
            point.Y -= elevation * 2;
            context.Graphics.DrawCenteredText(point, font, SystemColors.ControlText, label.DisplayName);
        }
        public void DrawActiveTabShape(Context context, TabLabel tab, RectangleF content)
        {
            ShapePaths(tab.Bounds, content, out GraphicsPath bar, out GraphicsPath edge, out GraphicsPath shape);
            Color col = tab.Chapter.Colour ?? SystemColors.ControlText;
            context.Graphics.FillPath(OsColours.WindowBackground, shape);
            if (bar != null) context.Graphics.FillPath(col, bar);
            context.Graphics.DrawPath(SystemColors.ControlText, edge);
            // The three paths are created by ShapePaths and disposed here; bar may be null.
            bar?.Dispose(); shape?.Dispose(); edge?.Dispose();
        }
        /// <summary>
        /// Builds one outline. It starts at the content's top-left and flares out to the label's
        /// bottom-left. It then runs up, across and down the label with arcs of the clipped radius,
        /// flares back to the content's top-right and closes around the content.
        /// </summary>
        private static void ShapePaths(RectangleF label, RectangleF content, out GraphicsPath bar, out GraphicsPath edge, out GraphicsPath shape)
        {
            int radius = Layout.TabRadius.Clip(0, Layout.TabHeight / 2);
            PointF[] left = [content.TopLeft, label.BottomLeft.Move(-radius, 0), label.BottomLeft, label.BottomLeft.Move(0, -radius),
                             label.TopLeft.Move(0,radius), label.TopLeft.Move(radius,0), label.TopRight.Move(-radius,0), label.TopRight.Move(0,radius),
                             label.BottomRight.Move(0,-radius), label.BottomRight, label.BottomRight.Move(radius,0), content.TopRight, content.BottomRight, content.BottomLeft
                            ];
            bar = label.RoundedTopPath(new(radius, 0, radius, 0), Layout.TabColour);
            shape = new GraphicsPath();
            // The left flare is drawn only when the content starts at least radius left of the
            // label; for example, content left 0, label left 3 and radius 4 give left[1].X = -1,
            // so a straight line to the label side is used instead.
            if (left[0].X <= left[1].X)
            {
                shape.AddLine(left[0], left[1]);
                shape.AddArc(ArcF.CreateTangent(left[1], left[3], new SizeF(1, 0)));
                shape.AddLine(left[3], left[4]);
            }
            else shape.AddLine(left[0], left[4]);
            if (radius > 0) shape.AddArc(ArcF.CreateTangent(left[4], left[5], new SizeF(0, -1)));
            shape.AddLine(left[5], left[6]);
            if (radius > 0) shape.AddArc(ArcF.CreateTangent(left[6], left[7], new SizeF(1, 0)));
            // The same test on the right: the flare needs the content's right edge to lie at least
            // radius past the label's.
            if (left[10].X <= left[11].X)
            {
                shape.AddLine(left[7], left[8]);
                shape.AddArc(ArcF.CreateTangent(left[8], left[10], new SizeF(0, 1)));
                shape.AddLine(left[10], left[11]);
            }
            else shape.AddLine(left[7], left[11]);
            // Cloned before the content's sides and bottom are added, so the stroked edge runs
            // from the content's top-left over the tab to its top-right, while the filled shape is
            // closed.
            edge = (GraphicsPath)shape.Clone();
            shape.AddLines(left[11], left[12], left[13], left[0]);
        }
    }
}
