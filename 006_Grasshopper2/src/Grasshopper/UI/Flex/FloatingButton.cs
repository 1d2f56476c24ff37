using System;

using Eto.Drawing;

using Grasshopper.UI.Animation;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;

namespace Grasshopper.UI.Flex
{
    /// <summary>
    /// Represents a floating button.
    /// </summary>
    public sealed class FloatingButton
    {
        /// <summary>
        /// Stays true only while focused; HadFocus below keeps the fact that focus was ever gained.
        /// </summary>
        private bool _focus;

        private string _valueKey;
        private FloatingState _state = FloatingState.Hidden;

        /// <summary>
        /// A new button starts Hidden with a finished size of zero; it only grows once Show is
        /// called, which the collection does on Add.
        /// </summary>
        internal FloatingButton(IFlexControl control, string name, string info, IIcon icon, Color colour, FloatingPosition position, PointF anchor)
        {
            Control = control ?? throw new ArgumentNullException(nameof(control));

            Enabled = true;

            Name = name;
            Info = info;
            Icon = icon;
            Position = position;

            Colour = colour;
            Anchor = anchor;

            // Animators start finished at their current value so nothing moves until a later Chain
            // or += gives them a target.
            SizeUx = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);
            // Occlusion starts at 1, meaning fully unoccluded; the layout pushes it toward 0 when
            // the button is hidden behind another.
            OcclusionUx = Animators.Finished(1f, Duration.Normal, Motion.EaseInOut);
            GrowUx = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);
            ColourUx = Animators.Finished(Colour, Duration.Normal, Motion.Linear);
            AnchorUx = Animators.Finished(Anchor, Duration.Normal, Motion.EaseInOut);
        }

        public bool HasFocus
        {
            get => _focus;
            set
            {
                _focus = value;
                // Set on gaining focus and never cleared here, so it records that focus was held
                // at least once.
                if (_focus)
                    HadFocus = true;
            }
        }

        public bool HadFocus { get; private set; }

        /// <summary>
        /// Gets the control that this floating button is attached to.
        /// </summary>
        public IFlexControl Control { get; }

        /// <summary>
        /// Gets a value indicating whether the floating button can be interacted with.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets the fill colour of the floating button.
        /// </summary>
        public Color Colour { get; private set; }

        /// <summary>
        /// Gets the icon of the floating button.
        /// </summary>
        public IIcon Icon { get; set; }

        /// <summary>
        /// Gets the unique name of the floating button.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the tool tip message to show when hovered over.
        /// </summary>
        public string Info { get; set; }

        /// <summary>
        /// Gets the content anchor point of the button.
        /// </summary>
        public PointF Anchor { get; private set; }

        /// <summary>
        /// Gets the position of the button on the control.
        /// </summary>
        public FloatingPosition Position { get; }

        /// <summary>
        /// Gets the visibility of the floating button.
        /// </summary>
        public FloatingState State
        {
            get => _state;
            internal set
            {
                // Setting the same state raises no StateChanged event.
                if (value == _state)
                    return;

                // Closed is terminal: any later change, even back to Hidden, throws.
                if (_state == FloatingState.Closed)
                    throw new InvalidOperationException("Once in a closed state, floating buttons may never unclose again.");

                // Closing may only advance to Closed, which the layout sets once the size
                // animation reaches zero.
                if (_state == FloatingState.Closing && value != FloatingState.Closed)
                    throw new InvalidOperationException("Once in a closing state, floating buttons may only be fully closed.");

                // The event args capture the old state before the field is overwritten, so
                // handlers see both values.
                var arg = new FloatingButtonEventArgs<FloatingState>(this, _state, value);
                _state = value;
                // The collection reacts to Closed here by unsubscribing and removing the button.
                StateChanged?.Invoke(this, arg);
            }
        }

        /// <summary>
        /// Gets the current numerical value attached to the button.
        /// </summary>
        public UiNumber NumericValue { get; private set; }

        /// <summary>
        /// Attaches a number to the floating button. This number will be shows alongside
        /// the floating button tool tip so the user knows what value is being affected.
        /// </summary>
        /// <param name="number">The UI number that describes the value.</param>
        /// <param name="valueKey">The UI model key to match in the UI number.</param>
        public void MakeNumeric(UiNumber number, string valueKey)
        {
            if (number == null) throw new ArgumentNullException(nameof(number));

            // The previous number is kept so ValueChanged fires only on a real change; the icon is
            // updated either way.
            var old = NumericValue;
            NumericValue = number;
            _valueKey = valueKey;

            UpdateIcon();

            // number is non-null here, so EqualsFull is called on it with a possibly null old
            // value.
            if (!number.EqualsFull(old))
                ValueChanged?.Invoke(this, new FloatingButtonEventArgs<UiNumber>(this, old, number));
        }

        /// <summary>
        /// Does nothing unless an icon, a number and a non-blank key are all present.
        /// </summary>
        private void UpdateIcon()
        {
            var icon = Icon;
            if (icon == null)
                return;

            var number = NumericValue;
            if (number == null)
                return;

            var key = _valueKey;
            if (string.IsNullOrWhiteSpace(key))
                return;

            // Abrupt duration so the icon shows the new value at once rather than animating into
            // it.
            _ = icon.MoveState(number.Value, key, Duration.Abrupt);
        }

        /// <summary>
        /// Changes the anchor point of the floating button.
        /// </summary>
        /// <param name="anchor">The new anchor point.</param>
        /// <param name="immediate">Whether this change should be immediately reflected by the anchored floating button.</param>
        public void ModifyAnchor(PointF anchor, bool immediate)
        {
            // An unchanged anchor raises no event and leaves a running animation alone.
            if (Anchor == anchor)
                return;

            // Immediate replaces the animator with one already finished at the new point, so the
            // button jumps; otherwise it animates from where it currently is.
            if (immediate)
                AnchorUx = Animators.Finished(anchor, Duration.Normal, Motion.EaseInOut);
            else
                AnchorUx = AnchorUx.Chain(anchor);

            // Args are built before Anchor is updated so OldValue holds the previous point.
            var arg = new FloatingButtonEventArgs<PointF>(this, Anchor, anchor);
            Anchor = anchor;
            AnchorChanged?.Invoke(this, arg);
        }

        /// <summary>
        /// Changes the colour of the floating button.
        /// </summary>
        /// <param name="colour">The new colour.</param>
        public void ModifyColour(Color colour)
        {
            if (Colour == colour)
                return;

            // Chaining animates from the current displayed colour, even mid-transition.
            ColourUx = ColourUx.Chain(colour);

            var arg = new FloatingButtonEventArgs<Color>(this, Colour, colour);
            Colour = colour;
            ColourChanged?.Invoke(this, arg);
        }

        /// <summary>
        /// Starts the closing down animation of the floating button and removes it from the collection.
        /// </summary>
        public void Close()
        {
            // Repeated Close calls are ignored so the terminal state rules on State never throw.
            if (State == FloatingState.Closed || State == FloatingState.Closing)
                return;

            State = FloatingState.Closing;
            // Animates the size toward zero; ComputeSizes moves the state to Closed once it gets
            // there.
            SizeUx += 0f;
        }

        /// <summary>
        /// Starts a hide animation on this floating button.
        /// </summary>
        public void Hide()
        {
            // A closing or closed button cannot be hidden; its state may only advance to Closed.
            if (State == FloatingState.Closing || State == FloatingState.Closed)
                return;

            if (State == FloatingState.Hidden || State == FloatingState.Hiding)
                return;

            // Unlike Close, Hiding has no automatic move to Hidden in the shown code once the size
            // reaches zero.
            State = FloatingState.Hiding;
            SizeUx += 0f;
        }

        /// <summary>
        /// Starts a show animation on this floating button.
        /// </summary>
        public void Show()
        {
            if (State == FloatingState.Closing || State == FloatingState.Closed)
                return;

            if (State == FloatingState.Normal || State == FloatingState.Showing)
                return;

            // Grows toward ButtonSize (24); the same call from Add is what makes a new button
            // appear.
            State = FloatingState.Showing;
            SizeUx += FloatingButtonLayout.ButtonSize;
        }

        internal FloatingButtonHandler RespondToMouseClick { get; set; }

        internal FloatingButtonHandler RespondToMouseDown { get; set; }

        internal FloatingButtonHandler RespondToMouseUp { get; set; }

        internal Animated<Color> ColourUx { get; set; }

        internal Animated<PointF> AnchorUx { get; set; }

        internal Animated<float> SizeUx { get; set; }

        internal Animated<float> OcclusionUx { get; set; }

        internal Animated<float> GrowUx { get; set; }

        internal event EventHandler<FloatingButtonEventArgs<PointF>> AnchorChanged;

        internal event EventHandler<FloatingButtonEventArgs<Color>> ColourChanged;

        internal event EventHandler<FloatingButtonEventArgs<FloatingState>> StateChanged;

        /// <summary>
        /// Raised whenever the numeric value is changed.
        /// </summary>
        public event EventHandler<FloatingButtonEventArgs<UiNumber>> ValueChanged;

        /// <summary>
        /// Rebuilt every draw by the layout, then offset, grown and scaled before painting.
        /// </summary>
        internal RectangleF BoundsUx { get; set; }

        /// <summary>
        /// Bounds grown by Growth on each side (2), used for stacking and overlap tests.
        /// </summary>
        internal RectangleF MarginUx { get; set; }

        /// <summary>
        /// Moves bounds and margin together so their offset from each other is kept.
        /// </summary>
        internal void PositionOnTopOf(PointF point)
        {
            var dx = point.X - MarginUx.MiddleX;
            var dy = point.Y - MarginUx.MiddleY;
            PositionRelative(dx, dy);
        }

        internal void PositionToLeftOf(PointF point)
        {
            // Aligns the margin's right edge to the point, placing the button just left of it.
            var dx = point.X - MarginUx.Right;
            var dy = point.Y - MarginUx.MiddleY;
            PositionRelative(dx, dy);
        }

        internal void PositionToRightOf(PointF point)
        {
            var dx = point.X - MarginUx.Left;
            var dy = point.Y - MarginUx.MiddleY;
            PositionRelative(dx, dy);
        }

        /// <summary>
        /// Bounds and margin get the same offset so the margin stays centred on the button.
        /// </summary>
        internal void PositionRelative(float dx, float dy)
        {
            var bounds = BoundsUx;
            bounds.Offset(dx, dy);
            BoundsUx = bounds;

            var margin = MarginUx;
            margin.Offset(dx, dy);
            MarginUx = margin;
        }
    }
}
