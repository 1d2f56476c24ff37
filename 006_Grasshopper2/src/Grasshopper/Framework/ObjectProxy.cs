/*
 * Proxies document object types. It takes the icon from the cached instance and renders an object
 * either into a new padded bitmap or straight into a caller's graphics within a given frame. The
 * instance overloads call Emit on every call, so each drawing uses a freshly built object.
 */
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parallel;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using System;

namespace Grasshopper.Framework
{

    public sealed class ObjectProxy : GeneralProxy<IDocumentObject>
    {

        #region Life cycle

        /// <summary>
        /// Constructs a new document object proxy, which can be used to
        /// initialise new instances of the specified document object.
        /// </summary>
        /// <param name="instance">The instance from which to derive the type constants.</param>
        /// <param name="plugin">The plugin on behalf of which to register the proxy.</param>
        public ObjectProxy(IDocumentObject instance, Plugin plugin) : base(instance, instance.Nomen, plugin)
        { }

        #endregion

        #region Private methods

        protected override IIcon ExtractIconFromInstance(IDocumentObject instance) =>
            instance.Icon;

        /// <summary>
        /// A new object is emitted on each call. If Emit yields null, DrawUnsafe throws and the
        /// static overload returns null.
        /// </summary>
        public Bitmap Draw(float scale = 1.0f, int padding = 10)
        {
            return Draw(Emit(), scale, padding);
        }

        /// <summary>
        /// Any exception from layout or drawing is swallowed, so callers must expect a null bitmap.
        /// </summary>
        public static Bitmap Draw(IDocumentObject obj, float scale = 1.0f, int padding = 10)
        {
            try
            {
                return DrawUnsafe(scale, padding, obj);
            }
            catch
            {
                return null;
            }
        }

        private static Bitmap DrawUnsafe(float scale, int padding, IDocumentObject obj)
        {
            if (obj == null)
                throw new Diagnostics.LoggedException("ObjectProxy.DrawUnsafe()", "Null object cannot be drawn.");

            var attributes = obj.Attributes;
            // The first layout exists only to measure the bounds and pivot at the object's current
            // position.
            attributes.Layout(Shape.Default);

            var bounds = attributes.Bounds.ToRectangle();
            var pivot = attributes.Pivot.ToPoint();

            // Casting truncates the scaled size, so a width of 101 at scale 1.5 gives 151 pixels.
            var oWidth = (int)(bounds.Width * scale);
            var oHeight = (int)(bounds.Height * scale);

            // Moving the pivot by the negated top-left corner shifts the bounds to start at the
            // origin. For example, bounds at left -40 and top 25 move the pivot by (40, -25). The
            // layout is then run again so the bounds reflect the moved pivot.
            var hOffset = -bounds.Left;
            var vOffset = -bounds.Top;

            attributes.Pivot = attributes.Pivot.Move(hOffset, vOffset);
            attributes.Layout(Shape.Default);

            // Padding is added on both sides, so a 151-pixel width with padding 10 gives a
            // 171-pixel bitmap.
            var bitmap = new Bitmap(oWidth + 2 * padding, oHeight + 2 * padding, PixelFormat.Format32bppRgba);
            using (var graphics = new Graphics(bitmap))
            {
                graphics.Clear(null);

                graphics.ScaleTransform(scale);
                // The offset is divided by the scale so that, once scaled, it equals the padding
                // in pixels. For example, padding 10 at scale 2 gives 5 units.
                graphics.TranslateTransform(padding / scale, padding / scale);
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                var context = Context.CreateFromGraphics(graphics);
                attributes.Draw(context, Skin.DefaultLit);
            }

            return bitmap;
        }

        internal void DrawDirect(Graphics graphics, RectangleF frame, Action<Graphics, IDocumentObject> underlay = null, Action<Graphics, IDocumentObject> overlay = null, Skin skin = null)
        {
            DrawDirect(Emit(), graphics, frame, underlay, overlay, skin);
        }

        /// <summary>
        /// Fits the object into the frame, centred, without changing the caller's transform. A null
        /// object draws nothing.
        /// </summary>
        internal static void DrawDirect(IDocumentObject obj, Graphics graphics, RectangleF frame, Action<Graphics, IDocumentObject> underlay = null, Action<Graphics, IDocumentObject> overlay = null, Skin skin = null)
        {
            if (obj == null)
                return;

            skin = skin ?? Skin.DefaultLit;

            var attributes = obj.Attributes;
            attributes.Layout(skin.Shape);
            var bounds = attributes.Bounds;

            // Taking the smaller ratio keeps the aspect ratio, and the 2 caps any enlargement. A
            // 100x60 frame with 50x20 bounds gives 2 and 3, so s is 2; 200x50 bounds give 0.5 and
            // 1.2, so s is 0.5.
            var x = frame.Width / bounds.Width;
            var y = frame.Height / bounds.Height;

            var s = Maths.Min(x, y, 2f);

            // Scaling about the bounds centre leaves that centre in place, so this translation
            // alone moves it onto the frame centre.
            var transX = frame.MiddleX - bounds.MiddleX;
            var transY = frame.MiddleY - bounds.MiddleY;

            // The saved transform is restored at the end, so the scale and translation affect only
            // this object and its underlay and overlay.
            graphics.SaveTransform();

            var transform = Matrix.Create();
            transform.Append(Matrix.FromScaleAt(s, s, bounds.MiddleX, bounds.MiddleY));
            transform.Append(Matrix.FromTranslation(transX, transY));
            graphics.MultiplyTransform(transform);

            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

            var context = Context.CreateFromGraphics(graphics);

            // The underlay is drawn before the object and the overlay after it, in the same
            // transformed space, so they appear beneath and above it.
            underlay?.Invoke(graphics, obj);
            attributes.Draw(context, skin);
            overlay?.Invoke(graphics, obj);

            graphics.RestoreTransform();
        }

        #endregion

    }

}
