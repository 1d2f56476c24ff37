/*
 * Subtracts region B from region A and outputs whatever Region.BooleanDifference returns. Both
 * inputs may be missing, so either one can arrive here as null. Nulls are passed through
 * unchanged, and their handling is left to BooleanDifference.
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
    /// Compute the boolean difference between two planar regions.
    /// </summary>
    [IoId("00000000-9d49-4ca1-8df2-a62ba3fe6fdb")]
    [Author("ObleDor")]
    public sealed class RegionDifference : Component
    {
        /// <summary>
        /// Public default constructor.
        /// </summary>
        public RegionDifference()
          : base(new Nomen("Region Difference", "Compute the boolean difference between two planar regions.", "Intersect", "Operators", 50, Rank.Normal))
        {
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        public RegionDifference(IReader reader)
          : base(reader)
        {
        }

        /// <summary>
        /// Provide component inputs.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            // MayBeMissing lets the component run with either or both regions absent instead of
            // waiting for data.
            inputs.AddRegion("Region A", "Ra", "Region to subtract from, i.e. the minuend.", requirement: Requirement.MayBeMissing);
            inputs.AddRegion("Region B", "Rb", "Region to subtract, i.e. the subtrahend.", requirement: Requirement.MayBeMissing);
        }

        /// <summary>
        /// Describe component outputs.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddRegion("Region", "Rg", "Remaining region after difference.");
        }

        /// <summary>
        /// Core calculation procedure.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Region? regionA);
            access.GetItem(1, out Region? regionB);

            // The argument order matters: the result is A minus B, and swapping the arguments
            // gives B minus A.
            var difference = Region.BooleanDifference(regionA, regionB);
            access.SetItem(0, difference);
        }
    }
}
