/*
 * Provides a base for grips drawn in Rhino viewports that stand for widget parameters, plus a
 * floating text box for typing values at a 3D point. The constructor sets a circular look and a
 * fresh GripId. SetupGrip then positions the grip through the subclass's UpdateGripLocation, picks
 * its shape from the digit count and redraws the views. A grip whose location is Point3d.Unset
 * draws nothing. The nested form keeps itself centred over a world point by recomputing its screen
 * location whenever its owner window moves or resizes.
 */
using System;
using System.Drawing;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;

using Eto.Forms;

using Grasshopper;

namespace XformComponents.Widget
{
    public abstract class WidgetGripBase : GripUserInterfaceObject
    {
        /// <summary>
        /// Set to a new Guid in the constructor, so each grip instance gets its own id.
        /// </summary>
        public Guid GripId { get; protected set; } = Guid.Empty;

        protected WidgetGripBase(Point3d origin, Color color) : base(origin)
        {
            GripColor = color;
            GripRadius = 5f;
            GripId = Guid.NewGuid();
            GripShape = GripUserInterfaceObjectShape.Circle;
            GripStrokeWidth = 3;
        }
        public void SetupGrip(int digits)
        {
            UpdateGripLocation();
            // Zero digits means whole-number values, shown as a diamond rotated 45 degrees; any
            // other count gives an unrotated circle.
            if (digits == 0)
            {
                GripShape = GripUserInterfaceObjectShape.Diamond;
                GripShapeRotationRadians = (float)RhinoMath.ToRadians(45);
            }
            else
            {
                GripShape = GripUserInterfaceObjectShape.Circle;
                GripShapeRotationRadians = (float)RhinoMath.ToRadians(0d);
            }
            Instances.ActiveRhinoDoc.Views.Redraw();
        }

        /// <summary>
        /// Subclasses move GripLocation to match the current parameter; SetupGrip and the slider
        /// attributes call this after a value changes.
        /// </summary>
        public abstract void UpdateGripLocation();

        protected override void OnDrag(Point3d newLocation, MouseState mouseState)
        {
            base.OnDrag(newLocation, mouseState);
        }

        protected override void OnMouseUp(MouseState mouse)
        {
            base.OnMouseUp(mouse);
        }

        protected override void OnDraw(DrawEventArgs args)
        {
            // A grip that has not been placed yet is skipped instead of drawn.
            if(GripLocation == Point3d.Unset)
            {
                return;
            }
            base.OnDraw(args);
        }
        public virtual void ClearPartsCache()
        { 
        }
        protected static bool IsMultipleOfStep(double value, double step, double tolerance)
        {
            // 剰余を計算し、目標値からの差が許容誤差内に収まっていれば true を返す
            double remainder = value % step;
            // A true multiple can leave a floating-point remainder just below step, so both ends
            // are checked; 0.3 % 0.1 gives about 0.0999999, which fails the first test but passes
            // the second.
            return Math.Abs(remainder) < tolerance ||
                   Math.Abs(remainder - step) < tolerance;
        }
        /// <summary>
        /// Represents a text box control that supports double-click actions for user input.
        /// </summary>
        /// <remarks>The <see cref="DoubleClickTextBox"/> class is designed to display a floating text box
        /// that can be interacted with through double-click events. It is typically used in scenarios where
        /// user-friendly text input is required, such as editing values or properties directly within a user
        /// interface.</remarks>
        protected class DoubleClickTextBox : FloatingForm
        {
            private readonly TextBox _textBox;
            private readonly RhinoViewport _viewport;
            private readonly Point3d _point;
            /// <summary>
            /// Built as a borderless, transparent, non-resizable window holding only a 100-wide
            /// text box; pressing Enter or Escape closes it.
            /// </summary>
            public DoubleClickTextBox(Eto.Forms.Window owner, RhinoViewport activeViewport, Point3d point) : base()
            {
                _viewport = activeViewport;
                _point = point;
                Owner = owner;
                Resizable = false;
                Maximizable = false;
                Minimizable = false;
                ShowInTaskbar = false;
                Padding = 0;
                WindowStyle = WindowStyle.None;
                BackgroundColor = Eto.Drawing.Colors.Transparent;
                _textBox = new TextBox { Width = 100 };
                Content = _textBox;
                _textBox.Focus();
                _textBox.KeyDown += (s, e) =>
                {
                    if (e.Key == Keys.Escape || e.Key == Keys.Enter)
                    {
                        Close();
                    }
                };
                if (HostUtils.RunningOnWindows)
                {
                    // On Windows the form takes the text box's preferred size, so the half-size
                    // offset in SetLocation uses the real size.
                    Size = (Eto.Drawing.Size)Content.GetPreferredSize();
                }
            }
            public string Text
            {
                get => _textBox.Text;
                set => _textBox.Text = value;
            }
            protected override void OnLoadComplete(EventArgs e)
            {
                base.OnLoadComplete(e);
                // The form is positioned once loading completes and then follows the owner window,
                // because the screen position of its point changes when that window moves or
                // resizes.
                SetLocation();
                Owner.LocationChanged += Owner_LocationChanged;
                Owner.SizeChanged += Owner_LocationChanged;
            }

            protected override void OnUnLoad(EventArgs e)
            {
                base.OnUnLoad(e);

                // unhook events
                Owner.LocationChanged -= Owner_LocationChanged;
                // Removing both handlers keeps the owner's move and resize events from reaching
                // the closed form.
                Owner.SizeChanged -= Owner_LocationChanged;
            }

            protected override void OnLostFocus(EventArgs e)
            {
                base.OnLostFocus(e);

                // close when out of focus
                Close();
            }

            private void Owner_LocationChanged(object sender, EventArgs e)
            {
                SetLocation();
            }

            private void SetLocation()
            {
                // The world point becomes viewport client coordinates, then screen pixels, then
                // Eto screen coordinates; on macOS these are also divided by the logical pixel
                // size.
                var rhinoPoint = _viewport.ClientToScreen(_viewport.WorldToClient(_point));
                var etoPoint = rhinoPoint.ToEtoScreen(Screen);
                if (HostUtils.RunningOnOSX)
                    etoPoint = etoPoint / Screen.LogicalPixelSize;
                var etoSize = (Eto.Drawing.SizeF)(Size / 2);
                // Subtracting half the size centres the box on the point; a point at (400, 300)
                // with a 100 by 24 form gives a location of (350, 288).
                var adjustedPoint = etoPoint - etoSize;

                Location = (Eto.Drawing.Point)adjustedPoint;
            }
            public void SelectAllText()
            {
                _textBox.SelectAll();
            }
        }
    }
}
