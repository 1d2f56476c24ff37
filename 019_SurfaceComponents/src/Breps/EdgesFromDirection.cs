/*
 * Finds the edges of a surface, brep or SubD whose tangent stays within an angular tolerance of a
 * given direction, optionally also accepting the reversed direction. Process converts the input
 * through SurfaceBroker and passes each edge curve, with an index, to the local Parallel function.
 * Parallel appends to three lists kept in step: a copy of the curve, its index and its largest
 * deviation. Edges that fail are left out, so the three outputs hold matching items in the same
 * order.
 */
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;

namespace SurfaceComponents.Breps
{
    /// <summary>
    /// User component for surface edge search.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-22ad-4f4d-be39-1e6d7cef96b0")]
    public sealed class EdgesFromDirection : Component
    {
        public EdgesFromDirection() : base(new Nomen("Edges From Direction",
                                                     "Find all surface edges parallel or anti-parallel with a given direction.",
                                                     "Surface", "Topology",
                                                     10, Rank.Normal)) { }

        public EdgesFromDirection(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSurface("Surface", "Sf", "Surface for edge search.", Access.Item)
                  .Set(new Box(Plane.WorldXY, new Interval(-5.0, +0.0), new Interval(-3.0, +0.0), new Interval(-1.0, +1.0)));
            inputs.AddVector("Direction", "Vc", "Direction to match against.").Set(Vector3d.ZAxis);
            inputs.AddBoolean("Bidirectional", "Bd", "If true, find both parallel and anti-parallel edges.").Set(true);
            inputs.AddAngle("Angular Tolerance", "An", "Angular tolerance.").Set(Angle.FromDegrees(1.0));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Edge curves", "Cr", "Curves of found edges.", Access.Twig);
            outputs.AddInteger("Edge indices", "Ix", "Indices of found edges.", Access.Twig);
            outputs.AddAngle("Angular Deviation", "Dv", "Largest measured angular deviation between the edge and the given direction.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // 1. Robust Input Gathering
            access.GetItem(0, out object geometry);
            access.GetItem(1, out Vector3d direction);
            access.GetItem(2, out bool bidirectional);
            access.GetItem(3, out Angle tolerance);

            // The tolerance is kept in radians so it compares directly against VectorAngle
            // results, which lie between 0 and pi.
            double tolRad = tolerance.Reduced.Radians; 

            // A zero-length direction cannot be unitized, so the component stops with an error and
            // sets no outputs.
            if (!direction.Unitize())
            {
                access.AddError("Invalid Direction", "Direction vector is not valid.");
                return;
            }

            // 2. Prepare Buffers
            var indices = new List<int>();
            var edges = new List<Curve>();
            var angles = new List<Angle>();

            // Samples the tangent at each parameter from CreateSpanParameters(64) and keeps the
            // largest accepted deviation; the first sample outside tolerance rejects the whole
            // edge. Example with a 1° tolerance and bidirectional true: samples at 0.5° and 179.6°
            // give deviations of 0.5° and 0.4°, so the edge is kept with 0.5°, but a single sample
            // at 3° drops it.
            void Parallel(Curve edge, int index)
            {
                if (edge == null) return;

                // Starts at zero, so an edge whose samples all have zero tangents is still added
                // with a deviation of 0.
                double worst = 0;
                foreach (var span in edge.CreateSpanParameters(64))
                {
                    var t = edge.TangentAt(span);
                    if (t.IsZero) continue; // Skip singularities

                    double a = Vector3d.VectorAngle(direction, t);

                    // Each sample may match either way on its own, so one edge can mix parallel
                    // and anti-parallel samples; parallel is tested first.
                    if (a < tolRad)
                    {
                        worst = System.Math.Max(worst, a);
                    }
                    else if (bidirectional && (System.Math.PI - a) < tolRad)
                    {
                        worst = System.Math.Max(worst, System.Math.PI - a);
                    }
                    else
                    {
                        return; // Fail fast if geometry is skewed
                    }
                }

                // If valid, add to outputs
                indices.Add(index);
                edges.Add(edge.DuplicateCurve()); // Duplicate to prevent output modification
                // The deviation is reported in degrees rounded to six decimals, then wrapped back
                // into an Angle.
                angles.Add(Angle.FromDegrees(System.Math.Round(RhinoMath.ToDegrees(worst), 6)));
            }

            switch (SurfaceBroker.CastOrConvert(geometry, out var i_srf, out var i_brep, out var i_subd))
            {
                // A plain surface's edges are its four boundary iso-curves, numbered 0 West, 1
                // South, 2 East, 3 North, the same numbering the faces component uses.
                case SurfaceLikeType.Surf:
                    Parallel(i_srf.IsoCurve(IsoStatus.West), 0);
                    Parallel(i_srf.IsoCurve(IsoStatus.South), 1);
                    Parallel(i_srf.IsoCurve(IsoStatus.East), 2);
                    Parallel(i_srf.IsoCurve(IsoStatus.North), 3);
                    break;

                case SurfaceLikeType.Brep:
                    foreach (var edge in i_brep.Edges)
                    {
                        Parallel(edge, edge.EdgeIndex);
                    }
                    break;

                case SurfaceLikeType.SubD:
                    // Update the mesh cache first
                    i_subd.UpdateSurfaceMeshCache(false);

                    foreach (var edge in i_subd.Edges)
                    {
                        // SubD edges are tested through their NURBS form and reported by their Id.
                        Parallel(edge.ToNurbsCurve(true), (int)edge.Id);
                    }
                    break;

                case SurfaceLikeType.None:
                    access.AddError("Invalid Type", "This surface type is not supported.");
                    return;
            }

            // 4. Assign Outputs
            access.SetTwig(0, edges.TwigFromList());
            access.SetTwig(1, indices.TwigFromList());
            access.SetTwig(2, angles.TwigFromList());
        }
    }
}
