/*
 * Builds a complex number from polar form, reading a phase angle (default zero) and a modulus
 * (default 1) and emitting the Cartesian value. With both defaults the result is 1+0i.
 */
using System.Linq;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parameters;
using Grasshopper2.Doc.Attributes;
using System.Numerics;
using Grasshopper2.Types.Numeric;

namespace MathsComponents.ComplexNumbers
{
    [IoId("00000000-551B-47E7-B8BC-DB4004B4BF93")]
    [Author("ObleDor")]
    public sealed class ComplexFromPhaseModulus : Component
    {
        public ComplexFromPhaseModulus() : base(new Nomen("Complex Polar", "Create a complex number from an argument and a modulus.", "Maths", "Complex", 0, Rank.Normal))
        { }
        public ComplexFromPhaseModulus(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddAngle("Phase", "φ", "Phase or 'argument' of complex number.")
                .Set(Angle.Zero);
            inputs.AddNumber("Modulus", "r", "Modulus or 'magnitude' of complex number.")
                .Set(1.0);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddComplex("Complex Number", "Cx", "Complex number in the form 'a+ib'.");
        }

        protected override void Process(IDataAccess access)
        {
            if (!access.GetItem(0, out Angle angle)) return;

            // If either input cannot be read, the solution returns before writing anything, so
            // both the phase and the modulus must be present.
            if (!access.GetItem(1, out double modulus)) return;

            // The angle is passed in radians, so a phase of 90 degrees with modulus 2 gives
            // approximately 0+2i. The cosine term lands near zero but not exactly on it.
            access.SetItem(0, Complex.FromPolarCoordinates(modulus, angle.Radians));
        }
    }
}
