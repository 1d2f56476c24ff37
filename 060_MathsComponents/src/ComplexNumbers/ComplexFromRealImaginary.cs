/*
 * Assembles a complex number a+ib from two real inputs, both defaulting to zero, so an unconnected
 * component outputs 0+0i.
 */
using System.Linq;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parameters;
using Grasshopper2.Doc.Attributes;
using System.Numerics;

namespace MathsComponents.ComplexNumbers
{
    [IoId("00000000-3C77-4E3C-AA83-D816AD6ADDEF")]
    [Author("ObleDor")]
    public sealed class ComplexFromRealImaginary : Component
    {
        public ComplexFromRealImaginary() : base(new Nomen("Complex Real/Imaginary", "Create a complex number from a real and an imaginary component.", "Maths", "Complex", 0, Rank.Normal))
        { }
        public ComplexFromRealImaginary(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddNumber("Real Component", "Re", "Real component of complex number.")
                .Set(0.0);
            inputs.AddNumber("Imaginary Component", "Im", "Imaginary component of complex number.")
                .Set(0.0);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddComplex("Complex Number", "Cx", "Complex number in the form $a+ib$.");
        }

        protected override void Process(IDataAccess access)
        {
            // If either part cannot be read, the solution returns before writing, leaving the
            // output empty instead of substituting zero.
            if (!access.GetItem(0, out double real)) return;
            if (!access.GetItem(1, out double imaginary)) return;

            // The two reals map straight onto the real and imaginary parts: real 3 and imaginary
            // −2 give 3−2i.
            access.SetItem(0, new Complex(real, imaginary));
        }
    }
}
