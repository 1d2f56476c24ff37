/*
 * Lets the user read and change one or more decimal values by dragging triangular grips along a
 * number line, and pan or zoom the visible range. Mouse and key handlers step through press modes
 * and write to Values or VisualLimits. Setting VisualLimits, a new Bounds or either colour raises
 * PickerDisplayChanged so the host repaints, while Values changes raise PickerValueChanged. Draw
 * rebuilds the grip layout and the tick layout from the current bounds and actual limits, and
 * dragging snaps to the tick layout cached by the last draw.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Skinning;
using Rhino;

namespace Grasshopper.UI.Numberline
{
    public sealed class NumberPicker : AbstractResponsive
    {
        #region Event handling
        public event EventHandler<NumberPickerEventArgs> PickerValueChanged;
        public event EventHandler<NumberPickerEventArgs> PickerDisplayChanged;
        private void OnValueChanged()
        { PickerValueChanged?.Invoke(this, new NumberPickerEventArgs(this)); }
        private void OnDisplayChanged()
        { PickerDisplayChanged?.Invoke(this, new NumberPickerEventArgs(this)); }
        private void ValuesChangedHandler(object sender, PluralityEventArgs<decimal> e)
        { OnValueChanged(); }
        #endregion
        #region Fields
        /// <summary>
        /// Animated strength of the value balloons; DrawStandardGrip draws them only while this
        /// value exceeds 0.001.
        /// </summary>
        private Animated<float> _popup = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);
        private readonly NumberGripLayout _layout = new NumberGripLayout();
        private Color _gripColour;
        private Color _backColour;
        private RectangleF _bounds;
        private Mode _mode;
        /// <summary>
        /// Horizontal gap between the pointer and the grabbed grip's centroid at mouse-down, so the
        /// grip doesn't jump to the pointer while dragging.
        /// </summary>
        private float _offset;
        private PointF _downPoint;
        /// <summary>
        /// _impliedLimits is the range requested through VisualLimits. _actualLimits is that range
        /// after Movement.BoundsLimiting, and all mapping and drawing use it. _downRange is the
        /// implied range at mouse-down, which pan and zoom work from.
        /// </summary>
        private (decimal min, decimal max)
            _impliedLimits,
            _actualLimits,
            _downRange;
        private decimal _downValue;
        private TickLayout _ticks;
        /// <summary>
        /// Begin modes are entered on mouse-down and become the matching active mode on the first
        /// move, so a click without movement neither drags, pans nor zooms.
        /// </summary>
        private enum Mode
        {
            None,
            BeginPan,
            Pan,
            BeginZoom,
            Zoom,
            BeginDrag,
            Drag
        }
        #endregion
        #region Properties
        public UiNumber Limits { get; }
        public Plurality<decimal> Values { get; }
        #endregion
        #region Coordinate systems
        /// <summary>
        /// Linear map from a control x to a number across the actual limits. Example: with bounds
        /// from 0 to 100 and limits 0 to 10, x = 25 gives 2.5. A zero bounds width makes the
        /// decimal division throw.
        /// </summary>
        private decimal ControlToNumberline(float control)
        {
            decimal v = (decimal)(control - Bounds.X) / (decimal)(Bounds.Right - Bounds.Left);
            return _actualLimits.min + v * (_actualLimits.max - _actualLimits.min);
        }
        /// <summary>
        /// Inverse of ControlToNumberline; equal actual limits make the division throw.
        /// </summary>
        private float NumberlineToControl(decimal number)
        {
            decimal num = (number - _actualLimits.min) / (_actualLimits.max - _actualLimits.min);
            return Bounds.Left + (float)num * Bounds.Width;
        }
        #endregion
        #region Appearance
        public Color GripColour
        {
            get => _gripColour;
            set { _gripColour = value; OnDisplayChanged(); }
        }
        public Color BackColour
        {
            get => _backColour;
            set { _backColour = value; OnDisplayChanged(); }
        }
        public bool SnapToTicks { get; set; }
        public bool ShowBalloon { get; set; }
        public RectangleF Bounds
        {
            get => _bounds;
            set
            {
                // Setting the same bounds again returns early, so it neither discards the layouts
                // nor raises a display change.
                if (_bounds.Equals(value)) return;
                _bounds = value;
                _layout.Clear();
                _ticks = null;
                OnDisplayChanged();
            }
        }
        public (decimal min, decimal max) VisualLimits
        {
            get => _impliedLimits;
            set
            {
                _impliedLimits = value;
                // The margin passed is a quarter of the control width. The layout and ticks are
                // cleared because both depend on the actual limits.
                _actualLimits = Movement.BoundsLimiting(Bounds, Bounds.Width * 0.25f, (Limits.Lower, Limits.Upper), _impliedLimits);
                _layout.Clear();
                _ticks = null;
                OnDisplayChanged();
            }
        }
        public void PerformLayout()
        {
            // Bounds must reach the layout before CreateGrips and PositionGrips, because the rail
            // used for positioning comes from them.
            _layout.Bounds = _bounds;
            _layout.CreateGrips(Values);
            _layout.PositionGrips(_actualLimits.min, _actualLimits.max);
        }
        #endregion
        #region Construction

        public NumberPicker()
        : this(0.0m)
        {
        }

        public NumberPicker(decimal number)
            : this(new UiNumber(6, number, Math.Min(number, new decimal(-100000000)), Math.Max(number, new decimal(100000000))))
        {
        }

        public NumberPicker(UiNumber initial)
        {
            Limits = initial;

            // The opening range runs from PrevOrderOfMagnitude(value - 1) to
            // NextOrderOfMagnitude(value + 1), clamped to the limits.
            decimal prev = Math.Max(initial.Lower, Grasshopper.Extensions.FloatingPointExtensionMethods.PrevOrderOfMagnitude(initial.Value - 1));
            decimal next = Math.Min(initial.Upper, Grasshopper.Extensions.FloatingPointExtensionMethods.NextOrderOfMagnitude(initial.Value + 1));

            // Values from 0 to 1 inclusive open on the range 0 to 1 instead, still clamped; for
            // example 0.5 shows 0 to 1.
            if (initial.Value >= 0 && initial.Value <= 1)
            {
                prev = Math.Max(initial.Lower, 0);
                next = Math.Min(initial.Upper, 1);
            }
            // Both limit pairs start equal here, so Movement.BoundsLimiting isn't applied until
            // VisualLimits is first set.
            _impliedLimits = _actualLimits = (prev, next);

            Bounds = new RectangleF(0, 0, 100, 20);
            // If reading the system highlight colour throws, a fixed orange is used instead.
            try
            {
                GripColour = Eto.Drawing.SystemColors.Highlight;
            }
            catch
            {
                GripColour = Eto.Drawing.OpenColor.Orange5;
            }
            SnapToTicks = true;
            ShowBalloon = false;
            Values = new Plurality<decimal>(decimal.Equals, Average, initial.ProcessValue);
            Values.Changed += ValuesChangedHandler;
            Values.Assign(initial.Value);

            decimal Average(decimal[] decimals)
            {
                // Each value gets weight 1/n before summing; for example {2, 4} gives 0.5·2 +
                // 0.5·4 = 3. An empty array makes 1m / 0 throw.
                decimal weight = 1m / decimals.Length;
                decimal sum = default;
                for (int i = 0; i < decimals.Length; i++)
                {
                    sum += weight * decimals[i];
                }
                return sum;
            }
        }
        #endregion
        #region Responsive
        public override Response RespondToMouseDown(MouseEventArgs e)
        {
            // Press point and visible range are stored for every button, because pan and zoom
            // measure from them.
            _downPoint = e.Location;
            _downRange = VisualLimits;
            if (e.Buttons == MouseButtons.Primary)
            {
                // Hit-testing with activation also updates grip states when several grips exist.
                NumberGrip grip = _layout.GripAt(e.Location, true);

                // The balloon target is 1 when a grip was hit and 0 otherwise.
                _popup += grip != null? 1 : 0;

                if (grip == null)
                {
                    // Control alone selects zoom; any other modifier mix, such as Control with
                    // Shift, pans.
                    _mode = Keyboard.Modifiers == Keys.Control
                        ? Mode.BeginZoom : Mode.BeginPan;
                    return Response.Capture;
                }

                // Grabbing one of several grips collapses Values to that grip's value before the
                // drag starts.
                if (Values.State == PluralityState.Plural)
                    Values.Assign(grip.Value);
                // Kept so that Escape during the drag can restore it.
                _downValue = grip.Value;
                _mode = Mode.BeginDrag;
                _offset = e.Location.X - grip.Shape.VertexAt(TriangleVertex.Centroid).X;
                return Response.Capture;
            }
            if (e.Buttons == MouseButtons.Alternate)
            {
                // The secondary button never grabs a grip; it only pans or zooms.
                _mode = Keyboard.Modifiers == Keys.Control
                    ? Mode.BeginZoom : Mode.BeginPan;
                return Response.Capture;
            }
            return base.RespondToMouseDown(e);
        }
        public override Response RespondToMouseMove(MouseEventArgs e)
        {
            switch (_mode)
            {
                case Mode.None:
                    // Hovering with no button held over several grips previews which grip a press
                    // would take. It updates grip states, sets the balloon target to 1 away from
                    // grips and 0 over one, then requests a repaint.
                    if (e.Buttons == MouseButtons.None)
                    if (_layout.Grips.Count > 1)
                    {
                        var grip = _layout.GripAt(e.Location, true);

                        if (grip == null)
                        {
                            _popup += 1;
                        }
                        else
                        {
                            _popup += 0;
                        }

                        OnDisplayChanged();
                    }
                    return base.RespondToMouseMove(e);
                case Mode.BeginDrag:
                    _mode = Mode.Drag;
                    break;
                case Mode.BeginPan:
                    _mode = Mode.Pan;
                    break;
                case Mode.BeginZoom:
                    _mode = Mode.Zoom;
                    break;
            }
            switch (_mode)
            {
                case Mode.Drag:
                    if (Keyboard.Modifiers == Keys.Alt)
                        RhinoApp.WriteLine("Break now");
                    // Subtracting the grab offset keeps the grip centroid, not the pointer, on the
                    // new number.
                    decimal number = ControlToNumberline(e.Location.X - _offset);
                    TickLayout ticks = _ticks;
                    // _ticks is built while drawing, so snapping uses the tick layout from the
                    // last paint. Snapping is skipped before the first paint or after bounds or
                    // limits change.
                    if (ticks != null)
                    {
                        ticks.ToInfiniteSnapSpace(10).Snap((double)number, 0, out double d, out var _, out var _);
                        number = (decimal)d;
                    }
                    Values.Assign(number);
                    return Response.Handled;
                case Mode.Pan:
                    {
                        // Pan and zoom are recomputed on every move from the press point and the
                        // range at mouse-down, so the result depends only on total pointer travel.
                        TrackF track = new TrackF(_downPoint, e.Location);
                        VisualLimits = Movement.HorizontalLimitPan(Bounds, track, _downRange);
                        return Response.Handled;
                    }
                case Mode.Zoom:
                    {
                        TrackF track = new TrackF(_downPoint, e.Location);
                        VisualLimits = Movement.LimitZoom(Bounds, track, _downRange);
                        return Response.Handled;
                    }
            }
            return base.RespondToMouseMove(e);
        }
        public override Response RespondToMouseUp(MouseEventArgs e)
        {
            // Any press mode, including one never promoted by a move, ends here with the balloon
            // target set to 0 and capture released.
            if (_mode != Mode.None)
            {
                _mode = Mode.None;
                _offset = 0f;
                _downValue = default(decimal);

                _popup += 0f;

                return Response.Release;
            }

            return base.RespondToMouseUp(e);
        }
        public override Response RespondToMouseWheel(MouseEventArgs e)
        {
            if (_mode == Mode.BeginDrag) _mode = Mode.Drag;
            return base.RespondToMouseWheel(e);
        }
        public override Response RespondToKeyDown(KeyEventArgs e)
        {
            // Keys are first mapped to codes: 1 for minus, down and left; 2 for up, right and
            // equal; 3 for home and page down; 4 for page up and end; 5 for decimal and period; 6
            // for escape; 0 for anything else.
            int caseSwitch = 0;
            switch (e.Key)
            {
                case Keys.Minus:
                case Keys.Down:
                case Keys.Left:
                    caseSwitch = 1;
                    break;
                case Keys.Up:
                case Keys.Right:
                case Keys.Equal:
                    caseSwitch = 2;
                    break;
                case Keys.Home:
                case Keys.PageDown:
                    caseSwitch = 3;
                    break;
                case Keys.PageUp:
                case Keys.End:
                    caseSwitch = 4;
                    break;
                case Keys.Decimal:
                case Keys.Period:
                    caseSwitch = 5;
                    break;
                case Keys.Escape:
                    caseSwitch = 6;
                    break;
            }

            // While dragging, Escape cancels back to the value at mouse-down and every other key
            // is swallowed.
            if (_mode == Mode.BeginDrag) _mode = Mode.Drag;
            if (_mode == Mode.Drag)
            {
                switch (caseSwitch)
                {
                    case 6: // Escape
                        Values.Assign(_downValue);
                        // PerformLayout moves the grip back to the restored value straight away.
                        PerformLayout();
                        _mode = Mode.None;
                        _popup += 0f;
                        return Response.Release;
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        return Response.Handled;
                }
                // No recognised case reaches this throw while dragging.
                throw new IndexOutOfRangeException("Unrecognised key-down slider case: " + caseSwitch);
            }
            return base.RespondToKeyDown(e);
        }
        #endregion
        #region Drawing
        public void Draw(Context context)
        {
            // Dropping the cached ticks makes DrawStandardRail rebuild them from the current rail
            // and actual limits on every paint.
            _ticks = null;
            PerformLayout();
            // Back first, then rail and ticks, then grips and balloons, so the grips draw on top.
            DrawStandardBack(context, this);
            DrawStandardRail(context, this);
            DrawStandardGrip(context, this);
        }
        private static void DrawStandardBack(Context context, NumberPicker picker)
        {
            if (picker.BackColour.A > 0)
            {
                context.Graphics.FillRectangle(picker.BackColour, picker.Bounds);
            }
        }
        private static void DrawStandardRail(Context context, NumberPicker picker)
        {
            TickLayout ticks = picker._ticks;
            if (ticks == null)
            {
                bool isTall = picker._layout.IsTall;

                // Tall layouts get ticks and labels crossing the rail, short ones get them below
                // it. Label sizes are 3 and 5 and the spacing is 10.
                var props = Properties.Default.WithSpacing(10);
                props = props.WithTickShape(isTall ? TickShape.Crossing : TickShape.Below)
                    .WithLabelPlace(isTall ? LabelPlace.Crossing : LabelPlace.Below)
                    .WithLabelProperties(props.ShortLabels.WithSize(3), props.LongLabels.WithSize(5));

                (decimal min, decimal max) = picker._actualLimits;
                
                ticks = TickLayout.Create(picker._layout.Rail, min, max, props);
                // Ticks are clipped to Limits.Lower and Limits.Upper when either side has a limit.
                if (picker.Limits.HasLowerLimit || picker.Limits.HasUpperLimit)
                {
                    ticks = ticks.Clip(picker.Limits.Lower, picker.Limits.Upper);
                }
                picker._ticks = ticks;
            }
            // Only tall layouts draw the rail itself, as a one-unit black line.
            if (picker._layout.IsTall)
            {
                context.Graphics.DrawLine(Colors.Black, 1, picker._layout.Rail);
            }

            ticks.Draw(context.Graphics);
        }
        private static void DrawStandardGrip(Context context, NumberPicker picker)
        {
            float popup = context.Animate(picker._popup);

            NumberGripLayout layout = picker._layout;
            foreach (NumberGrip grip in layout.Grips)
            {
                TriangleF shape = grip.Shape;
                // Grips wholly outside the layout bounds are skipped, and grips straddling an edge
                // are drawn clipped to those bounds.
                if (shape.Bounds.Right < layout.Bounds.Left) continue;
                if (shape.Bounds.Left > layout.Bounds.Right) continue;
                float opacity = grip.ResolveOpacity(context);
                // The grip's animated opacity is applied to the grip colour through WithA.
                Color colour = picker.GripColour.WithA(opacity);
                if (shape.Bounds.Left < layout.Bounds.Left || shape.Bounds.Right > layout.Bounds.Right)
                {
                    context.Graphics.SetClip(picker._layout.Bounds);
                    context.Graphics.DrawShape(shape, colour);
                    context.Graphics.ResetClip();
                }
                else
                {
                    context.Graphics.DrawShape(shape, colour);
                }
            }

            // Balloons show every grip's value with up to ten decimals and no trailing zeros, so
            // 2.50 gives "2.5". Their x is clamped into the picker bounds, so off-screen grips are
            // labelled at the nearer edge.
            if (popup > 0.001f)
            {
                foreach (var grip in layout.Grips)
                {
                    PointF location = grip.Shape.VertexAt(TriangleVertex.ApexUpperTip);
                    location.X = location.X.Clip(picker.Bounds.Left, picker.Bounds.Right);
                    string display = grip.Value.ToString("0.##########");
                    Shade shade = new Shade(Eto.Drawing.Colors.LightGrey);
                    context.Graphics.DrawBalloonLabel(location, display, null, shade, null, popup);
                }
            }
        }
        #endregion
    }
}
