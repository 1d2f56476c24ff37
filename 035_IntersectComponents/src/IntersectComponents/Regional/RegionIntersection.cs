/*
 * Outputs the boolean intersection of two regions, as returned by Region.BooleanIntersection.
 * Unlike the difference component, both inputs use the default requirement rather than
 * MayBeMissing.
 */
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

namespace IntersectComponents.Regional
{
    /// <summary>
    /// Compute the boolean intersection between two planar regions.
    /// </summary>
    [IoId("00000000-fa5a-4168-a8be-7198f787b00b")]
    [Author("ObleDor")]
    public sealed class RegionIntersection : Component
    {
        /// <summary>
        /// Public default constructor.
        /// </summary>
        public RegionIntersection()
          : base(new Nomen("Region Intersection", "Compute the boolean intersection between two planar regions.", "Intersect", "Operators", 50, Rank.Obscure))
        {
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        public RegionIntersection(IReader reader)
          : base(reader)
        {
        }

        /// <summary>
        /// Provide component inputs.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            // No requirement argument is given, so the component uses the default requirement for
            // both regions.
            inputs.AddRegion("Region A", "Ra", "Primary region to intersect.");
            inputs.AddRegion("Region B", "Rb", "Secondary region to intersect.");
        }

        /// <summary>
        /// Describe component outputs.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddRegion("Region", "Rg", "Remaining region after intersection.");
        }

        /// <summary>
        /// Core calculation procedure.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Region? regionA);
            access.GetItem(1, out Region? regionB);

            // Any result of the intersection, including an empty or null one, goes straight to the
            // output.
            var intersection = Region.BooleanIntersection(regionA, regionB);
            access.SetItem(0, intersection);
        }
    }
}
