/*
 * Holds one curve with its wire kind and optional display overrides read from a meta dictionary.
 * The constructor starts from defaults (stroke 1, black, no dash pattern). It sets each Has flag
 * only when the matching meta entry is read, so drawing code can tell an explicit value from a
 * default. DisplayCache.Create hands arrays of these to a CurveDisplayCache.
 */
using System;
using System.Drawing;
using Eto.Drawing;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.Geometry;
using Color = System.Drawing.Color;

namespace Grasshopper2.Display
{
    /// <summary>
    /// Curve display primitive.
    /// </summary>
    public class DisplayCurve
    {
        #region fields

        public readonly Curve Curve;
        public readonly CurveKind Kind;
        public bool HasColour;
        public Color Colour;
        public bool HasStroke;
        public float Stroke;
        public bool HasPattern;
        public Dash8 Pattern;

        #endregion

        #region construction

        /// <summary>
        /// Create a new curve display primitive.
        /// </summary>
        /// <param name="curve">Curve.</param>
        /// <param name="kind">Kind of curve wire.</param>
        /// <param name="meta">Meta.</param>
        public DisplayCurve(Curve curve, CurveKind kind, MetaData meta)
        {
            // A null curve is rejected here, so Curve is never null once constructed.
            Curve = curve ?? throw new ArgumentNullException(nameof(curve));
            Kind = kind;
            // These defaults stay in place when meta is null or empty, and every Has flag then
            // stays false.
            Stroke = 1;
            Colour = Color.Black;
            Pattern = null;
            HasStroke = false;
            HasColour = false;
            HasPattern = false;

            //parse the meta dictionary
            if (meta.IsNullOrEmpty() is false)
            {
                //get colour
                if (meta.Get(StandardNames.Display.Colour, StandardNames.Display.Color, out global::Eto.Drawing.Color c))
                {
                    Colour = c.ToGdi();
                    HasColour = true;
                }

                //get stroke
                if (meta.Get(StandardNames.Display.Stroke, out double s))
                {
                    // A double stroke is tried first; the int lookup runs only if that fails, so a
                    // width stored as either type sets the stroke.
                    Stroke = (float)s;
                    HasStroke = true;
                }
                else if (meta.Get(StandardNames.Display.Stroke, out int i))
                {
                    Stroke = i;
                    HasStroke = true;
                }

                //get dash pattern
                if (meta.Get(StandardNames.Display.Dashes, out object o) &&
                    StandardNames.Display.ParseDashPattern(o, out Dash8 d))
                {
                    // The pattern is taken only when the dashes entry exists and parses into a
                    // Dash8; otherwise Pattern stays null and HasPattern false.
                    Pattern = d;
                    HasPattern = true;
                }
            }
        }

        /// <summary>
        /// The constructor does not set the pens, so both start null.
        /// </summary>
        internal DisplayPen StandardPen { get; set; }

        internal DisplayPen SelectedPen { get; set; }
        #endregion
    }
}
