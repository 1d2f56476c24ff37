/*
 * Builds a polygonal region on a base plane from an ordered, cyclic list of boundary planes. Each
 * boundary plane is intersected with the next one, wrapping from the last back to the first, to
 * give a line. Each line is then intersected with the base plane to give one polygon vertex, so
 * the input order sets the vertex order. Inputs are checked in sequence: base plane validity, at
 * least three planes, each plane's validity, no plane coplanar with the base, then the pairwise
 * and base intersections. The first failure reports an error and sets no output.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

namespace IntersectComponents.Regional
{
    /// <summary>
    /// Create a region from a sequence of bounding planes.
    /// </summary>
    [IoId("00000000-246e-4a5a-9752-9d8eb887bd91")]
    [Author("EvvaLia")]
    public sealed class RegionFromPlanes : Component
    {
        /// <summary>
        /// Public default constructor.
        /// </summary>
        public RegionFromPlanes()
          : base(new Nomen("Region From Planes", "Create a region from a sequence of bounding planes.", "Intersect", "Region", 10, Rank.Normal))
        {
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        public RegionFromPlanes(IReader reader)
          : base(reader)
        {
        }

        /// <summary>
        /// Provide component inputs.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            // Each default plane takes an origin from this array, an X direction from the second
            // array and world Z as its Y direction, so all six stand upright on world XY. Each
            // plane's normal points radially outward through its origin, at distance 2.598 from
            // the world origin. Adjacent planes meet at points such as (1.5, 2.598), 3 units out,
            // giving a regular hexagon on the default base plane.
            Point3d[] origins = {
                new(2.25, 1.299038, 0),
                new(0, 2.598076, 0),
                new(-2.25, 1.299038, 0),
                new(-2.25, -1.299038, 0),
                new(0, -2.598076, 0),
                new(2.25, -1.299038, 0)
            };

            Vector3d[] normals = {
                new(-0.5, 0.866025, 0),
                new(-1, 0, 0),
                new(-0.5, -0.866025, 0),
                new(0.5, -0.866025, 0),
                new(1, 0, 0),
                new(0.5, 0.866025, 0)
            };

            Plane[] boundaries = new Plane[6];
            for (int i = 0; i < 6; ++i)
            {
                boundaries[i] = new(origins[i], normals[i], Vector3d.ZAxis);
            }

            inputs.AddPlane("Plane", "Pl", "Region base plane.").Set(Plane.WorldXY);
            inputs.AddPlane("Boundaries", "Bn", "Planes that intersect to create the region boundaries.", Access.Twig).Set(boundaries);
        }

        /// <summary>
        /// Describe component outputs.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddRegion("Region", "Rg", "Planar region bounded by input planes.");
        }

        /// <summary>
        /// Core calculation procedure.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane basePlane);
            access.GetTwig(1, out Twig<Plane> boundaries);
            access.GetTolerance(out double tol);

            if (!basePlane.IsValid)
            {
                access.AddError("Invalid Plane", "Base plane is not valid.");
                return;
            }

            // Fewer than three planes cannot enclose an area.
            if (boundaries.ItemCount < 3)
            {
                access.AddError("Insufficient Planes", "A minimum of three valid bounding planes are needed to create a region.");
                return;
            }

            foreach (var p in boundaries.NonNullItems)
            {
                if (!p.IsValid)
                {
                    access.AddError("Invalid Plane", "None of the bounding planes may be invalid.");
                    return;
                }
            }

            foreach (var p in boundaries.NonNullItems)
            {
                // Rejects a boundary plane lying in the base plane, using a fixed 0.001 tolerance
                // rather than the tolerance read above. Such a plane would give no line that
                // crosses the base plane.
                if (p.IsCoplanar(basePlane, 0.001))
                {
                    access.AddError("Parallel Plane", "None of the bounding planes may be parallel with the base plane.");
                    return;
                }
            }

            // Null items are dropped here, and the remaining order is kept as the polygon's vertex
            // order.
            var planes = boundaries.NonNullItems.ToArray();
            var lines = new Line[planes.Length];
            for (int i = 0; i < planes.Length; ++i)
            {
                // The modulo closes the loop: with six planes, plane 5 pairs with plane 0; with
                // three, the pairs are 0-1, 1-2 and 2-0.
                int j = (i + 1) % planes.Length;
                // Fails when neighbouring planes are parallel, because they have no intersection
                // line.
                if (!Intersection.PlanePlane(planes[i], planes[j], out var line))
                {
                    access.AddError("Invalid Boundary Pair", "All boundary planes must properly intersect both neighbours.");
                    return;
                }

                lines[i] = line;
            }

            // The capacity allows one vertex per plane plus the repeated first vertex that closes
            // the polyline.
            var polyline = new Polyline(planes.Length + 1);
            for (int i = 0; i < planes.Length; ++i)
            {
                // Gives the parameter t where the infinite line crosses the base plane; this fails
                // when the line runs parallel to the base.
                if (!Intersection.LinePlane(lines[i], basePlane, out double t))
                {
                    access.AddError("Invalid Boundary", "All adjacent boundary planes must yield an intersection line which itself properly intersects the base plane.");
                    return;
                }

                // Projecting onto the base plane keeps every vertex exactly in the region's plane
                // despite numeric drift.
                polyline.Add(basePlane.ClosestPoint(lines[i].PointAt(t)));
            }

            // Repeating the first vertex makes the polyline closed, so it can serve as a region
            // boundary.
            polyline.Add(polyline[0]);
            var region = Region.CreateFromCurves(basePlane, new PolylineCurve(polyline));
            access.SetItem(0, region);
        }
    }
}
