/*
 * Holds a plane plus optional axis colours, line colour and grid line count read from a meta
 * dictionary. Each colour has a Has flag that is set only when its entry reads as an Eto colour,
 * so the default colour is left otherwise. DisplayCache.Create passes arrays of these to a
 * PlaneDisplayCache.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace Grasshopper2.Display
{
    /// <summary>
    /// Plane display aggregate.
    /// </summary>
    public struct DisplayPlane
    {
        public Plane Plane;
        public bool HasXAxisColour;
        public bool HasYAxisColour;
        public Color XAxisColour;
        public Color YAxisColour;
        public bool HasLineColour;
        public Color LineColour;
        public int LineCount;

        public DisplayPlane(Plane plane, MetaData meta)
        {
            Plane = plane;
            // The grid line count is 2 when meta is null or empty or has no grid-lines entry.
            LineCount = 2;
            LineColour = default;
            HasLineColour = false;
            XAxisColour = default;
            HasXAxisColour = false;
            YAxisColour = default;
            HasYAxisColour = false;

            if (meta.IsNullOrEmpty() is false)
            {
                if (meta.Get(StandardNames.Display.XAxis, out global::Eto.Drawing.Color xc))
                {
                    XAxisColour = xc.ToGdi();
                    HasXAxisColour = true;
                }

                if (meta.Get(StandardNames.Display.YAxis, out global::Eto.Drawing.Color yc))
                {
                    YAxisColour = yc.ToGdi();
                    HasYAxisColour = true;
                }

                // The line colour is looked up under both colour key spellings the display names
                // define.
                if (meta.Get(StandardNames.Display.Colour, StandardNames.Display.Color, out global::Eto.Drawing.Color c))
                {
                    LineColour = c.ToGdi();
                    HasLineColour = true;
                }

                // Counts below one are raised to one, so a stored 0 or -3 gives 1 while 5 stays 5.
                if (meta.Get(StandardNames.Display.GridLines, out int lc))
                    LineCount = Math.Max(lc, 1);
            }
        }
    }
}
