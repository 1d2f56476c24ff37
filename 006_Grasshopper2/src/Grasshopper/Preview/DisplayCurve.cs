/*
 * Turns a curve plus optional metadata into preview settings and draws a curve with a given
 * colour, width and dash pattern. The constructor starts from defaults of width 1, black and no
 * pattern, and overrides each one only when the metadata yields a value. Each override also sets
 * the matching Has flag, so a caller can tell an explicit setting from a default. Draw is static
 * and takes the resolved values as arguments, so callers pick between these settings and their own
 * fallbacks before drawing.
 */
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using System;
using System.Drawing;
using static Grasshopper.Data.Meta.StandardNames;

namespace Grasshopper.Preview
{
    public struct DisplayCurve
    {
        public readonly Rhino.Geometry.Curve Curve;
        public readonly CurveKind Kind;

        public DisplayCurve(Rhino.Geometry.Curve curve, CurveKind kind, MetaData meta)
        {
            Curve = curve ?? throw new ArgumentNullException("curve");
            Kind = kind;

            // Set defaults
            Width = 1;
            Colour = Color.Black;
            Pattern = null;

            HasWidth = false;
            HasColour = false;
            HasPattern = false;

            // Decorate settings from metadata
            if (!meta.IsNullOrEmpty())
            {
                // Colour: Colour or Color
                if (meta.Get(Display.Colour, Display.Color, out Eto.Drawing.Color colour))
                  (HasColour, Colour) = (true, colour.ToGdi());

                // Width: Numeric
                if (meta.Get(Display.Width, out double width))
                  (HasWidth, Width) = (true, (float)width);

                // Width: Integer
                else
                  if (meta.Get(Display.Width, out int iWidth))
                  (HasWidth, Width) = (true, iWidth);

                // Pattern
                if (meta.Get(Display.Dashes, out object dashes)
                    && Display.ParseDashPattern(dashes, out float[] dp))
                  (HasPattern, Pattern) = (true, dp);
            }
        }

        /// <summary>
        /// Colour and its flag are settable properties, unlike width and pattern, so a copy of the
        /// struct can have its colour replaced after construction.
        /// </summary>
        public bool HasColour { get; set; }
        public Color Colour { get; set; }
        public readonly bool HasWidth;
        public readonly bool HasPattern;
        public readonly float Width;
        public readonly float[] Pattern;

        public static void Draw(DisplayPipeline pipeline, Rhino.Geometry.Curve curve,
            Color colour, float width, float[] pattern)
        {
            // Sanitise settings and decide on an early escape if we do not need to draw
            if (width <= 0) return;
            // A zero or negative width, or a fully transparent colour, would show nothing, so no
            // pen is built at all. A width of 0.5 still draws.
            if (colour.A == 0) return;

            var pen = new DisplayPen()
            {
                Color = colour,
                Thickness = width,
                CapStyle = LineCapStyle.Round,
                JoinStyle = LineJoinStyle.Round,
            };

            if (pattern is object)
            {
                // Without a pattern the pen stays solid. With one, the dashes run along the whole
                // curve instead of restarting at each segment. They are measured in screen units,
                // so they keep their on-screen size while zooming.
                pen.PatternBySegment = false;
                pen.PatternLengthInWorldUnits = false;
                pen.SetPattern(pattern);
            }

            pipeline.DrawCurve(curve, pen);
        }
    }
}
