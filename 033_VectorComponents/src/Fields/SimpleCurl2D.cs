/*
 * Builds a planar curl-noise vector field with only plane, amplitude and wavelength exposed.
 * Process passes these to the library CurlNoiseField along with fixed constants, so every instance
 * shares the remaining settings.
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
    [IoId("00000000-05FA-41CD-8A85-C1926823DBD6")]
    [Author("ObleDor")]
    public sealed class SimpleCurl2D : Component
    {
        public SimpleCurl2D() : base(new Nomen("Simple Curl 2D", "Create a simple divergence-free vector field parallel to a plane, based on the curl of simplex noise.", "Vector", "Field", 2, Rank.Normal, null))
        {
        }
        
        public SimpleCurl2D(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            // The plane is the one input this component has over the 3D variant, which always uses
            // world XY.
            inputs.AddPlane("Plane", "Pl", "Origin and orientation of noise. All vectors are parallel to this plane.", Access.Item, Requirement.MustExist).Set(Plane.WorldXY);
            inputs.AddNumber("Amplitude", "Am", "Amplitude of noise.", Access.Item, Requirement.MustExist).Set(1.0);
            inputs.AddNumber("Wavelength", "Wl", "Wavelength of strongest octave.", Access.Item, Requirement.MustExist).Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Noise Field", "Fl", "Field with randomly varying, divergence-free vectors parallel to the plane.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);
            access.GetItem(1, out double amp);
            access.GetItem(2, out double wavelength);

            // Compared with SimpleCurl3D, this call passes true and the user plane where that one
            // passes false and Plane.WorldXY. The constants 1, 0.5 and 0.5 are identical in both.
            access.SetItem(0, new CurlNoiseField(plane, true, 1, amp, 0.5, wavelength, 0.5));
        }
    }
}
