using System;
using System.ComponentModel;
using System.Diagnostics;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;

namespace Eto.Drawing
{
    /// <summary>
    /// Context allow to scale drawing objects from device to graphics as well as provide access to drawing resources of the parent flex control.
    /// </summary>
    public sealed class Context
    {
        #region Construction

        private Context(
          Eto.Drawing.Graphics graphics,
          float zoom,
          IFlexControl control,
          Eto.Drawing.Bitmap bitmap)
        {
            // Graphics is assigned before the null test so the exception still names the graphics
            // argument.
            Graphics = graphics;
            if (Graphics is null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }
            // NaN fails every comparison, so it needs its own test; infinity is not rejected here.
            if (float.IsNaN(zoom) || zoom <= 0)
            {
                throw new ArgumentException("Zoom must be a valid, positive number.");
            }
            Zoom = zoom;
            // The inverse is computed once, which is why zoom must be positive and non-zero.
            ZoomInverse = 1 / zoom;
            BackColour = Colors.Transparent;

            // Only a flex control that is also an Eto control supplies a background colour;
            // otherwise it stays transparent.
            if (control is Eto.Forms.Control controlEto)
            {
                BackColour = controlEto.BackgroundColor;
            }

            Control = control;
            Bitmap = bitmap;

            // Icon palette and filter are read from the skin current at construction time and are
            // not refreshed later.
            IconsSkin icons = Skin.Current.Icons;
            IconPalette = icons.Palette;
            IconFilter = icons.ColourFilter;
        }

        /// <summary>
        /// <para>Creates a context to <see cref="Graphics"/> of <paramref name="graphics"/>, where <see cref="Zoom"/> equal to <c>graphics.Zoom</c>.</para>
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static Context CreateFromContent(ControlGraphics graphics)
        {
            if (graphics is null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }
            // The zoom comes from the graphics object itself, unlike CreateFromControl.
            return new Context(graphics.Content, graphics.Zoom, graphics.AssociatedControl, null);
        }

        /// <summary>
        /// <para>Creates a context to draw onto the UI of flex control, using the zoom of the control projection.</para>
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static Context CreateFromControl(ControlGraphics graphics)
        {
            if (graphics is null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }
            // This uses the control projection zoom, so AssociatedControl must not be null here.
            return new Context(graphics.Control, graphics.AssociatedControl.Projection.Zoom, graphics.AssociatedControl, null);
        }

        /// <summary>
        /// Initialises a context attached to new graphics of a bitmap.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static Context CreateFromBitmap(Bitmap bitmap)
        {
            if (bitmap is null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }
            // The graphics is created here for the bitmap and is not disposed by this context.
            return new Context(new Graphics(bitmap), 1.0f, null, bitmap);
        }

        /// <summary>
        /// Initialises a context attached to the drawing of a bitmap.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static Context CreateFromBitmap(Bitmap bitmap, Graphics graphics)
        {
            if (bitmap is null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }
            // The graphics argument is not null-checked here; the constructor check runs only
            // after ScaleFactor is called on it.
            var zoom = graphics.ScaleFactor();
            return new Context(graphics, zoom, null, bitmap);
        }

        /// <summary>
        /// Lightweight context that has no associated control.
        /// </summary>
        [DebuggerNonUserCode]
        public static Context CreateFromGraphics(Graphics graphics, Color background)
        {
            if (graphics is null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }
            var zoom = graphics.ScaleFactor();
            // An unusable scale factor falls back to 1, so this factory never throws over zoom.
            if (float.IsNaN(zoom) || float.IsInfinity(zoom) || zoom <= 0)
            {
                zoom = 1.0f;
            }
            // The constructor sets a transparent background first; this initializer then replaces
            // it.
            return new Context(graphics, zoom, null, null) { BackColour = background };
        }

        /// <summary>
        /// Creates a context from all its constituent parts.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static Context CreateFromScratch(Graphics graphics, float zoom, IFlexControl control, Bitmap bitmap)
        {
            return new Context(graphics, zoom, control, bitmap);
        }

        #endregion

        #region Core

        /// <summary>
        /// The <see cref="Eto.Drawing.Graphics"/> of this context.
        /// <para>This function runs in constant time.</para>
        /// </summary>
        public Graphics Graphics { get; }

        /// <summary>
        /// The <see cref="IFlexControl"/> attached to this context.
        /// </summary>
        public IFlexControl Control { get; }

        /// <summary>
        /// The <see cref="Eto.Drawing.Bitmap"/> attached to this context, if any.
        /// </summary>
        public Bitmap Bitmap { get; }

        /// <value>
        /// <para>The scaling factor from device to graphics.</para>
        /// </value>
        public float Zoom { get; }

        /// <value>
        /// The inverse (i. e. 1/x) scaling factor from graphics to device (from <see cref="Zoom"/>).
        /// </value>
        public float ZoomInverse { get; }

        /// <value>
        /// Has a redraw been requested through <see cref="Invalidate"/>?
        /// </value>
        public bool RedrawRequired { get; private set; }

        /// <summary>
        /// Flags this <see cref="Context"/>'s <see cref="Control"/> for invalidation, requesting a redraw at a later point in time.
        /// </summary>
        public void Invalidate()
        {
            // The flag is set even without a control, so callers can read it and redraw on their
            // own.
            RedrawRequired = true;
            // The redraw is asked for 20 ms later, letting repeated requests inside that window
            // share one repaint.
            Control?.ScheduleRedraw(TimeSpan.FromMilliseconds(20.0));
        }

        #endregion

        #region Colour context

        /// <summary>
        /// Function that maps colour to colour to be used when drawing icons.
        /// </summary>
        public Func<Color, Color> IconFilter { get; set; }

        /// <summary>
        /// Palette of colours to be used when drawing icons.
        /// </summary>
        public IconPalette IconPalette { get; set; }

        /// <value>
        /// Colour of the background of this context - note that a context might be over some internal control that has its own background colour.
        /// </value>
        public Color BackColour { get; set; }

        #endregion

        #region Animation

        /// <summary>
        /// Evaluates an <see cref="Animated{T}"/>. If this context has a <see cref="Control"/>, evaluation is delegated to it,
        /// otherwise the context is invalidated for as long as the animation is not finished.
        /// </summary>
        public T Animate<T>(Animated<T> animated)
        {
            // A context with a control lets the control drive the animation and its redraws.
            if (Control != null)
            {
                return Control.Animate(animated);
            }
            // Without a control the animation is sampled at the current UTC time and the context
            // keeps invalidating itself until it finishes.
            var current = animated.Evaluate(DateTime.UtcNow);
            if (animated.State != State.Finished)
            {
                Invalidate();
            }
            return current;
        }

        #endregion
    }
}
