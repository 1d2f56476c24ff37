/*
 * Builds a multi-octave simplex scalar noise field. Process reads seven inputs in order: an origin
 * plane, octave count, value range, amplitude decay, base wavelength and wavelength decay. It
 * passes them unchanged to the library SimplexScalarField. The component adds no validation, so a
 * minimum above the maximum reaches the field as given.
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
    [IoId("00000000-2091-4D31-BCCD-4CC462BFCD27")]
    [Author("ObleDor")]
    public sealed class ScalarNoise : Component
    {
        public ScalarNoise() : base(new Nomen("Scalar Noise", "Create a scalar noise field based on simplex noise.", "Vector", "Field", 2, Rank.Normal, null))
        {
        }
        
        public ScalarNoise(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            // The plane anchors and orients the noise, so moving or rotating it moves the whole
            // pattern.
            inputs.AddPlane("Origin Plane", "Pl", "Origin and orientation of noise.", Access.Item, Requirement.MustExist).Set(Plane.WorldXY);
            // The octave count sets how many noise layers are stacked. The two decay inputs below
            // are described as applying per layer.
            inputs.AddInteger("Octaves", "Oc", "Number of superimposed noise octaves.", new UiInteger(2, 0, 8), Access.Item, Requirement.MustExist);
            inputs.AddNumber("Minimum", "Mn", "Lowest noise value.", Access.Item, Requirement.MustExist).Set(0.0);
            inputs.AddNumber("Maximum", "Mx", "Highest noise value.", Access.Item, Requirement.MustExist).Set(1.0);
            inputs.AddNumber("Amplitude Decay", "Ad", "Decay factor for the amplitude in each layer.", new UiNumber(3, 0.5m, 0m, 1m), Access.Item, Requirement.MustExist);
            inputs.AddNumber("Wavelength", "Wl", "Wavelength of strongest octave.", Access.Item, Requirement.MustExist).Set(1.0);
            inputs.AddNumber("Wavelength Decay", "Wd", "Decay factor for the wavelength in each layer.", new UiNumber(3, 0.5m, 0m, 1m), Access.Item, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Noise Field", "Fl", "Field with randomly varying noise values.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane origin);
            access.GetItem(1, out int octaves);
            access.GetItem(2, out double min);
            access.GetItem(3, out double max);
            access.GetItem(4, out double amplitudeDecay);
            access.GetItem(5, out double wavelength);
            access.GetItem(6, out double wavelengthDecay);

            // The GetItem indices 0 to 6 must track the order in AddInputs. Reordering inputs
            // without changing them would feed values into the wrong constructor arguments.
            access.SetItem(0, new SimplexScalarField(origin, octaves, min, max, amplitudeDecay, wavelength, wavelengthDecay));
        }
    }
}
