/*
 * Builds one planar region from outer boundary curves and optional hole curves, either on a
 * supplied plane or through the CreateFromCurves overload that takes no plane. The Boundaries
 * input can switch between item and twig access, and Process picks the singular or plural path
 * from its current access. Both paths convert the inputs through CurveBroker and treat a missing
 * hole input as an empty twig. Both report an error, with no output, when the boundary is missing
 * or cannot be converted.
 */
using System.Diagnostics;
using System.Linq;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

namespace IntersectComponents.Regional
{
    /// <summary>
    /// Create a region out of boundary and hole curves.
    /// </summary>
    [IoId("00000000-2cef-417e-98db-28f7e9feb1fd")]
    [Author("ObleDor")]
    public sealed class RegionFromCurves : Component
    {
        /// <summary>
        /// Public default constructor.
        /// </summary>
        public RegionFromCurves()
          : base(new Nomen("Region From Curves", "Create a region out of boundary and hole curves.", "Intersect", "Region", 10, Rank.Normal))
        {
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        public RegionFromCurves(IReader reader)
          : base(reader)
        {
        }

        /// <summary>
        /// Provide component inputs.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Boundaries", "Bn", "Outer boundary curves.", Access.Twig).Set(new Circle(Plane.WorldXY, 10));
            inputs.AddCurve("Holes", "Ho", "Optional hole curves.", Access.Twig, requirement: Requirement.MayBeMissing);
            inputs.AddPlane("Plane", "Pl", "Optional plane for region. If omitted, the best fit plane through the curves is used.", requirement: Requirement.MayBeMissing);

            // Lets the user switch Boundaries between item and twig access; Process reads the
            // current access with AccessIn(0) to choose a path.
            inputs[0].AccessVariability = AccessVariability.ItemsAndTwigs;
        }

        /// <summary>
        /// Describe component outputs.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddRegion("Region", "Rg", "Planar region bounded by input curves.");
        }

        /// <summary>
        /// Core calculation procedure.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            if (access.AccessIn(0) == Access.Item)
            {
                ProcessSingular(access);
            }
            else ProcessPlural(access);
        }

        private void ProcessSingular(IDataAccess access)
        {
            // In item mode the boundary arrives as a single pear, which is null when nothing is
            // supplied.
            access.GetIPear(0, out IPear? boundary);
            access.GetITwig(1, out ITwig? holes);
            // The return value records whether a plane was actually given; it chooses between the
            // two CreateFromCurves overloads below.
            bool given = access.GetItem(2, out Plane plane);

            if (boundary is null)
            {
                access.AddError("Missing Boundary", "A single boundary curve is required.");
                return;
            }

            // An empty twig stands in for missing holes, so the conversion below yields an empty
            // array instead of dereferencing null.
            if (holes is null)
                holes = Garden.ITwigEmpty();

            var bnd = CurveBroker.ToRhinoCurve(boundary.Item);
            // NonNullItems drops null hole entries before conversion.
            var h = CurveBroker.ToRhinoCurves(holes.NonNullItems).ToArray();

            if (bnd is null)
            {
                access.AddError("Invalid Boundary", "Boundary curve could not be converted into a Rhino compliant type.");
                return;
            }

            Region region;
            if (given)
                region = Region.CreateFromCurves(plane, bnd, h)!;
            else region = Region.CreateFromCurves(bnd, h)!;

            access.SetItem(0, region);
        }

        private void ProcessPlural(IDataAccess access)
        {
            // Twig mode: every boundary item becomes part of one region rather than one region per
            // curve.
            access.GetITwig(0, out ITwig boundaries);
            access.GetITwig(1, out ITwig? holes);
            bool given = access.GetItem(2, out Plane plane);

            // This catches an empty twig. Conversion can still discard items, so the converted
            // array is checked again below.
            if (boundaries.ItemCount == 0)
            {
                access.AddError("Insufficient Curves", "At least a single boundary curve is required.");
                return;
            }

            if (holes is null)
                holes = Garden.ITwigEmpty();

            var bnd = CurveBroker.ToRhinoCurves(boundaries.NonNullItems).ToArray();
            var h = CurveBroker.ToRhinoCurves(holes.NonNullItems).ToArray();

            // Reached when items exist but none converts into a Rhino curve.
            if (bnd.IsNullOrEmpty())
            {
                access.AddError("Insufficient Curves", "Boundary curves could not be converted into Rhino compliant types.");
                return;
            }

            Region region;
            if (given)
                region = Region.CreateFromCurves(plane, bnd, h, true)!;
            else region = Region.CreateFromCurves(bnd, h, true)!;

            access.SetItem(0, region);
        }
    }
}
