/*
 * Computes how much of a region a disc of the given radius covers, by delegating to
 * Region.RollingBall with the component tolerance and the solution token. When a start point is
 * supplied, the overload that also takes that point is used. A radius whose magnitude is within
 * tolerance, or below 0.001, skips the computation and returns the input region unchanged. Only
 * the within-tolerance case adds a warning.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

namespace IntersectComponents.Regional
{
    /// <summary>
    /// Compute the rolling disc coverage of a region.
    /// </summary>
    [IoId("00000000-dbc9-460a-ae36-86bd5eb74152")]
    [Author("ObleDor")]
    public sealed class RegionRollingDisc : Component, IPinCushion
    {
        /// <summary>
        /// Public default constructor.
        /// </summary>
        public RegionRollingDisc()
          : base(new Nomen("Rolling Disc", "Compute the rolling disc coverage of a region.", "Intersect", "Region", 50, Rank.Obscure))
        {
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        public RegionRollingDisc(IReader reader)
          : base(reader)
        {
        }

        /// <summary>
        /// Provide component inputs.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            // The first and last points coincide, so the default polyline is closed and can bound
            // a region.
            Point3d[] pts = new Point3d[]
            {
                new(0.0, 0.0, 0.0),
                new(8.0, 0.0, 0.0),
                new(8.0, 2.0, 0.0),
                new(3.0, 3.0, 0.0),
                new(2.0, 8.0, 0.0),
                new(0.0, 8.0, 0.0),
                new(0.0, 0.0, 0.0),
            };

            var region = Region.CreateFromCurves(new PolylineCurve(pts));

            inputs.AddRegion("Region", "Rg", "Region to operate on.").Set(region);
            inputs.AddNumber("Radius", "Rd", "Radius of rolling disc.", new UiNumber(2, 1, 0, 10));
            inputs.AddPoint("Point","Pt","Optional start point for limiting the rolling disc region.", requirement:Requirement.MayBeMissing);
        }

        /// <summary>
        /// Describe component outputs.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddRegion("Coverage", "Cv", "Part of region covered by the disc.");
        }

        /// <summary>
        /// Exposes the absolute tolerance pin; Process reads the tolerance and passes it on to
        /// RollingBall.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
            }
        }

        /// <summary>
        /// Core calculation procedure.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Region? region);
            access.GetItem(1, out double radius);
            // The return value records whether a start point was supplied; it picks the
            // RollingBall overload below.
            bool ok = access.GetItem(2, out Point3d start);
            access.GetTolerance(out double tol);

            // Compares the magnitude, so a negative radius is checked the same way. With tol =
            // 0.01, a radius of 0.005 warns and passes the region through.
            if (Math.Abs(radius) <= tol)
            {
                access.AddWarning("Tiny Radius", "The disc radius must exceed the absolute tolerance.");

                access.SetItem(0, region);
                return;
            }

            // This fixed floor catches tiny radii when the tolerance is smaller still. With tol =
            // 1e-5, a radius of 5e-4 returns the region silently, without a warning.
            if (Math.Abs(radius) < 1E-3)
            {
                access.SetItem(0, region);
                return;
            }

            if (ok)
            {
                var covered = region.RollingBall(radius, tol, start, access.Solution.Token);
                access.SetItem(0, covered);
            }
            else
            {
                var covered = region.RollingBall(radius, tol, access.Solution.Token);
                access.SetItem(0, covered);
            }
        }
    }
}
