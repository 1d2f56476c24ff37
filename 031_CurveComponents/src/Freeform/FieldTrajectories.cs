using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using static Rhino.RhinoMath;
using FieldSample = (int samplecontext, Rhino.Geometry.Vector3d vector);

namespace CurveComponents.Freeform
{
    /// <summary>Build a set of trajectories through a field.</summary>
    [IoId("00000000-576f-4d07-81dc-0a1de5deb568")]
    [Author("ObleDor")]
    // ReSharper disable once UnusedType.Global
    public sealed class FieldTrajectories : Component, IPinCushion
    {
        /// <summary>Reasons for terminating a trajectory.</summary>
        public enum TrajectoryStoppingReason
        {
            /// <summary>No reason provided or no stopping has occurred yet.</summary>
            Noreason = 0,

            /// <summary>The trajectory ran out of allowable boundary.</summary>
            Boundary_Crossed = 1,

            /// <summary>The operation was aborted for some reason (i.e. was stuck).</summary>
            Aborted = 2,

            /// <summary>The computation exceeded a length threshold.</summary>
            Too_long = 3,

            /// <summary>The trajectory was too short.</summary>
            Too_short = 4,

            /// <summary>The trajectory was too close to some external object.</summary>
            Too_close = 5,

            /// <summary>The computation was cancelled externally.</summary>
            Cancelled = 6,

            /// <summary>The trajectory doubled back on itself.</summary>
            Spiralling = 7,

            /// <summary>The trajectory wanted to be too close to an existing trajectory.</summary>
            Too_dense = 8,

            /// <summary>The trajectory curled up and met itself.</summary>
            Closed_trajectory = 9,

            /// <summary>An internal error arose with the curve solver.</summary>
            Unknown_internal = 10,

            /// <summary>The trajectory got itself into a situation where it could not continue.</summary>
            Stuck = 11
        }

        /// <summary>Initialises a new instance of this component.</summary>
        public FieldTrajectories()
            : base(new Nomen("Field Trajectories", "Solve a series of particle trajectories through a vector field.", "Vector", "Field"))
            { }

        /// <summary>Deserialisation constructor.</summary>
        /// <param name="reader">Deserialisation reader.</param>
        public FieldTrajectories(IReader reader)
            : base(reader)
            { }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            // Default field and a 10 x 10 x 10 box centred on the origin, so the default seeds
            // land inside the field.
            var def = new SimplexVectorField(Plane.WorldXY, 1, 1, 0.5, 2.0, 0.5);
            var boundary = new Box(Plane.WorldXY, new Interval(-5.0, 5.0), new Interval(-5.0, 5.0), new Interval(-5.0, 5.0));

            inputs.AddField("Field", "Fl", "Vector field to sample.")
                .Set(def);
            inputs.AddBox("Boundary", "Bn", "Boundary for trajectory curves.")
                .Set(boundary);
            inputs.AddPoint("Seeds", "Pt", "Optional seed points. If specified, this overrides the count.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddInteger("Count", "Cn", "Number of trajectories.", new UiInteger(100, 1, 500));
            inputs.AddNumber("Separation", "Ms", "Minimal separation between trajectory curves.")
                .Set(0.5);
            inputs.AddEnum<FieldUtilities.FieldLineDirection>("Directional behavour", "Di", "Direction in which to solve (forward/backward/alternating/both)", FieldUtilities.FieldLineDirection.Forward);
            inputs.AddBoolean("Unitise", "Un", "Unitise the vector field")
                .Set(false);
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPolyline("Trajectory", "Tr", "Trajectory polylines.", Access.Twig);
            outputs.AddEnum<TrajectoryStoppingReason>("Stopping Reasons", "Rs", "The reason for terminating each trajectory.", Access.Twig);
        }

        /// <inheritdoc />
        public IEnumerable<Guid> SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
                yield return RelativeTolerancePin.Id;
            }
        }

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field field);
            access.GetItem(1, out Box boundary);
            access.GetTwig(2, out Twig<Point3d> sP);
            access.GetItem(3, out int sampleCount);
            access.GetItem(4, out double separation);
            access.GetItem(5, out FieldUtilities.FieldLineDirection solveDirection);
            access.GetItem(6, out bool unitise);
            access.GetTolerance(out double absolute, out double relative);

            // At least one trajectory is always requested, since the random seed array is sized by
            // this count.
            access.RectifyDomain(ref sampleCount, (1, int.MaxValue), "Sample count");
            access.RectifyNonNegative(ref separation, "trajectory separation");

            // Seeds supplied by the user take precedence; only when none arrive are random points
            // spread through the box, one per unit of count.
            if (sP is null || sP.LeafCount == 0)
            {
                var rnd = RandomEngine.Default.CreateInstance();
                var probes = new Point3d[sampleCount];
                for (int i = 0; i < sampleCount; i++)
                {
                    // Box.PointAt takes normalised coordinates, so each random triple in [0,1)
                    // maps to a point inside the box.
                    probes[i] = boundary.PointAt(rnd.NextDouble(), rnd.NextDouble(), rnd.NextDouble());
                }
                sP = Garden.TwigFromValues(probes);
            }

            access.Solution.Id.GetHashCode(out long hashKey);
            // Context 0 marks a valid field sample; context 1 with an unset vector tells the
            // solver the point has left the boundary.
            var stepDelegate = new Func<Point3d, FieldSample>(p =>
            {
                return boundary.Contains(p)
                    ? (0, field.VectorAt(p))
                    : (1, Vector3d.Unset);
            });

            // Step size 0.01 is fixed. The length cap is five times the box diagonal, e.g. a
            // 10-unit cube gives about 5 x 17.32 = 86.6.
            var result = FieldUtilities.ODEsolver(
                rootHash: null, 
                hashKey, 
                stepDelegate,
                sP.NonNullItems, 
                0.01,
                separation,
                5.0 * boundary.PointAt(0, 0, 0).DistanceTo(boundary.PointAt(1, 1, 1)),
                sP.ItemCount,
                absolute,
                relative,
                separation == 0.0,
                solveDirection,
                unitise, 
                false,
                out var reasons);
            // Keeps the delegate reachable until the solver has returned.
            GC.KeepAlive(stepDelegate);

            // A trajectory with fewer than two points cannot form a polyline, so it is nulled
            // while its slot, and the matching reason, are kept.
            for (int i = 0; i < result.Length; i++)
            {
                if (!(result[i] is null) && result[i].Count < 2)
                {
                    result[i] = null;
                }
            }
            access.SetTwig(0, result);
            // Stopping reasons come back as integers and are cast straight onto the enum, so the
            // enum values must match the solver's codes.
            access.SetTwig(1, reasons.Convert<int, TrajectoryStoppingReason>(ToEnum));
        }

        /// <summary>Converts a trajectory stopping reason to a typed enum.</summary>
        /// <param name="reason">Reason of stopping integer to map to enum.</param>
        /// <returns>The typed reason.</returns>
        private static TrajectoryStoppingReason ToEnum(int reason) => (TrajectoryStoppingReason)reason;
    }
}
