/*
 * Offsets a closed curve within a plane by the ribbon method. A signed distance chooses the inward
 * or outward side, and a blend radius is passed on for resolving self-intersections. The plane
 * comes from the optional input, or else from fitting the curve, and the absolute tolerance pin
 * supplies the offset tolerance. Process turns the sign into a side point: it steps half the
 * distance either way from the curve's start, perpendicular to the seam tangent in the plane.
 * Whichever point lies on the wanted side is handed to RibbonOffset.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace CurveComponents.Freeform
{
    [Author("ObleDor")]
    [IoId("00000000-1404-4f8d-b2be-8dec8fd5c211")]
    public sealed class RibbonOffset : Component, IPinCushion
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="RibbonOffset"/> class.
        /// </summary>
        public RibbonOffset()
          : base(new Nomen("Ribbon Offset", "Offset a curve using the ribbon method.", "Curve", "Freeform", 5))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonOffset"/> class.
        /// </summary>
        /// <param name="reader">The reader from which to read.</param>
        public RibbonOffset(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Inputs.

            ((Parameter)inputs.AddCurve(
                "Curve",
                "Cr",
                "Closed curve to offset.",
                Access.Item))
                .Set(Curve.CreateControlPointCurve(new[]
                {
                    new Point3d(0, 0, 0),
                    new Point3d(0, 2, 1),
                    new Point3d(2, 2, 0),
                    new Point3d(2, 0, 1),
                    new Point3d(0, 0, 0)
                }));

            ((Parameter<double>)inputs.AddNumber(
                "Distance",
                "Ds",
                "Offset distance. Positive distances indicate offsets towards the outside.",
                Access.Item))
                .Set(0.5);

            ((Parameter<double>)inputs.AddNumber(
                "Blend Radius",
                "Rd",
                "Blend radius for self-intersection resolution. Usually the same as distance.",
                Access.Item))
                .Set(0.5);

            inputs.AddPlane(
                "Plane",
                "Pl",
                "Optional offset plane cue.",
                Access.Item,
                Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            // Outputs.

            outputs.AddCurve(
                "Curve",
                "Cr",
                "Offset curve.",
                Access.Item);
        }

        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            // Fetch.

            access.GetItemWithCurveAssistant(0, out object γ, out var γa);

            access.GetItem(1, out double d);

            access.GetItem(2, out double b);

            access.GetTolerance(out double τ);

            // Solve.

            if (Math.Abs(d) < 1e-32)
            {
                // A distance of practically zero returns the input untouched, before the closure
                // and plane checks run.
                access.SetItem(0, γ);
                return;
            }

            if (!γa.IsClosed(γ))
            {
                access.AddError("Open input curve.", "The ribbon offset methods only works on closed curves.");
                return;
            }

            double δ = 0;
            // A plane given as input is used as is. Otherwise one is fitted from the curve, and a
            // curve without a valid fitted plane stops with an error.
            if (!access.GetItem<Plane>(3, out var π))
            {
                γa.IsPlanar(γ, out π, out δ);
                if (!π.IsValid)
                {
                    access.AddError("Non-planar input curve.", "Input curve does not have a clear plane. You must specify one yourself.");
                    return;
                }
            }

            // The sign survives only as the inside flag. Distance and blend radius are passed on
            // as magnitudes, so a blend radius of -0.5 acts as 0.5.
            var inside = d < 0;
            d = Math.Abs(d);
            b = Math.Abs(b);

            var Γ = γa.ConvertToRhinoCurve(γ);

            var origin = Γ.PointAtStart;
            // Adding the start and end tangents of the closed curve gives a direction across the
            // seam. Projecting it into the plane and crossing it with the normal gives a
            // perpendicular that lies in the plane.
            var tangent = Γ.TangentAtStart + Γ.TangentAtEnd;
            tangent.Transform(Transform.PlanarProjection(π));
            var perp = Vector3d.CrossProduct(tangent, π.Normal);
            perp.Unitize();
            // The two side points sit half the distance from the start, for example 0.25 away for
            // a distance of ±0.5.
            perp *= 0.5 * d;

            var A1 = origin + perp;
            var A2 = origin - perp;
            // Containment is tested in the plane with a tolerance of one percent of the distance.
            var cA1 = Γ.Contains(A1, π, 0.01 * d);
            var cA2 = Γ.Contains(A2, π, 0.01 * d);

            // When exactly one side point lies on the wanted side, it becomes the origin. If both
            // or neither do, A1 is used.
            if (inside)
            {
                if (cA1 == PointContainment.Inside && cA2 != PointContainment.Inside)
                    origin = A1;
                else if (cA2 == PointContainment.Inside && cA1 != PointContainment.Inside)
                    origin = A2;
                else
                    origin = A1;
            }
            else
            {
                if (cA1 == PointContainment.Outside && cA2 != PointContainment.Outside)
                    origin = A1;
                else if (cA2 == PointContainment.Outside && cA1 != PointContainment.Outside)
                    origin = A2;
                else
                    origin = A1;
            }

            // The origin point and the plane normal tell RibbonOffset which side to offset toward,
            // and the pin tolerance sets its accuracy.
            var Ηr = Γ.RibbonOffset(d, b, origin, π.Normal, τ);
            access.SetItem(0, Ηr);
        }
    }
}
