/*
 * Mirrors a complex number across the real axis. It reads one numeric input filtered to complex
 * values, defaulting to 1+1i, and writes a complex number that keeps the real part and negates the
 * imaginary part.
 */
using Grasshopper2.Components;
using GrasshopperIO;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters.Standard;
using System.Numerics;

namespace MathsComponents.ComplexNumbers
{
    [IoId("00000000-e7c5-4f62-882a-ab544f7c2138")]
    [Author("ObleDor")]
    public sealed class ComplexConjugate : Component
    {
        public ComplexConjugate() : base(new Nomen("Complex Conjugate", "Create the conjugate of a complex number.", "Maths", "Complex", 0, Rank.Normal))
        {}
        public ComplexConjugate(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            var c = inputs.AddNumeric("Complex", "Cx", "Complex number whose conjugate to create.");
            c.ExoticFilter = NumericFilter.Complex;
            c.Set(new Complex(1,1));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddComplex("Conjugate", "Cj", "Complex number with the same real component as the input, but a negative imaginary component.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Complex complex);
            // Negating only the imaginary part gives the conjugate: the default 1+1i yields 1−1i,
            // and a purely real input comes back unchanged.
            access.SetItem(0, new Complex(complex.Real, -complex.Imaginary));
        }
    }
}
