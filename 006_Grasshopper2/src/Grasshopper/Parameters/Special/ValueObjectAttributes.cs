/*
 * Attributes for a ValueObject parameter that draw it as a resizable capsule, 20 units high and 24
 * to 1000 units wide, with an output plug only. Text is drawn italic inside two 6-unit side bands.
 * When the text is wider than the space between the bands, it is scrolled by Slide, a 0..1
 * fraction stored in the owner's CustomValues. A horizontal pan changes Slide, and a double click
 * opens the owner's input window.
 */
using System;
using System.Linq;

using Eto.Drawing;

using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Parameters.Special
{
    /// <inheritdoc />
    public sealed class ValueObjectAttributes : ResizableAttributes<ValueObject>, Doc.IParameterAttributes, INestedNavigation
    {
        /// <summary>
        /// NaN marks that the value has not been read yet; the Slide getter loads it from the
        /// owner's CustomValues the first time.
        /// </summary>
        private float _slide = float.NaN;

        /// <inheritdoc />
        public ValueObjectAttributes(ValueObject owner)
            : base(owner, new SizeF(24F, 20F), new SizeF(1000F, 20F))
        {
        }

        #region IParameterAttributes

        /// <inheritdoc />
        bool Doc.IParameterAttributes.HasInlet => false;

        /// <inheritdoc />
        bool Doc.IParameterAttributes.HasOutlet => true;

        /// <inheritdoc />
        PointF Doc.IParameterAttributes.Inlet => Bounds.MiddleLeft;

        /// <inheritdoc />
        PointF Doc.IParameterAttributes.Outlet => Bounds.MiddleRight;

        /// <inheritdoc />
        IParameter Doc.IParameterAttributes.Owner => Owner;

        #endregion IParameterAttributes

        #region Properties

        public float Slide
        {
            get
            {
                float slide = _slide;
                if (float.IsNaN(slide))
                {
                    // The stored value falls back to 0 when "Slide" is not set, and is cached so
                    // later reads skip the lookup.
                    slide = (float)Owner.CustomValues.Get("Slide", 0.0);
                    _slide = slide;
                }

                return slide;
            }
            set
            {
                // Values are clamped to 0..1; an unchanged value returns early without writing to
                // CustomValues.
                value = value.Clip(0F, 1F);
                if (_slide.Equals(value)) return;

                _slide = value;
                Owner.CustomValues.Set("Slide", (double)value);
            }
        }

        #endregion Properties

        #region INestedNavigation

        /// <summary>
        /// Only horizontal panning is offered, which scrolls the text; zooming is refused below.
        /// </summary>
        MotionType INestedNavigation.MotionTypes => MotionType.PanHorizontal;

        RectangleF INestedNavigation.MotionBoundary => Bounds.AdjustSides(-6, 0);

        bool INestedNavigation.BeginPan(PointF from, out object state)
        {
            // The Slide at the start of the pan is kept as state, so each ContinuePan works from
            // it rather than accumulating changes.
            state = Slide;
            return true;
        }

        bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object state)
        {
            // The pan distance is turned into a fraction of the motion boundary width, e.g. dx 50
            // over a width of 200 gives 0.25.
            dx /= ((INestedNavigation)this).MotionBoundary.Width;

            // Dragging right lowers Slide; from 0.5 the example above gives 0.25, and the setter
            // clamps the result to 0..1.
            Slide = (float)state - dx;
            return true;
        }

        bool INestedNavigation.BeginZoom(PointF from, out object state)
        {
            state = null;
            return false;
        }

        bool INestedNavigation.ContinueZoom(PointF from, float factor, object state)
        {
            return false;
        }

        #endregion INestedNavigation

        #region Flex responses

        /// <inheritdoc />
        public override Response RespondToMouseDoubleClick(Eto.Forms.MouseEventArgs args)
        {
            Owner.ShowInputWindow();
            return Response.Handled;
        }

        #endregion Flex responses

        /// <summary>
        /// Reports the measured text width and a preferred capsule width for the given font.
        /// </summary>
        public void ComputeWidths(Font font, out float exactWidth, out float idealWidth)
        {
            string text = Owner.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                // Empty or whitespace text asks for 240 units and reports zero text width.
                idealWidth = 240F;
                exactWidth = 0.0F;
                return;
            }

            exactWidth = font.MeasureString(text).Width;
            // Adds 10 units of padding and clamps to 60..480, e.g. text 30 wide gives 40, clamped
            // up to 60.
            idealWidth = (exactWidth + 10F).Clip(60F, 480F);
        }

        #region Rendering
        /// <inheritdoc />
        protected override void Draw(Context context, Skin skin, Capsule capsule)
        {
            Shade shade = skin.Shades[Owner];
            SlabF slab = capsule.Slab;

            capsule.AddOutputPlug(Bounds.MiddleY, GripKind.Normal);
            capsule.DrawFaces(context.Graphics, skin, shade);
            capsule.DrawGrips(context.Graphics, skin);

            // Clipping to the capsule outline keeps scrolled text and the side bands inside the
            // shape; it is reset before the edges are drawn.
            context.Graphics.SetClip(slab.FormPath);

            // Translucent 6-unit bands at the left and right match the 6-unit inset used for the
            // text.
            context.Graphics.FillRectangle(new Color(0F, 0F, 0F, 0.1F),
              new RectangleF(Bounds.Left, Bounds.Top, 6, Bounds.Height));
            context.Graphics.FillRectangle(new Color(0F, 0F, 0F, 0.1F),
              new RectangleF(Bounds.Right - 6.0F, Bounds.Top, 6, Bounds.Height));

            string text = Owner.Text;
            if (!string.IsNullOrWhiteSpace(text))
            {
                Font font = skin.Shape.FontWord.ToEtoFont().Italicize();
                ComputeWidths(font, out float exactWidth, out float _);
                // The usable width excludes both 6-unit bands.
                float width = Bounds.Width - 12.0f;
                float uncover = exactWidth - width;
                float x;
                // Overflowing text is shifted left by Slide times the overflow, e.g. overflow 50
                // with Slide 0.4 gives -20; text that fits is centred instead, e.g. width 100 and
                // text 60 gives 20.
                if (uncover > 0)
                    x = -Slide * uncover;
                else
                    x = (width / 2F) - (exactWidth / 2F);
                // The offset is relative to the inner edge of the left band.
                x += Bounds.Left + 6.0F;

                context.Graphics.DrawText(font, shade.Text, new PointF(x, Bounds.Top + 1F), text);
            }

            context.Graphics.ResetClip();
            capsule.DrawEdges(context.Graphics, skin, shade);
        }
        #endregion Rendering
    }
}
