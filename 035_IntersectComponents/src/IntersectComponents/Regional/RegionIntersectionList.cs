/*
 * Finds the area shared by every region in a list. Null entries are dropped first. A running
 * result starts as the first region and is intersected with each following region in turn. The
 * loop stops early once the running result is null or has no outer boundary, because further
 * intersections cannot add area.
 */
using System.Collections.Generic;
using System.Linq;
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
    /// Compute the region intersection of a list of planar regions.
    /// </summary>
    [IoId("00000000-280a-4762-bcb2-baa11b5dbd3c")]
    [Author("ObleDor")]
    public sealed class RegionIntersectionList : Component
    {
        /// <summary>
        /// Public default constructor.
        /// </summary>
        public RegionIntersectionList()
          : base(new Nomen("Region Intersection List", "Compute the region intersection of a list of planar regions.", "Intersect", "Operators", 50, Rank.Obscure))
        {
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        public RegionIntersectionList(IReader reader)
          : base(reader)
        {
        }

        /// <summary>
        /// Provide component inputs.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddRegion("Regions", "Rg", "Closed, planar regions to intersect.", Access.Twig);
        }

        /// <summary>
        /// Describe component outputs.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddRegion("Intersection", "Is", "Region shared by all input regions.");
        }

        /// <summary>
        /// Core calculation procedure.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Region?> regions);
            // Null leaves are removed, so they neither empty the result nor break the fold.
            var rhregs = regions.NonNullItems.ToArray();

            // With no regions, the component returns without setting any output.
            if (rhregs.Length == 0) return;

            // A single region skips the loop and is output unchanged.
            Region? bool_int = rhregs[0];
            for (int i = 1; i < rhregs.Length; ++i)
            {
                // Once an intersection is empty, for example when A and B do not overlap, C and
                // later regions are never processed and that empty result is output.
                if (bool_int is null || bool_int.OuterCount == 0) break;

                bool_int = Region.BooleanIntersection(bool_int, rhregs[i]);
            }

            access.SetItem(0, bool_int);
        }
    }
}
