using System;
using System.Collections.Generic;

using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;

namespace Grasshopper.UI.Flex
{
    /// <summary>
    /// Implements a list of floating buttons. Items can be accessed by integer index or by name.
    /// </summary>
    public sealed class FloatingButtonCollection
    {
        /// <summary>
        /// Arrays are replaced, never modified in place, so enumerations started earlier are
        /// unaffected by adds and removes.
        /// </summary>
        private FloatingButton[] _buttons = new FloatingButton[0];
        /// <summary>
        /// Buttons removed by Close wait here until their shrink animation finishes; they still
        /// draw but cannot be found by name or point.
        /// </summary>
        private FloatingButton[] _closing = new FloatingButton[0];

        internal FloatingButtonCollection(IFlexControl control)
        {
            Control = control ?? throw new ArgumentNullException(nameof(control));
        }

        /// <summary>
        /// Gets the control this collection was associated with.
        /// </summary>
        public IFlexControl Control { get; }

        /// <summary>
        /// Gets the total number of buttons in the collection.
        /// </summary>
        public int Count => _buttons.Length;

        /// <summary>
        /// Returns the number of buttons in the requested <paramref name="state"/>.
        /// </summary>
        /// <param name="state">The state to test against.</param>
        /// <returns>The number of buttons in the requested state.</returns>
        public int StateCount(FloatingState state)
        {
            // Counts closing buttons too, so Closing and Closed states are reported even after
            // removal from the main list.
            var count = 0;
            foreach (var button in _buttons)
                if (button.State == state)
                    count++;

            foreach (var button in _closing)
                if (button.State == state)
                    count++;

            return count;
        }

        /// <summary>
        /// Returns the names of the floating buttons in the collections. This method
        /// returns the names in their proper chronological order.
        /// </summary>
        public IEnumerable<string> Names => _buttons.Convert(b => b.Name);

        /// <summary>
        /// Returns the floating buttons in this collection. This method returns the buttons
        /// in their proper chronological order.
        /// </summary>
        public IEnumerable<FloatingButton> Buttons => _buttons.Duplicate();

        /// <summary>
        /// Returns a value indicating whether the given name is associated with a floating button.
        /// </summary>
        /// <param name="name">The name of the button.</param>
        /// <returns>True if the name is associated with a floating button; False otherwise.</returns>
        public bool IsDefined(string name) => FindByName(name) != null;

        /// <summary>
        /// Retrieves a floating button from this collection with the designated name.
        /// </summary>
        /// <param name="name">The name of the button.</param>
        /// <returns>The floating button associated with the name. Throws <see cref="KeyNotFoundException"/> if no such button can be found.</returns>
        public FloatingButton this[string name] => FindByName(name) ?? throw new KeyNotFoundException($"Button name '{name}' is not defined.");

        /// <summary>
        /// Finds a floating button from this collection matching the requested name.
        /// </summary>
        /// <param name="name">The name of the floting button.</param>
        /// <returns>The floating button associated with the name. Returns null if no such button can be found.</returns>
        public FloatingButton FindByName(string name)
        {
            // Ordinal, case-sensitive match; closing buttons are not searched, so a closing name
            // can be reused at once.
            foreach (var button in _buttons)
                if (string.Equals(name, button.Name, StringComparison.Ordinal))
                    return button;

            return null;
        }

        /// <summary>
        /// Finds the first floating button in this collection matching the requested point.
        /// </summary>
        /// <param name="point">The point in control coordinates.</param>
        /// <returns>The floating button located at that point. Returns null if no such button can be found.</returns>
        public FloatingButton FindByPoint(PointF point)
        {
            // Only the main list is searched; closing buttons never receive hits.
            if (Count == 0)
                return null;

            foreach (var button in _buttons)
            {
                var state = button.State;
                // Buttons that are Showing, Hiding or Normal are hit-testable, even while
                // animating.
                if (state == FloatingState.Hidden || state == FloatingState.Closed)
                    continue;

                // Earlier buttons win when bounds overlap.
                if (button.BoundsUx.Contains(point, 0f))
                    return button;
            }

            return null;
        }

        internal FloatingButton[] ToArray()
        {
            // Correct order is to keep visible buttons at their specified index,
            // and all closing buttons have been moved to the end of the array.
            var args = new FloatingButton[_buttons.Length + _closing.Length];

            // Closing buttons go after the active ones, so in layout they rank last for occlusion
            // and are drawn first, under the rest.
            Array.Copy(_buttons, 0, args, 0, _buttons.Length);
            Array.Copy(_closing, 0, args, _buttons.Length, _closing.Length);

            return args;
        }

        /// <summary>
        /// Gets a collection of all visible floating buttons.
        /// </summary>
        public IEnumerable<FloatingButton> VisibleButtons
        {
            get
            {
                // ToArray never returns null; the null check is only defensive.
                var arr = ToArray();

                if (arr == null || arr.Length == 0)
                    return new FloatingButton[0];

                var visible = new FloatingButton[arr.Length];
                var index = 0;
                for (var i = 0; i < arr.Length; i++)
                {
                    // Includes Showing, Hiding and Closing buttons, which are still on screen
                    // while animating.
                    if (arr[i].State != FloatingState.Hidden && arr[i].State != FloatingState.Closed)
                    {
                        visible[index] = arr[i];
                        index++;
                    }
                }

                // Trims the array to the number actually kept, e.g. 5 slots with 3 visible gives
                // 3.
                Array.Resize(ref visible, index);
                return visible;
            }
        }

        #region public control methods

        #region interactions

        void StateChangedHandler(object sender, FloatingButtonEventArgs<FloatingState> e)
        {
            // Reaching Hidden needs no redraw since nothing is drawn for it.
            if (e.NewValue == FloatingState.Hidden)
                return;

            if (e.NewValue == FloatingState.Closed)
            {
                // Closed buttons are unsubscribed and dropped from both arrays.
                Remove(e.Button);
                return;
            }

            Control.ScheduleRedraw();
        }

        void ValueChangedHandler(object sender, FloatingButtonEventArgs<UiNumber> e)
        {
            // Changes to buttons that are not drawn do not trigger a redraw.
            if (e.Button.State == FloatingState.Hidden || e.Button.State == FloatingState.Closed)
                return;

            Control.ScheduleRedraw();
        }

        void AnchorChangedHandler(object sender, FloatingButtonEventArgs<PointF> e)
        {
            if (e.Button.State == FloatingState.Hidden || e.Button.State == FloatingState.Closed)
                return;

            Control.ScheduleRedraw();
        }

        void ColourChangedHandler(object sender, FloatingButtonEventArgs<Color> e)
        {
            if (e.Button.State == FloatingState.Hidden || e.Button.State == FloatingState.Closed)
                return;

            Control.ScheduleRedraw();
        }

        #endregion

        /// <summary>
        /// Adds a new floating button to the collection. The button will not be anchored to any content point
        /// and instead it will be locked to a corner of the control.
        /// </summary>
        /// <param name="position">The position of the button on the control.</param>
        /// <param name="name">The unique name of the button.</param>
        /// <param name="info">The informative tool tip description of the button.</param>
        /// <param name="colour">The fill colour of the floating button. Can be null.</param>
        /// <param name="icon">The icon for this button. Can be null.</param>
        /// <param name="click">The event to run on click. Can be null.</param>
        /// <param name="mouseDown">The event to run on mouse down. Can be null.</param>
        /// <param name="mouseUp">The event to run on mouse up. Can be null.</param>
        public void Add(FloatingPosition position, string name, string info = null, Color? colour = null, IIcon icon = null, FloatingButtonHandler click = null, FloatingButtonHandler mouseDown = null, FloatingButtonHandler mouseUp = null)
        {
            // Corner buttons get an empty anchor; it is only used for Anchored positions.
            var button = new FloatingButton(Control, name, info, icon, colour ?? new Color(0.400f, 0.400f, 0.400f, 1.000f), position, PointF.Empty)
            {
                RespondToMouseClick = click,
                RespondToMouseDown = mouseDown,
                RespondToMouseUp = mouseUp
            };
            Add(button);
        }

        /// <summary>
        /// Adds a new floating button to the collection. The button will be stick to a certain content position.
        /// </summary>
        /// <param name="anchor">The anchor point to attach this floating button to.</param>
        /// <param name="name">The unique name of the button.</param>
        /// <param name="info">The informative tool tip description of the button.</param>
        /// <param name="colour">The fill colour of the floating button. Can be null.</param>
        /// <param name="icon">The icon for this button. Can be null.</param>
        /// <param name="click">The event to run on click. Can be null.</param>
        /// <param name="mouseDown">The event to run on mouse down. Can be null.</param>
        /// <param name="mouseUp">The event to run on mouse up. Can be null.</param>
        public void AddAnchored(PointF anchor, string name, string info = null, Color? colour = null, IIcon icon = null, FloatingButtonHandler click = null, FloatingButtonHandler mouseDown = null, FloatingButtonHandler mouseUp = null)
        {
            // Default fill is a mid grey when no colour is given.
            var button = new FloatingButton(Control, name, info, icon, colour ?? new Color(0.400f, 0.400f, 0.400f, 1.000f), FloatingPosition.Anchored, anchor)
            {
                RespondToMouseClick = click,
                RespondToMouseDown = mouseDown,
                RespondToMouseUp = mouseUp
            };
            Add(button);
        }

        /// <summary>
        /// Starts the hide animation of the buttons with a matching name. Only buttons currently in a Show state are affected by this method.
        /// </summary>
        /// <param name="names">The names of the buttons to modify.</param>
        public void Hide(params string[] names)
        {
            // Each button is compared with every name; the break stops after the first match so a
            // button is hidden once.
            for (var b = _buttons.Length - 1; b >= 0; b--)
            {
                foreach (var name in names)
                if (string.Equals(name, _buttons[b].Name, StringComparison.Ordinal))
                {
                    _buttons[b].Hide();
                    break;
                }
            }
        }

        /// <summary>
        /// Starts the show animation of the buttons with a matching name. Only buttons currently in a Hide state are affected by this method.
        /// </summary>
        /// <param name="names">The names of the buttons to modify.</param>
        public void Show(params string[] names)
        {
            for (var b = _buttons.Length - 1; b >= 0; b--)
            {
                foreach (var name in names)
                if (string.Equals(name, _buttons[b].Name, StringComparison.Ordinal))
                {
                    _buttons[b].Show();
                    break;
                }
            }
        }

        /// <summary>
        /// Starts the closing animation of the buttons with a matching name.
        /// </summary>
        /// <param name="names">The names of the buttons to close.</param>
        public void Close(params string[] names)
        {
            // Walks backwards so RemoveAt does not shift the indices still to be visited.
            for (var b = _buttons.Length - 1; b >= 0; b--)
            {
                var button = _buttons[b];
                foreach (var name in names)
                if (string.Equals(name, _buttons[b].Name, StringComparison.Ordinal))
                {
                    // Moved to the closing list before Close so the StateChanged redraw sees the
                    // button in the closing list.
                    _buttons = _buttons.RemoveAt(b);
                    _closing = _closing.Insert(_closing.Length, button);
                    button.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// Starts the closing animation of all buttons. This removes all buttons from the collection.
        /// Affected buttons lose their order.
        /// </summary>
        public void CloseAll()
        {
            // Each Close raises StateChanged while the button is still in the main list; the move
            // happens afterwards.
            foreach (var button in _buttons)
                button.Close();

            // Appended in their current order, after any buttons already closing.
            _closing = _closing.Insert(_closing.Length, _buttons);
            _buttons = new FloatingButton[0];
        }

        /// <summary>
        /// Modifies the tool tip info of a button.
        /// </summary>
        /// <param name="name">The name of the button to modify.</param>
        /// <param name="buttonInfo">The new info of the button.</param>
        public void ModifyInfo(string name, string buttonInfo)
        {
            // Unknown names are ignored silently, as are those of buttons already closing.
            var button = FindByName(name);
            if (button != null)
                button.Info = buttonInfo;
        }

        /// <summary>
        /// Modifies the icon of a button.
        /// </summary>
        /// <param name="name">The name of the button to modify.</param>
        /// <param name="icon">The new icon of the button.</param>
        public void ModifyIcon(string name, IIcon icon)
        {
            var button = FindByName(name);
            if (button != null)
                button.Icon = icon;
        }

        /// <summary>
        /// Modifies the colour of a button.
        /// </summary>
        /// <param name="name">The name of the button to modify.</param>
        /// <param name="colour">The new colour of the button.</param>
        public void ModifyColour(string name, Color colour)
        {
            var button = FindByName(name);
            if (button != null)
                button.ModifyColour(colour);
        }

        /// <summary>
        /// Modifies the anchor point of a button.
        /// </summary>
        /// <param name="name">The name of the button to modify.</param>
        /// <param name="anchor">The new anchor point.</param>
        public void ModifyAnchor(string name, PointF anchor, bool immediate)
        {
            var button = FindByName(name);
            if (button != null)
                button.ModifyAnchor(anchor, immediate);
        }
        
        #endregion

        private void Add(FloatingButton button)
        {
            if (button == null) throw new ArgumentNullException(nameof(button));

            // Names must be unique among active buttons; closing buttons are not checked.
            if (IsDefined(button.Name))
                throw new Exception($"The name '{button.Name}' is already part of this collection.");

            button.StateChanged += StateChangedHandler;
            button.ValueChanged += ValueChangedHandler;
            button.AnchorChanged += AnchorChangedHandler;
            button.ColourChanged += ColourChangedHandler;

            // Show runs before insertion, so the Showing state change schedules a redraw first.
            button.Show();
            _buttons = _buttons.Insert(_buttons.Length, button);
        }

        private void Remove(FloatingButton button)
        {
            // Unsubscribing stops a removed button from triggering redraws or a second removal.
            button.StateChanged -= StateChangedHandler;
            button.ValueChanged -= ValueChangedHandler;
            button.AnchorChanged -= AnchorChangedHandler;
            button.ColourChanged -= ColourChangedHandler;

            // The button may be in either list depending on whether it was closed by name or
            // reached Closed directly.
            var oIdx = _closing.FirstIndexOf(button);
            if (oIdx >= 0)
                _closing = _closing.RemoveAt(oIdx);

            var cIdx = _buttons.FirstIndexOf(button);
            if (cIdx >= 0)
                _buttons = _buttons.RemoveAt(cIdx);
        }

        internal void Draw(ControlGraphics graphics, RectangleF rail)
        {
            // Cleanup closed buttons.
            _closing = _closing.RemoveAll(btn => btn.State == FloatingState.Closed);

            var buttons = ToArray();
            if (buttons.IsNullOrEmpty())
                return;

            var layout = new FloatingButtonLayout(Control, rail, buttons);
            // Layout sets each button's bounds, and may move Closing buttons to Closed.
            layout.PerformLayout(graphics);

            // Drawn last to first so the earliest buttons paint on top of later ones.
            for (var b = buttons.Length - 1; b >= 0; b--)
            {
                var button = buttons[b];
                if (button.State == FloatingState.Hidden || button.State == FloatingState.Closed)
                    continue;

                var grow = Control.Animate(button.GrowUx);
                // The tiny threshold skips adjusting the sides when the grow animation is
                // effectively zero.
                if (grow > 0.000000000001f)
                    button.BoundsUx = button.BoundsUx.AdjustSides(grow);

                var occlusion = Control.Animate(button.OcclusionUx);
                // Occlusion below 1 shrinks the button about its centre toward nothing.
                if (occlusion < 1)
                    button.BoundsUx = button.BoundsUx.Scale(occlusion);

                // Buttons shrunk to a pixel or less are not painted.
                if (button.BoundsUx.Width <= 1)
                    continue;

                var colour = Control.Animate(button.ColourUx);
                // Disabled buttons are drawn fully desaturated.
                if (!button.Enabled)
                    colour = colour.Desaturate(1, LuminanceMetric.YCbCrGammaAdjusted);

                var icon = StandardIcons.Capsule((Kel)colour, button.Icon, FloatingButtonLayout.ButtonSize);
                var context = graphics.ControlContext;
                var iconContext = new IconContext(context, button.BoundsUx, colour);
                if (!button.Enabled)
                    iconContext = iconContext.WithDisabledFilter();

                icon.Draw(iconContext);

                // An icon that is still animating asks for another frame.
                if (context.RedrawRequired)
                    Control.ScheduleRedraw();
            }
        }
    }
}
