/*
 * Handles input, tooltips and drawing for a preset picker with two modes chosen by the owner's
 * MultiSelect flag. In single mode, arrow boxes at each end step the selection, and the first
 * selected preset's name is drawn in the name box. In multi mode a layout holds two marker stacks,
 * each with a scroll rail: Stack0 for available presets and Stack1 for the selected ones. Dragging
 * from Stack0 copies a preset into Stack1, and dragging within Stack1 reorders or removes one.
 * Each order change writes the names to the owner, records one undo step per press, expires the
 * owner and starts a solution.
 */
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;
using GrasshopperIO;
using System;

namespace Grasshopper.Parameters.Special
{
    internal sealed class PresetPickerAttributes : UserInputAttributes<PresetPickerObject>
    {
        /// <summary>
        /// Tells what the current mouse capture is doing: dragging one of the two scroll grips, or
        /// dragging a marker.
        /// </summary>
        private enum Mode
        {
            None,
            Scroll0,
            Scroll1,
            Drag
        }

        private Mode _mode;
        private Eto.Drawing.PointF _mouseDown;
        /// <summary>
        /// Scroll modes store the scroll value from press time here, read back through Width. Drag
        /// stores the size from the press point to the marker's location, so the marker keeps the
        /// spot it was grabbed by while it follows the mouse.
        /// </summary>
        private Eto.Drawing.SizeF _mouseOffset;
        private readonly PresetMarkerLayout _layout;
        /// <summary>
        /// Set on each primary press and cleared by the first undo record. One drag therefore adds
        /// at most one undo step, however many reorders it causes.
        /// </summary>
        private bool _recordUndo = true;

        #region ctor

        public PresetPickerAttributes(PresetPickerObject owner)
            : base(owner, 1)
        {
            _layout = new PresetMarkerLayout(owner);
            owner.AvailablePresetsChanged += OwnerChangedHandler;
            owner.SelectedPresetsChanged += OwnerChangedHandler;
        }

        /// <summary>
        /// Runs on changes to both available and selected presets, but rebuilds and redraws only
        /// when the layout no longer matches the owner.
        /// </summary>
        private void OwnerChangedHandler(object sender, EventArgs e)
        {
            if(!_layout.StillValid())
            {
                _layout.Recreate();
                Invalidate();
                Owner.OnDisplayChanged();
            }
        }

        #endregion ctor


        #region Event Handling

        protected override Response HostMouseDown(MouseEventArgs e)
        {
            if(e.Buttons == MouseButtons.Primary)
                _recordUndo = true;

            return Owner.MultiSelect ? MouseDownMulti(e) : MouseDownSingle(e);
        }

        /// <summary>
        /// A press in either arrow box steps the selection; any other press is reported as ignored.
        /// </summary>
        private Response MouseDownSingle(MouseEventArgs e)
        {
            if(PrevBox.Contains(e.Location, 0f))
            {
                Owner.SelectPrev();
                return Response.Handled;
            }

            if(NextBox.Contains(e.Location, 0f))
            {
                Owner.SelectNext();
                return Response.Handled;
            }

            return Response.Ignored;
        }

        private Response MouseDownMulti(MouseEventArgs e)
        {
            _mouseDown = e.Location;

            var layout = _layout;
            if(layout == null)
                return Response.Ignored;

            // A rail of width 1 or less counts as absent and is not hit tested. A press on the
            // rail outside the grip is consumed without scrolling.
            if(layout.Scroll0Rail.Width > 1)
            {
                if(layout.Scroll0Rail.Contains(_mouseDown))
                {
                    if(layout.Scroll0Grip.Contains(_mouseDown))
                    {
                        _mode = Mode.Scroll0;
                        _mouseOffset = new Eto.Drawing.SizeF(Owner.Scroll0, Owner.Scroll0);
                        return Response.Capture;
                    }
                    return Response.Handled;
                }
            }

            if(layout.Scroll1Rail.Width > 1)
            {
                if(layout.Scroll1Rail.Contains(_mouseDown))
                {
                    if(layout.Scroll1Grip.Contains(_mouseDown))
                    {
                        _mode = Mode.Scroll1;
                        _mouseOffset = new Eto.Drawing.SizeF(Owner.Scroll1, Owner.Scroll1);
                        return Response.Capture;
                    }
                    return Response.Handled;
                }
            }

            if(layout.Stack0.Column.Contains(_mouseDown))
            {
                var marker = layout.Stack0.MarkerAt(e.Location);
                if(marker != null)
                {
                    _mode = Mode.Drag;
                    _mouseOffset = e.Location.SizeTo(marker.Bounds.Location);
                    // The available list keeps its own marker. The copy has index -2, so it counts
                    // as outside Stack1, and ContinueDrag inserts it once the mouse enters
                    // Stack1's column.
                    var specimen = new PresetMarker(marker.Preset, -2);
                    layout.Stack1.BeginDrag(specimen, e.Location, _mouseOffset);
                    return Response.Capture;
                }
            }

            if(layout.Stack1.Column.Contains(_mouseDown))
            {
                var marker = layout.Stack1.MarkerAt(e.Location);
                if(marker != null)
                {
                    _mode = Mode.Drag;
                    _mouseOffset = e.Location.SizeTo(marker.Bounds.Location);
                    // Stack1's own marker is dragged, so ContinueDrag moves it, or removes it when
                    // the mouse leaves the column.
                    layout.Stack1.BeginDrag(marker, e.Location, _mouseOffset);
                    return Response.Capture;
                }
            }

            return Response.Ignored;
        }


        protected override Response HostMouseMove(MouseEventArgs e)
        {
            return Owner.MultiSelect ? MouseMoveMulti(e) : Response.Ignored;
        }

        private Response MouseMoveMulti(MouseEventArgs e)
        {
            if(_mode == Mode.Drag)
            {
                // With no dragging marker left in the stack, the drag is abandoned and the capture
                // released.
                if(_layout.Stack1.DraggingMarker == null)
                {
                    _mode = Mode.None;
                    return Response.Release;
                }

                bool changed = _layout.Stack1.ContinueDrag(e.Location, _mouseOffset);
                if(changed)
                {
                    // Recording undo before UserNames changes lets the action capture the previous
                    // names.
                    RecordSelectionUndo();
                    Owner.UserNames = _layout.Stack1.Presets.Convert(m => m.Name);
                    Owner.Expire();
                    Owner.Document?.Solution.Start();
                }
                else
                {
                    // An unchanged order still needs a redraw, because the marker itself has
                    // moved.
                    Owner.OnDisplayChanged();
                }
                return Response.Capture;
            }

            if(_mode == Mode.Scroll0)
            {
                float delta = e.Location.Y - _mouseDown.Y;
                // Mouse travel divided by the grip's free travel gives the scroll change. With a
                // 200-high rail and a 40-high grip, moving 80 down adds 0.5 to the starting value.
                float dy = delta / (_layout.Scroll0Rail.Height - _layout.Scroll0Grip.Height);
                Owner.Scroll0 = _mouseOffset.Width + dy;
                return Response.Capture;
            }

            if(_mode == Mode.Scroll1)
            {
                float delta = e.Location.Y - _mouseDown.Y;
                float dy = delta / (_layout.Scroll1Rail.Height - _layout.Scroll1Grip.Height);
                Owner.Scroll1 = _mouseOffset.Width + dy;
                return Response.Capture;
            }

            // A move in any other mode releases the capture.
            return Response.Release;
        }


        protected override Response HostMouseUp(MouseEventArgs e)
        {
            return Owner.MultiSelect ? MouseUpMulti(e) : Response.Ignored;
        }

        private Response MouseUpMulti(MouseEventArgs e)
        {
            // Only the primary button ends a drag and clears the press state; other buttons are
            // ignored.
            if(e.Buttons == MouseButtons.Primary)
            {
                if(_mode == Mode.Drag)
                {
                    _layout.Stack1.EndDrag();
                    Owner.OnDisplayChanged();
                }

                _mode = Mode.None;
                _mouseDown = new Eto.Drawing.PointF();
                _mouseOffset = new Eto.Drawing.SizeF();
                return Response.Release;
            }

            return Response.Ignored;
        }

        /// <summary>
        /// Double clicks step the preset as well, so a fast second click on an arrow still counts
        /// in single mode.
        /// </summary>
        protected override Response HostMouseDoubleClick(MouseEventArgs e)
        {
            if(Owner.MultiSelect)
                return Response.Ignored;

            if(PrevBox.Contains(e.Location, 0f))
            {
                Owner.SelectPrev();
                return Response.Handled;
            }

            if(NextBox.Contains(e.Location, 0f))
            {
                Owner.SelectNext();
                return Response.Handled;
            }

            return Response.Ignored;
        }

        /// <summary>
        /// The tooltip for the current mode takes precedence; otherwise the base tooltip shows.
        /// </summary>
        public override bool ShowTooltipAt(Eto.Drawing.PointF point)
        {
            if(!Owner.MultiSelect && ShowTooltipSingle(point))
                return true;

            if(Owner.MultiSelect && ShowTooltipMulti(point))
                return true;

            return base.ShowTooltipAt(point);
        }

        private bool ShowTooltipSingle(Eto.Drawing.PointF point)
        {
            if(PrevBox.Contains(point, 0f))
            {
                // The arrow is dimmed when there is no previous preset, which matches the
                // description chosen below.
                var arrow = BackIcon(new Eto.Drawing.Color(0.1f, 0.1f, 0.1f, 1f));
                var caption = "Previous Preset";
                var desc = Owner.CanSelectPrev
                    ? "Click to select the previous preset."
                    : "The first preset is already selected.";
                Frame.Show(arrow, caption, desc);
                return true;
            }

            if(NextBox.Contains(point, 0f))
            {
                var arrow = ForeIcon(new Eto.Drawing.Color(0.1f, 0.1f, 0.1f, 1f));
                var caption = "Next Preset";
                var desc = Owner.CanSelectNext
                    ? "Click to select the next preset."
                    : "The last preset is already selected.";
                Frame.Show(arrow, caption, desc);
                return true;
            }

            return false;
        }

        private bool ShowTooltipMulti(Eto.Drawing.PointF point)
        {
            var layout = _layout;
            if(layout == null)
                return false;

            // As with the rails, a grip of width 1 or less counts as absent.
            if(layout.Scroll0Grip.Width > 1)
            {
                if(layout.Scroll0Grip.Contains(point))
                {
                    Frame.Show(Owner.Icon, "Scroll", "Scroll the list of available presets.");
                    return true;
                }
            }

            if(layout.Scroll1Grip.Width > 1)
            {
                if(layout.Scroll1Grip.Contains(point))
                {
                    Frame.Show(Owner.Icon, "Scroll", "Scroll the list of selected presets.");
                    return true;
                }
            }

            // Marker tooltips show the preset's name and info, with a footer naming the drag that
            // applies in that stack.
            var marker = layout.Stack0.MarkerAt(point);
            if(marker != null)
            {
                string caption = marker.Preset.Name;
                string desc = marker.Preset.Info;
                var footer = new LazyStrings("Drag onto the right side to add this preset.");
                Frame.Show(Owner.Icon, caption, desc, footer);
                return true;
            }

            marker = layout.Stack1.MarkerAt(point);
            if(marker != null)
            {
                string caption = marker.Preset.Name;
                string desc = marker.Preset.Info;
                var footer = new LazyStrings("Drag to re-order or delete this preset.");
                Frame.Show(Owner.Icon, caption, desc, footer);
                return true;
            }

            return false;
        }

        protected override void ShowUi()
        {
            Owner.ShowPresetMenu();
        }

        #endregion Event Handling


        #region Layout

        /// <summary>
        /// Only multi mode can be resized vertically, up to 50 units.
        /// </summary>
        public override bool AllowVerticalResize => Owner.MultiSelect;

        public override int MaximumHeightUnits => 50;

        /// <summary>
        /// Switching to multi restores the stored MultiUnits height, using 4 when no value above 1
        /// is stored. Switching to single saves the current height before collapsing to one unit;
        /// saving afterwards would store 1. Calling it again while already single stores 1, which
        /// the multi branch then replaces with 4.
        /// </summary>
        internal void UpdateLayoutMode()
        {
            if(Owner.MultiSelect)
            {
                int vu = Owner.CustomValues.Get("MultiUnits", 0);
                if(vu > 1)
                    VerticalUnits = vu;
                else
                    VerticalUnits = 4;
            }
            else
            {
                Owner.CustomValues.Set("MultiUnits", VerticalUnits);
                VerticalUnits = 1;
            }
        }
        #endregion Layout


        #region Record Undo

        private void RecordSelectionUndo()
        {
            if(_recordUndo)
            {
                _recordUndo = false;
                Owner.AddUndoRecord(new VerbNoun("Select", "Presets"), new PresetSelectionUndoAction(Owner));
            }
        }

        /// <summary>
        /// Stores a list of selected preset names. Undo and redo both swap the stored names with
        /// the object's current ones, so each call reverses the one before it.
        /// </summary>
        [IoId("00000000-DB78-4B1D-834C-F20DE6DEC263")]
        public sealed class PresetSelectionUndoAction : ObjectAction<PresetPickerObject>
        {
            #region ctor

            public PresetSelectionUndoAction(PresetPickerObject owner)
                : base(owner.InstanceId, Effects.ExpireSolution)
            {
                // Captured at construction, before the selection change that this action reverses.
                Names = owner.UserNames;
            }

            public PresetSelectionUndoAction(IReader reader)
                : base(reader)
            {
                // Reads back the names under the same key that Store writes.
                Names = reader.StringArray("Names");
            }

            public override void Store(IWriter writer)
            {
                base.Store(writer);
                writer.StringArray("Names", Names);
            }

            #endregion ctor


            #region Payload

            private string[] Names { get; set; }

            protected override void PerformUndoInternalT(Document doc, PresetPickerObject obj)
            {
                var names = obj.UserNames;
                obj.UserNames = Names;
                Names = names;
            }

            protected override void PerformRedoInternalT(Document doc, PresetPickerObject obj)
            {
                PerformUndoInternalT(doc, obj);
            }

            #endregion Payload
        }
        #endregion Record Undo


        #region Gui

        private Eto.Drawing.RectangleF PrevBox { get; set; }

        private Eto.Drawing.RectangleF NextBox { get; set; }

        private Eto.Drawing.RectangleF NameBox { get; set; }

        #region Icons

        private IIcon BackIcon(Eto.Drawing.Color colour)
        {
            var alpha = Owner.CanSelectPrev ? 1.0f : 0.2f;
            return StandardIcons.Arrow(colour.WithA(alpha), StandardIcons.ArrowDirection.W);
        }

        private IIcon ForeIcon(Eto.Drawing.Color colour)
        {
            var alpha = Owner.CanSelectNext ? 1.0f : 0.2f;
            return StandardIcons.Arrow(colour.WithA(alpha), StandardIcons.ArrowDirection.E);
        }
        #endregion Icons

        protected override bool DrawOnTop => true;

        /// <summary>
        /// The arrow boxes are squares with sides equal to the box height, one at each end. For a
        /// box at (0,0) of 200 by 20, PrevBox is (0,0,20,20) and NextBox is (180,0,20,20). NameBox
        /// is the box with its sides adjusted by the height.
        /// </summary>
        protected override void HostingBoundsChanged(Eto.Drawing.RectangleF box)
        {
            PrevBox = new Eto.Drawing.RectangleF(box.X, box.Y, box.Height, box.Height);
            NextBox = new Eto.Drawing.RectangleF(box.Right - box.Height, box.Y, box.Height, box.Height);
            NameBox = box.AdjustSides(-box.Height, 0);
        }

        protected override void DrawHostedControl(Eto.Drawing.Context context, Skin skin, Eto.Drawing.RectangleF bounds)
        {
            if(Owner.MultiSelect)
                DrawPlural(context, skin, bounds);
            else
                DrawSingular(context, skin, bounds);
        }

        /// <summary>
        /// Shows the first selected preset in bold, or "None" in italics when nothing is selected,
        /// with the text clipped to NameBox.
        /// </summary>
        private void DrawSingular(Eto.Drawing.Context context, Skin skin, Eto.Drawing.RectangleF bounds)
        {
            var shade = skin.Shades[Owner];

            BackIcon(shade.Text).Draw(new IconContext(context, PrevBox, shade.Apex));
            ForeIcon(shade.Text).Draw(new IconContext(context, NextBox, shade.Apex));

            string text = "None";
            Eto.Drawing.Font font = null;
            IPreset[] presets;
            // The first out value is not used; only the preset array matters here.
            Owner.SelectedPresets(out _, out presets);

            if(!presets.IsNullOrEmpty())
            {
                text = presets[0].Name;
                font = skin.Shape.FontWord.WithStyle(Eto.Drawing.FontStyle.Bold).ToEtoFont();
            }

            if(font == null)
                font = skin.Shape.FontWord.WithStyle(Eto.Drawing.FontStyle.Italic).ToEtoFont();

            context.Graphics.SetClip(NameBox);
            context.Graphics.DrawCenteredText(NameBox.Center, font, shade.Text, text);
            context.Graphics.ResetClip();
        }

        /// <summary>
        /// Multi mode drawing is handed to the layout with the skin's word font and the owner's
        /// shade.
        /// </summary>
        private void DrawPlural(Eto.Drawing.Context context, Skin skin, Eto.Drawing.RectangleF bounds)
        {
            var shade = skin.Shades[Owner];
            _layout.Draw(context, bounds, skin.Shape.FontWord.ToEtoFont(), shade);
        }
        #endregion Gui
    }
}
