/*
 * Pulls each polyline vertex toward the midpoint of its two neighbours, scaled by a strength
 * factor. Each move is capped at a motion limit, and the total distance moved is reported. Process
 * writes into a copy while reading neighbours from the original, so within one pass every vertex
 * is smoothed against unsmoothed neighbours. Open polylines keep their end vertices fixed. Closed
 * ones also smooth the shared start and end vertex and keep the two equal.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino;
using Rhino.Geometry;

namespace CurveComponents.Polygons
{
    /// <summary>
    /// "Smooth Polyline" component.
    /// </summary>
    [IoId("00000000-b68e-4d01-95e9-6adfc001c609")]
    [Author("ObleDor")]
    public sealed class SmoothPolyline : Component
    {
        public SmoothPolyline()
          : base(new Nomen("Smooth Polyline", "Smooth the vertices of a polyline by " +
            "averaging them out with their neighbours.", "Curve", "Line", 50))
        { }

        public SmoothPolyline(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPolyline("Polyline", "Pl", "Polyline to smooth.", Access.Item);
            inputs.AddNumber("Strength", "St", "Smoothing strength as a factor between " +
              "zero for no smoothing, and one for full smoothing.",
              new UiNumber(3, 0.5m, 0.0m, 1.0m), Access.Item);
            inputs.AddNumber("Motion Limit", "Lm", "Maximum distance a vertex is allowed " +
              "to move from its initial location.", Access.Item).Set(double.PositiveInfinity);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPolyline("Polyline", "Pl", "Smoothed polyline.", Access.Item);
            outputs.AddNumber("Deviation", "Dv", "Total movement of all smoothed " +
              "vertices.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Polyline poly);
            access.GetItem(1, out double strength);
            access.GetItem(2, out double limit);
            // The limit is made non-negative first. After that, a limit of zero returns the input
            // unchanged with zero deviation. The default of positive infinity means moves are
            // never capped.
            access.RectifyNonNegative(ref limit, "motion limit");

            // Early escape if movement is physically impossible
            if(limit <= 0)
            {
                access.SetItem(0, poly);
                access.SetItem(1, 0.0);
                return;
            }

            var smoothPoly = poly.Duplicate();
            // The local Smooth function captures this variable and adds each vertex's actual move
            // distance to it.
            double deviation = 0;

            // Smoothing for 3D vertices
            Point3d Smooth(Point3d vertex, Point3d prev, Point3d next)
            {
                // Worked case: prev (0,0), next (2,0), vertex (1,2) and strength 0.5 give average
                // (1,0) and mod (0,-1). The vertex moves to (1,1) and deviation grows by 1. With a
                // limit of 0.5 the move is shortened to 0.5 and deviation grows by 0.5.
                var average = 0.5 * prev + 0.5 * next;
                var mod = strength * (average - vertex);

                // Verify if vertex will actually be moved
                if(mod.IsTiny())
                    return vertex;

                // Adjust modifier if it is past the movement limit
                if(mod.Length > limit)
                {
                    // Unitizing and then scaling keeps the direction of the move but sets its
                    // length to exactly the limit, which is also the amount added to deviation.
                    mod.Unitize();
                    mod *= limit;
                    deviation += limit;
                }
                else deviation += mod.Length;
                
                return vertex + mod;
            }

            // Smooth internal vertices
            for(int i = 1; i < poly.Count - 1; i++)
                smoothPoly[i] = Smooth(poly[i], poly[i - 1], poly[i + 1]);

            // Smooth junction point
            if (poly.IsClosed)
            {
                // In a closed polyline the last vertex repeats the first, so vertex 0 takes final
                // - 1 and 1 as its neighbours. The last vertex is then copied from it, which keeps
                // the polyline closed and counts the junction's movement once.
                int final = poly.Count - 1;
                smoothPoly[0] = Smooth(poly[0], poly[final - 1], poly[1]);
                smoothPoly[final] = smoothPoly[0];
            }

            access.SetItem(0, smoothPoly);
            access.SetItem(1, deviation);
        }
    }
}
