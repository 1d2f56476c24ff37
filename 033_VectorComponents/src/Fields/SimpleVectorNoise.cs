/*
 * Builds a simplex vector noise field from an amplitude and a wavelength. Process fixes the plane
 * to world XY and passes constants for the other SimplexVectorField arguments, the same pattern
 * SimpleCurl3D uses for curl noise.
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
    [IoId("00000000-9B1C-44F4-A245-1C954C2C507E")]
    [Author("ObleDor")]
    public sealed class SimpleVectorNoise : Component
    {
        public SimpleVectorNoise() : base(new Nomen("Simple Vector Noise", "Create a simple vector field based on simplex noise.", "Vector", "Field", 2, Rank.Normal, null))
        {
        }
        
        public SimpleVectorNoise(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            // Amplitude defaults to 1.0 and has no slider limits, so it reaches the field as
            // entered.
            inputs.AddNumber("Amplitude", "Am", "Amplitude of noise.", Access.Item, Requirement.MustExist).Set(1.0);
            inputs.AddNumber("Wavelength", "Wl", "Wavelength of strongest octave.", Access.Item, Requirement.MustExist).Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Noise Field", "Fl", "Field with randomly varying noise values.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out double amp);
            access.GetItem(1, out double wavelength);

            // Only amp and wavelength come from inputs. World XY, 1 and both 0.5 values are fixed,
            // so the orientation and the other settings cannot be changed from the canvas.
            access.SetItem(0, new SimplexVectorField(Plane.WorldXY, 1, amp, 0.5, wavelength, 0.5));
        }
    }
}
