/*
 * Shows a vertical list of category toggles, each drawn as a rounded frame with an icon and a
 * label, and lets the user flip the selection of categories marked Selectable. The options are
 * split once into parallel arrays of categories and selection flags. Every paint recomputes the
 * frames for the current size, and the mouse handlers hit-test against the frames from the last
 * paint. Mouse motion gives each frame's outline animation a target of 1 or 0, and painting reads
 * the animated value to fade outlines in and out.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Flex;
using Grasshopper.Extensions;
using Grasshopper.UI.Tooltip;

namespace Grasshopper.UI.ContentBrowser
{
    internal sealed class CategoryList : FlexControl
    {
        /// <summary>
        /// _frames and _uxEdges are sized to the category count, so all four arrays share one index
        /// per category. Each outline animation starts finished at 0, so no outline shows until the
        /// mouse moves over a frame.
        /// </summary>
        public CategoryList(Options categories)
        {
            AllowPan = false;
            AllowZoom = false;
            AllowDrop = false;
            BackgroundColor = SystemColors.WindowBackground.MoveTo(SystemColors.ControlText, 0.1f);
            categories.GetArrays(out _categories, out _selected);
            _frames = new Rectangle[_categories.Length];
            _uxEdges = new Animated<Single>[_categories.Length];
            _uxEdges.SetAll(Animators.Finished(0.0f, Duration.Fast, Motion.Linear));
            IdealWidth = ComputeIdealWidth();
            Width = IdealWidth;
            Draw += DrawHandler;
            MouseDown += MouseDownHandler;
            MouseHover += HoverHandler;
            MouseMove += MouseMoveHandler;
            MouseLeave += MouseLeaveHandler;

        }

        public Int32 IdealWidth { get; }

        /// <summary>
        /// The width is the widest label plus a fixed 35 and both paddings. For example, a widest
        /// label measuring 80.3 rounds up to 81, giving 35 + 81 + 5 + 5 = 126. With no categories
        /// the width is 0.
        /// </summary>
        private Int32 ComputeIdealWidth()
        {
            if (_categories.Length == 0) { return 0; }
            Font textFont = SystemFonts.Label();
            Int32 maxTextWidth = 0;
            for (Int32 i = 0; i < _categories.Length; i++)
            {
                SizeF measured = textFont.MeasureString(_categories[i].Nomen.Name);
                maxTextWidth = Math.Max(maxTextWidth, (Int32) Math.Ceiling(measured.Width));
            }
            return 35 + maxTextWidth + LabelPadding + FramePadding;
        }

        public event EventHandler? SelectionChanged;

        #region state, content and animation

        private readonly Option[] _categories;
        private readonly Boolean[] _selected;
        private readonly Rectangle[] _frames;
        private readonly Animated<Single>[] _uxEdges;

        private const Int32 FrameRadius = 3;
        private const Int32 LabelPadding = 5;
        private const Int32 FramePadding = 5;
        private const Int32 FrameHeight = 24;
        private const Int32 IconSize = 20;

        /// <summary>
        /// Yields the categories whose flag is set, in list order, reading the live flags at
        /// enumeration time.
        /// </summary>
        public IEnumerable<Option> SelectedCategories
        {
            get { for (Int32 i = 0; i < _selected.Length; i++) { if (_selected[i]) { yield return _categories[i]; } } }
        }

        /// <summary>
        /// Compares the displayed name exactly and case-sensitively; the first match decides, and
        /// an unknown name gives false.
        /// </summary>
        public Boolean IsSelected(String name)
        {
            for (Int32 i = 0; i < _categories.Length; i++)
                if (String.Equals(_categories[i].Nomen.Name, name, StringComparison.InvariantCulture))
                    return _selected[i];
            return false;
        }

        #endregion

        #region events

        /// <summary>
        /// Only the first frame under the cursor gets a tooltip. A category that can't be toggled
        /// explains why, with the wording chosen by its current flag.
        /// </summary>
        private void HoverHandler(Object sender, MouseHoverEventArgs e)
        {
            for (Int32 i = 0; i < _frames.Length; i++)
            {
                if (_frames[i].Contains(e.ControlPoint))
                {
                    if (_categories[i].Selectable)
                        Frame.Show(_categories[i].Icon, _categories[i].Nomen.Name, _categories[i].Nomen.Info, false, false);
                    else if (_selected[i])
                        Frame.Show(_categories[i].Icon, _categories[i].Nomen.Name, "This category cannot be manually deselected", false, false);
                    else
                        Frame.Show(_categories[i].Icon, _categories[i].Nomen.Name, "This category cannot be manually selected", false, false);
                    return;
                }
            }
        }

        /// <summary>
        /// Toggles only the first selectable frame containing the click, so non-selectable
        /// categories keep the state the options gave them.
        /// </summary>
        private void MouseDownHandler(Object sender, MouseEventArgs e)
        {
            for (Int32 i = 0; i < _uxEdges.Length; i++)
            {
                if (_categories[i].Selectable && _frames[i].Contains(e.Location))
                {
                    _selected[i] = !_selected[i];
                    Invalidate();
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
                    return;
                }
            }
        }

        /// <summary>
        /// Every frame gets a target, not only the hovered one, so a frame the cursor has left
        /// fades back to 0. The repaint lets the animation advance.
        /// </summary>
        private void MouseMoveHandler(Object sender, MouseEventArgs e)
        {
            for (Int32 i = 0; i < _uxEdges.Length; i++)
            {
                if (_categories[i].Selectable && _frames[i].Contains(e.Location))
                    _uxEdges[i] += 1.0f;
                else
                    _uxEdges[i] += 0.0f;
            }
            Invalidate();
        }

        private void MouseLeaveHandler(Object sender, MouseEventArgs e)
        {
            for (Int32 i = 0; i < _uxEdges.Length; i++)
                _uxEdges[i] += 0.0f;
            Invalidate();
        }
        #endregion

        #region layout

        /// <summary>
        /// Layout all the interactive geometry in control space.
        /// </summary>
        private void Layout()
        {
            if (_categories.Length == 0) { return; }

            Int32 id = FrameHeight;
            Int32 ig = FramePadding;
            // Stacks 24-high frames with 5-pixel gaps, centred vertically using integer division.
            // For example, 3 categories in a 200-high control give a total height of 82, a first
            // top of 100 - 41 = 59, and tops at 59, 88 and 117.
            Int32 ch = _frames.Length * id + (_frames.Length - 1) * ig;
            Int32 yf = Height / 2 - ch / 2;
            for (Int32 i = 0; i < _frames.Length; i++)
            {
                Rectangle frame = new Rectangle(FramePadding, yf, Width - FramePadding - FramePadding, id);
                _frames[i] = frame;
                yf += id + ig;
            }
        }

        private void DrawHandler(Object sender, ControlDrawEventArgs e)
        {
            // Layout runs on every paint, so the frames follow resizes without a separate size
            // handler.
            Layout();
            for (Int32 i = 0; i < _categories.Length; i++)
            {
                Single uxEdge = e.Graphics.ControlContext.Animate(_uxEdges[i]);
                DrawCategory(e.Graphics.ControlContext, _categories[i], _frames[i], _selected[i], uxEdge);
            }
        }
        private void DrawCategory(Context context, Option category, RectangleF frame, Boolean selected, Single uxEdge)
        {
            Color background = BackgroundColor;
            Color foreground = background.Contrast(0.3f);

            // A selected category gets a filled rounded frame in the window background, which
            // differs from the control background that the constructor blends 10% toward the text
            // colour. Its label contrast also rises from 0.3 to 0.6.
            if (selected)
            {
                background = SystemColors.WindowBackground;
                foreground = background.Contrast(0.6f);
                using (GraphicsPath path = frame.ToRoundedRectangle(FrameRadius)) { context.Graphics.FillPath(background, path); }
            }

            // The leftmost FrameHeight-wide square holds a 20 by 20 icon centred in it; the rest,
            // adjusted by the label padding, holds the left-aligned name.
            frame.SplitHorizontal(frame.X + FrameHeight, out RectangleF iconBox, out RectangleF textBox);
            iconBox = RectangleF.FromCenter(iconBox.Center, new SizeF(IconSize, IconSize));
            textBox = textBox.AdjustSides(-LabelPadding, 0.0f);

            if (category.Icon != null) { category.Icon.Draw(new IconContext(context, iconBox, background)); }
            context.Graphics.DrawTextInFrame(SystemFonts.Label(), foreground, category.Nomen.Name, textBox, TextAlignment.Left);

            // The outline colour blends from background toward foreground by the animated value;
            // at 0 no outline is drawn.
            if (uxEdge > 0.0f)
            {
                using (GraphicsPath path = frame.ToRoundedRectangle(FrameRadius))
                { context.Graphics.DrawPath(background.MoveTo(foreground, uxEdge), path); }
            }
        }

        #endregion
    }
}
