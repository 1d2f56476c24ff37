/*
 * Shows a documentation index in a control that has its own scrolling and no canvas pan or zoom,
 * turning mouse input into index operations. A primary-button press picks a row. A
 * secondary-button drag pans by setting the scroll offset from the offset at press time plus the
 * vertical drag distance, and the wheel adds 50 per unit of delta. Each draw syncs the index
 * bounds to the control size before painting. Selection changes repaint the control and are
 * re-raised as this control's own event, and the remaining members pass straight through to the
 * index.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DocumentationPlatform;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Rhino.Geometry;

namespace Grasshopper.Documentation
{
    internal sealed class ContentListControl : FlexControl
    {
        public ContentListControl()
        {
            AllowPan = false;
            AllowZoom = false;
            Draw += DrawHandler;
            MouseDown += MouseDownHandler;
            MouseMove += MouseMoveHandler;
            MouseUp += MouseUpHandler;
            MouseWheel += MouseWheelHandler;
            // Repaints whenever the index reports a selection change, including changes made
            // through Show, Undo or Redo.
            _content.SelectionChanged += (_, __) => Invalidate();
            _content.SelectionChanged += (_, args) => SelectionChanged?.Invoke(this, args);
        }
        public event EventHandler SelectionChanged;

        private readonly ContentList _content = new ContentList();

        private Mode _mode = Mode.None;
        /// <summary>
        /// Press location and the clamped offset at press time, used as the fixed origin of a pan.
        /// </summary>
        private (PointF, float) _down;

        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            // Stores the clamped offset rather than the raw one, so a pan starts from where the
            // content actually appears.
            _down = (e.Location, _content.OffsetWithinContext(null));
            if (e.Buttons == MouseButtons.Primary)//select
            {
                MouseDownPrimaryHandler(e);
            }
            else if (e.Buttons == MouseButtons.Alternate)//pan
            {
                MouseDownSecondaryHandler(e);
            }
        }

        private void MouseDownPrimaryHandler(MouseEventArgs e)
        {
            // Repaints only when Pick reports a hit.
            if (_content.Pick(e.Location, this.SelectionMode()))
                Invalidate();
        }

        private void MouseDownSecondaryHandler(MouseEventArgs e)
        {
            // Panning starts on the first move, not on the press itself.
            _mode = Mode.BeginPan;
        }

        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            //dragging
            if (e.Buttons == MouseButtons.Alternate)
            {
                //panning
                if (_mode == Mode.BeginPan)
                    _mode = Mode.Panning;
                if (_mode == Mode.Panning)
                {
                    // Measured from the press point, not the previous move, so the offset does not
                    // drift. Example: pressed at y=100 with offset -200, dragging to y=140 sets
                    // the offset to -160.
                    float dy = e.Location.Y - _down.Item1.Y;
                    _content.SetOffsetDirect(_down.Item2 + dy);
                    Invalidate();
                }
            }
        }

        private void MouseUpHandler(object sender, MouseEventArgs e)
        {
            //stop dragging
            if (e.Buttons == MouseButtons.Alternate)
            {
                // Releasing the secondary button ends any pan.
                _mode = Mode.None;
                return;
            }
        }

        private void MouseWheelHandler(object sender, MouseEventArgs e)
        {
            // Starts from the raw animated offset, which is not clamped. Clamping happens when the
            // index reads the offset for layout.
            var offset = _content.Offset.Evaluate(DateTime.UtcNow);
            _content.SetOffsetDirect(offset + 50.0f * e.Delta.Height);
            Invalidate();
        }

        private void DrawHandler(object sender, Grasshopper.UI.Flex.ControlDrawEventArgs e)
        {
            // The index uses the control's local coordinates, with its origin at the top-left
            // corner.
            var bounds = new RectangleF(0, 0, Width, Height);
            if (_content.Bounds != bounds)
                _content.Bounds = bounds;
            _content.Draw(e.Graphics.ControlContext);
        }

        enum Mode
        {
            None,
            BeginPan,
            Panning
        }

        public Content SelectedCustom => _content.SelectedCustom;
        public IEnumerable<Topic> SelectedTopics => _content.SelectedTopics;
        public IEnumerable<Spec> SelectedSpecs => _content.SelectedSpecs;
        public IEnumerable<Term> SelectedTerms => _content.SelectedTerms;
        public int SelectedCount => _content.SelectedCount;
        internal int InterestingSelectedCount => _content.InterestingSelectedCount;
        internal int ImportantSelectedCount => _content.ImportantSelectedCount;

        public void TagImportant(bool state)
        {
            _content.TagImportant(state);
        }

        public void TagInteresting(bool state)
        {
            _content.TagInteresting(state);
        }

        public void ShowCustom(Content customContent)
        {
            _content.SelectCustom(customContent);
        }
        public void Show(Term term)
        {
            _content.Show(term);
        }
        public void Show(Spec spec)
        {
            _content.Show(spec);
        }
        public void Show(Topic topic)
        {
            _content.Show(topic);
        }

        public bool CanUndo => _content.CanUndo;
        public bool CanRedo => _content.CanRedo;
        public void Undo()
        {
            _content.Undo();
        }
        public void Redo()
        {
            _content.Redo();
        }
    }
}
