/*
 * Measures the two opposite angles between two vectors after projecting both into a plane's local
 * 2D coordinates. It reports errors instead of outputs when a projection fails, is zero-length, or
 * the angle cannot be determined.
 */
using System;
using System.Linq;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Vectors
{
    [IoId("00000000-cef7-427f-85e7-e105604b9a24")]
    [Author("ObleDor")]
    public sealed class VectorAngle2D : Component
    {
        public VectorAngle2D() : base(new Nomen("Vector Angle 2D", "Measure the angle between vectors in a plane.", "Vector", "Vector", 5, Rank.Normal)) { }
        public VectorAngle2D(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddVector("First Vector", "Va", "First vector for angle measurement.").Set(Vector3d.XAxis);
            inputs.AddVector("Second Vector", "Vb", "Second vector for angle measurement.").Set(Vector3d.YAxis);
            inputs.AddPlane("Plane", "Pl", "Plane in which to measure angles.").Set(Plane.WorldXY);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddAngle("Clockwise Angle", "CW", "Angle from A to B in the clockwise direction on the plane.");
            outputs.AddAngle("Anti-clockwise Angle", "AW", "Angle from B to A in the anti-clockwise direction on the plane.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Vector3d a);
            access.GetItem(1, out Vector3d b);
            access.GetItem(2, out Plane p);

            // The closest parameter of Origin + a gives the plane-local coordinates of a's
            // projection onto the plane.
            if (!p.ClosestParameter(p.Origin + a, out double ax, out double ay))
            {
                access.AddError("Invalid first vector.", "First vector could not be projected onto the plane.");
                return;
            }
            if (!p.ClosestParameter(p.Origin + b, out double bx, out double by))
            {
                access.AddError("Invalid second vector.", "Second vector could not be projected onto the plane.");
                return;
            }
            // The threshold is tiny, so only projections that are essentially exactly zero are
            // rejected, such as a vector along the plane normal.
            if (Math.Abs(ax) < 1e-64 && Math.Abs(ay) < 1e-64)
            {
                access.AddError("Perpendicular first vector.", "Projection of first vector onto plane is zero-length.");
                return;
            }
            if (Math.Abs(bx) < 1e-64 && Math.Abs(by) < 1e-64)
            {
                access.AddError("Perpendicular second vector.", "Projection of second vector onto plane is zero-length.");
                return;
            }

            Vector2d a2 = new Vector2d(ax, ay);
            Vector2d b2 = new Vector2d(bx, by);
            // When Angle returns false, an error is reported and neither output is set.
            if (a2.Angle(b2, out double clockwise, out double anticlockwise))
            {
                access.SetItem(0, Angle.FromRadians(clockwise));
                access.SetItem(1, Angle.FromRadians(anticlockwise));
            }
            else access.AddError("Angle measurement failure.", "Angles between vectors could not be determined.");
        }
    }
}
