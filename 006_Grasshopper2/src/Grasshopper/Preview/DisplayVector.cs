using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System.Drawing;
using static Grasshopper.Data.Meta.StandardNames;

namespace Grasshopper.Preview
{
    /// <summary>
    /// Vector preview. Style selects how the arrow is scaled: 0 is world length, 1 is divided by
    /// pixel scale, 2 ends at the base, 3 starts at the base.
    /// </summary>
    public struct DisplayVector
    {
        public readonly Line Axis;
        public readonly int Style;

        public DisplayVector(Line axis, MetaData meta)
        {
            Style = 0;
            Width = 1;
            Axis = axis;
            Colour = Color.Black;

            HasWidth = false;
            HasColour = false;

            // Decorate settings from metadata
            if (!meta.IsNullOrEmpty())
            {
                // Style: Integer
                if (meta.Get(Display.ArrowStyle, out int style))
                  Style = style.Clip(0, 3);

                // Colour: Colour or Color
                if (meta.Get(Display.Colour, Display.Color, out Eto.Drawing.Color colour))
                  (HasColour, Colour) = (true, colour.ToGdi());

                // Width: Numeric
                if (meta.Get(Display.Width, out double width))
                  (HasWidth, Width) = (true, (float)width);

                // Width: Integer
                else
                  if(meta.Get(Display.Width, out int iWidth))
                    (HasWidth, Width) = (true, iWidth);
            }
        }

        public bool HasColour { get; set; }
        public Color Colour { get; set; }
        public readonly bool HasWidth;
        public readonly float Width;

        public static void Draw(DisplayPipeline pipeline, Line axis, Color colour,
            float width, int style)
        {
            // Sanitise settings and decide on an early escape if we do not need to draw
            if (width <= 0) return;
            if (colour.A == 0) return;

            // Any style outside 0..3 draws nothing.
            switch (style)
            {
                case 0: Draw0(pipeline, axis, colour, width); break;
                case 1: Draw1(pipeline, axis, colour, width); break;
                case 2: Draw2(pipeline, axis, colour, width); break;
                case 3: Draw3(pipeline, axis, colour, width); break;
            }
        }

        // Draw vectors in their proper scale.
        static void Draw0(DisplayPipeline pipeline,
            Line axis, Color colour, float width)
        {
            pipeline.DrawArrow(axis, 0.1, colour, width);
        }

        static void Draw1(DisplayPipeline pipeline,
            Line axis, Color colour, float width)
        {
            var v = axis.Direction;

            // Very short vectors are not rescaled. The arrow is drawn as given.
            if (v.Length < 1e-32)
                // They can still draw a null vector
                pipeline.DrawArrow(axis, 0.1, colour, width);
            else
            {
                // Get pixel scale
                pipeline.Viewport.GetWorldToScreenScale(axis.From, out double px);

                // Divides the world vector by the world-to-screen factor. For example, px 4 turns
                // a vector of length 8 into 2.
                v /= px;
                axis.To = axis.From + v;
            }

            pipeline.DrawArrow(axis, 0.1, colour, width);
        }

        // Draw vectors at a screen-constant scale, ending at application point.
        static void Draw2(DisplayPipeline pipeline,
            Line axis, Color colour, float width)
        {
            var v = axis.Direction;
            var l = v.Length;

            // Zero-length vectors have no direction to offset along, so nothing is drawn.
            if (l < 1e-32) return;

            // Get pixel scale
            pipeline.Viewport.GetWorldToScreenScale(axis.From, out double px);

            // Get camera direction
            var c = pipeline.Viewport.CameraDirection;

            // Compute a displacement vector, perpendicular to projected vector
            // and camera direction, at a pixel-constant length
            var d = Vector3d.CrossProduct(v, c);

            // Unitize fails when v is parallel to the camera direction, and the arrow is skipped.
            if (!d.Unitize()) return;

            d *= l / px;

            // The line runs from the offset point back to From, so the arrow head lands on the
            // application point.
            axis = new Line(axis.From + d, axis.From);
            pipeline.DrawArrow(axis, 0.2, colour, width);
        }

        // Draw vectors at a screen-constant scale, starting at their base.
        static void Draw3(DisplayPipeline pipeline,
            Line axis, Color colour, float width)
        {
            var v = axis.Direction;
            var l = v.Length;

            if (l < 1e-32) return;

            // Get pixel scale
            pipeline.Viewport.GetWorldToScreenScale(axis.From, out double px);

            // Get camera direction
            var c = pipeline.Viewport.CameraDirection;

            // Compute a displacement vector, perpendicular to projected vector
            // and camera direction, at a pixel-constant length
            var d = Vector3d.CrossProduct(v, c);
            if (!d.Unitize()) return;

            d *= l / px;

            // Unlike Draw2, the arrow starts at From and points away along the offset.
            axis.To = axis.From + d;
            pipeline.DrawArrow(axis, 0.2, colour, width);
        }
    }
}
