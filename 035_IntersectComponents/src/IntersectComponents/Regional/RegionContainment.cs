/*
 * Tests one point against a list of regions, reporting whether any region contains it and which
 * list positions do. Each non-null region is queried with the component tolerance. A strictly
 * inside result always counts. A result on an outer or hole boundary counts only when Strict is
 * false. Matching positions are paired with that region's metadata before being output as a twig.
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
    /// Determine whether a point is contained inside one or more planar regions.
    /// </summary>
    [IoId("00000000-f3d5-492c-9de5-23b4a6a92b40")]
    [Author("ObleDor")]
    public sealed class RegionContainment : Component, IPinCushion
    {
        /// <summary>
        /// Public default constructor.
        /// </summary>
        public RegionContainment()
          : base(new Nomen("Region Containment", "Determine whether a point is contained inside one or more planar regions.", "Intersect", "Relation", 3, Rank.Normal))
        {
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        public RegionContainment(IReader reader)
          : base(reader)
        {
        }

        /// <summary>
        /// Provide component inputs.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            // The default is a radius-2 disc at the origin and the default point is the origin, so
            // the component reports true with index 0 out of the box.
            var defaultCircle = new Circle(Plane.WorldXY, 2);
            var defaultRegion = Region.CreateFromCurves(defaultCircle.Plane, new ArcCurve(defaultCircle));

            inputs.AddRegion("Regions", "Rg", "Regions to include in the search.", Access.Twig).Set(defaultRegion);
            inputs.AddPoint("Point", "Pt", "Point for inclusion test.",Access.Item).Set(new Point3d(0, 0, 0));
            inputs.AddBoolean("Strict", "St", "If true, then the inclusion is strict.",Access.Item).Set(false);
        }

        /// <summary>
        /// Describe component outputs.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddBoolean("Inside", "In", "True if the point is on the inside of at least one of the regions.");
            outputs.AddInteger("Indices", "Ix", "Indices of all regions which contain the point.", Access.Twig);
        }

        /// <summary>
        /// Exposes the absolute tolerance pin; Process reads the tolerance through GetTolerance and
        /// passes it to every containment test.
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
            access.GetTwig(0, out Twig<Region?> regions);
            access.GetItem(1, out Point3d point);
            access.GetItem(2, out bool strict);
            access.GetTolerance(out double tol);

            bool inside = false;
            // Each entry pairs a region index with that region's metadata, so the output twig
            // keeps the input's per-item metadata.
            var indices = new List<Pear<int>>();
            for (int i = 0; i < regions.LeafCount; ++i)
            {
                // Null leaves are skipped, but i still advances, so indices refer to positions in
                // the original twig. In [null, A], a hit on A reports 1.
                if (regions.NullAt(i)) continue;
                else
                {
                    var region = regions.ItemAt(i)!;
                    var strictness = region.Contains(point, tol);
                    switch (strictness)
                    {
                        case RegionRelation.Inside:
                            inside = true;
                            indices.Add(Garden.Pear(i, regions.MetaAt(i)));
                            break;
                        // The point lies within tolerance of an outer boundary or a hole boundary;
                        // Strict decides whether that counts.
                        case RegionRelation.OnOuter:
                        case RegionRelation.OnInner:
                            if (!strict)
                            {
                                inside = true;
                                indices.Add(Garden.Pear(i, regions.MetaAt(i)));
                            }
                            break;
                        // Any other relation, such as outside, neither sets the flag nor records
                        // the index.
                        default: break;
                    }
                }
            }

            // With an empty or all-null twig, Inside stays false and Indices is empty.
            access.SetItem(0, inside);
            access.SetTwig(1, Garden.TwigFromPears(indices));
        }
    }
}
