/*
 * Builds a three-dimensional curl-noise vector field from just an amplitude and a wavelength. It
 * fixes the plane to world XY and leaves every other CurlNoiseField argument constant.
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
    [IoId("00000000-C589-4BC9-900A-941EF81C51AB")]
    [Author("ObleDor")]
    public sealed class SimpleCurl3D : Component
    {
        public SimpleCurl3D() : base(new Nomen("Simple Curl 3D", "Create a simple divergence-free vector field based on the curl of simplex noise.", "Vector", "Field", 2, Rank.Normal, null))
        {
        }
        
        public SimpleCurl3D(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            // Amplitude and wavelength are plain numbers with defaults of 1.0 and no slider. Any
            // value, including zero or a negative, passes straight to the field.
            inputs.AddNumber("Amplitude", "Am", "Amplitude of noise.", Access.Item, Requirement.MustExist).Set(1.0);
            inputs.AddNumber("Wavelength", "Wl", "Wavelength of strongest octave.", Access.Item, Requirement.MustExist).Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Noise Field", "Fl", "Field with randomly varying, divergence-free vectors.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out double amp);
            access.GetItem(1, out double wavelength);

            // The false flag and the world XY plane are what separate this from SimpleCurl2D,
            // which passes true and a user plane.
            access.SetItem(0, new CurlNoiseField(Plane.WorldXY, false, 1, amp, 0.5, wavelength, 0.5));
        }
    }
}
