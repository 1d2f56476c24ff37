/*
 * Builds a single-octave simplex scalar field from a value range and a wavelength. It uses the
 * three-argument SimplexScalarField constructor rather than the seven-argument one ScalarNoise
 * uses, so no plane, octave or decay input is offered.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace VectorComponents.Fields
{
    [IoId("00000000-42FF-4281-AC87-3BA202F8A157")]
    [Author("ObleDor")]
    public sealed class SimpleScalarNoise : Component
    {
        public SimpleScalarNoise() : base(new Nomen("Simple Scalar Noise", "Create a simple scalar field based on single-octave simplex noise.", "Vector", "Field", 2, Rank.Normal, null))
        {
        }
        
        public SimpleScalarNoise(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            // Minimum and maximum default to 0 and 1 and are not checked against each other here.
            inputs.AddNumber("Minimum", "Mn", "Lowest noise value.", Access.Item, Requirement.MustExist).Set(0.0);
            inputs.AddNumber("Maximum", "Mx", "Highest noise value.", Access.Item, Requirement.MustExist).Set(1.0);
            // With only one octave, this wavelength is the field's only scale setting.
            inputs.AddNumber("Wavelength", "Wl", "Field wavelength.", Access.Item, Requirement.MustExist).Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Noise Field", "Fl", "Field with randomly varying noise values.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out double min);
            access.GetItem(1, out double max);
            access.GetItem(2, out double wavelength);

            // Arguments go in input order: minimum, maximum, then wavelength.
            access.SetItem(0, new SimplexScalarField(min, max, wavelength));
        }
    }
}
