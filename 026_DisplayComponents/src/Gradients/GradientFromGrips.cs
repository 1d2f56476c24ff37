/*
 * Builds a grip gradient from matching lists of locations and colours, plus an interpolation
 * scheme and a colour space. Process pairs the two lists by index into grips and passes them, in
 * input order, to GripGradient. The lists must have equal item counts and hold at least one item;
 * otherwise an error is added and no gradient is output.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Rhino.Geometry;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Data;
using Eto.Forms;

namespace DisplayComponents.Gradients
{
    [IoId("00000000-825a-4440-9845-d1b8171c5886")]
    [Author("ObleDor")]
    public sealed class GradientFromGrips : Component
    {
        public GradientFromGrips() : base(new Nomen("Gradient From Grips", "Create a colour gradient out of a sequence of grips.", "Display", "Gradient", 1, Rank.Normal))
        {

        }

        public GradientFromGrips(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The defaults give three grips, at 0, 0.5 and 1, each paired with one of the three
            // default colours below.
            inputs.AddNumber("Locations", "Lc", "List of grip parameters.", Access.Twig, Requirement.MustExist).Set(0.0, 0.5, 1.0);
            inputs.AddColour("Colours", "Cl", "List of grip colours.", Access.Twig, Requirement.MustExist).Set(OpenColor.Yellow4, OpenColor.Yellow8, OpenColor.Orange8);
            inputs.AddEnum("Interpolation", "In", "Gradient interpolation scheme.", Progression.Gaussian, Access.Item, Requirement.MustExist);
            inputs.AddEnum("Colour Space", "Sp", "Gradient colour space.", Space3.RgbLinear, Access.Item, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGradient("Gradient", "Gr", "Colour gradient based on grips.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig<double>(0, out var locationTwig);
            access.GetTwig<Colour>(1, out var colourTwig);
            access.GetItem(2, out Progression progression);
            access.GetItem(3, out Space3 space);

            // The count check comes first, so two empty lists pass it and are then caught by the
            // zero-count check below.
            if(locationTwig.ItemCount != colourTwig.ItemCount)
            {
                access.AddError("Incompatible locations and colours.", "The '" + access.NameIn(0) + "' and '" + access.NameIn(1) + "' inputs must contain the same amounts of values.");
                return;
            }
            if (locationTwig.ItemCount == 0)
            {
                access.AddError("Insufficient grips.", "At least one gradient grip is required.");
                return;
            }

            var gripList = new List<GradientGrip>();
            // Locations and colours are both read from NonNullItems and paired by index, so the
            // i-th location gets the i-th colour.
            var locations = locationTwig.NonNullItems.ToArray();
            var colours = colourTwig.NonNullItems.ToArray();

            for (int i = 0; i < locations.Length; i++)
            {
                gripList.Add(new GradientGrip(locations[i], colours[i]));
            }

            // The grips are not sorted here; they reach GripGradient in the order supplied.
            var gradient = new GripGradient(progression, space, gripList.ToArray());

            access.SetItem(0, gradient);
        }
    }
}
