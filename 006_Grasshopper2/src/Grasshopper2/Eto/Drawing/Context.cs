/*
 * Bundles an Eto Graphics with its zoom, an optional flex control and bitmap, a background colour
 * and the current skin's icon palette and colour filter. Static factories decide where the
 * Graphics and the zoom come from: a control's content or control graphics, a bitmap, or a bare
 * Graphics. Invalidate sets RedrawRequired and asks the control, if any, for a redraw. Animate
 * uses the control's animation when there is one, and otherwise evaluates the animation itself and
 * invalidates until it finishes.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using System;
using System.ComponentModel;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Eto.Drawing
{
    public sealed class Context
    {
        private Context(Graphics graphics, float zoom, IFlexControl control, Bitmap bitmap)
        {
            Graphics = graphics;
            if (Graphics is null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }

            // NaN, zero and negative zoom throw, so ZoomInverse below is never a division by zero;
            // zoom 2 gives 0.5.
            if (float.IsNaN(zoom) || zoom <= 0)
            {
                throw new ArgumentException("Zoom must be a valid, positive number.");
            }

            Zoom = zoom;
            ZoomInverse = 1 / zoom;

            BackColour = Colors.Transparent;
            // Only a control that is also an Eto Control supplies its background colour; otherwise
            // the background stays transparent.
            if (control is Control view)
            {
                BackColour = view.BackgroundColor;
            }

            Control = control;
            Bitmap = bitmap;
            // The palette and filter are read from Skin.Current once, here; later skin changes do
            // not reach a Context that already exists.
            IconsSkin icons = Skin.Current.Icons;
            IconPalette = icons.Palette;
            IconFilter = icons.ColourFilter;
        }

        public static Context CreateFromContent(ControlGraphics graphics)
        {
            if (graphics is null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }

            return new Context(graphics.Content, graphics.Zoom, graphics.AssociatedControl, null);
        }

        public static Context CreateFromControl(ControlGraphics graphics)
        {
            if (graphics is null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }

            // Unlike CreateFromContent, the zoom comes from the associated control's projection
            // rather than from the ControlGraphics.
            return new Context(graphics.Control, graphics.AssociatedControl.Projection.Zoom, graphics.AssociatedControl, null);
        }

        public static Context CreateFromBitmap(Bitmap bitmap)
        {
            if (bitmap is null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            // A new Graphics is made on the bitmap at zoom 1.
            var graphics = new Graphics(bitmap);
            return new Context(graphics, 1.0f, null, bitmap);
        }

        public static Context CreateFromBitmap(Bitmap bitmap, Graphics graphics)
        {
            if (bitmap is null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            // The zoom is the graphics scale factor; an invalid one makes the constructor throw.
            float zoom = graphics.ScaleFactor();
            return new Context(graphics, zoom, null, bitmap);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public static Context CreateFromGraphics(Graphics graphics, Color background)
        {
            if (graphics is null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }

            float zoom = graphics.ScaleFactor();
            // Unlike the other factories, an unusable scale factor falls back to 1 instead of
            // throwing.
            if (float.IsNaN(zoom) || float.IsInfinity(zoom) || zoom <= 0)
            {
                zoom = 1;
            }

            // The background is set after construction and replaces whatever the constructor
            // chose.
            return new Context(graphics, zoom, null, null) { BackColour = background };
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static Context CreateFromScratch(Graphics graphics, float zoom, IFlexControl control, Bitmap bitmap)
        {
            return new Context(graphics, zoom, control, bitmap);
        }

        public Graphics Graphics { get; }

        public IFlexControl Control { get; }

        public Bitmap Bitmap { get; }

        public float Zoom { get; }

        public float ZoomInverse { get; }

        public bool RedrawRequired { get; private set; }

        public void Invalidate()
        {
            RedrawRequired = true;
            // Without a control, only the flag is set.
            Control?.ScheduleRedraw(TimeSpan.FromMilliseconds(20));
        }

        public Func<Color, Color> IconFilter { get; set; }

        public IconPalette IconPalette { get; set; }

        public Color BackColour { get; set; }

        public T Animate<T>(Animated<T> animated)
        {
            if (Control is not null)
            {
                return Control.Animate(animated);
            }

            // Without a control, the animation is sampled at the current UTC time.
            T value = animated.Evaluate(DateTime.UtcNow);

            // Scratch contexts can't ask to be redrawn, so call invalidate instead.
            if (animated.State != State.Finished)
            {
                Invalidate();
            }

            return value;
        }
    }
}
