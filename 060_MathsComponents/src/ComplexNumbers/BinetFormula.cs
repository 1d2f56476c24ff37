/*
 * Computes Binet's closed form for Fibonacci numbers, (φ^x − ψ^x)/√5, at a real or complex
 * exponent. It is exposed both as a component with one complex input and one complex output and as
 * a public static helper that Process calls. The three constants hold φ, ψ and 1/√5, so the
 * formula multiplies instead of dividing.
 */
using System;
using System.Numerics;
using Grasshopper2.Components;
using GrasshopperIO;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters;
using Grasshopper2.Extensions;

namespace MathsComponents.ComplexNumbers
{
    [IoId("00000000-5ee8-4d8c-b3d7-d11950888d36")]
    [Author("ObleDor")]
    public sealed class BinetFormula : Component
    {
        private static readonly double _φ = 1.618033988749895, _ψ = -0.6180339887498949, _5SqRt = 0.4472135954999579;

        public BinetFormula() : base(new Nomen("Binet Formula", "Compute the Binet formula for a real or complex exponent.", "Maths", "Complex", 1, Rank.Normal))
        { }
        public BinetFormula(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddComplex("Exponent", "Ex", "Complex or real exponent.")
                .Set(new Complex(3, 0));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddComplex("Result", "Re", "Result of the Binet formula.");
        }

        protected override void Process(IDataAccess access)
        {
            if (!access.GetItem(0, out Complex exponent)) return;

            access.SetItem(0, Binet(exponent));
        }

        public static Complex Binet(Complex exponent)
        {
            Complex exp = _5SqRt * (Complex.Pow(_φ, exponent) - Complex.Pow(_ψ, exponent));

            // When the exponent has no imaginary part and passes the IsInteger32 check, the
            // floating result is snapped to the nearest whole real. This discards the rounding
            // residue and any tiny imaginary part Complex.Pow leaves from the negative base ψ. For
            // exponent 3 the value comes out close to 2 and becomes exactly 2.
            if (Math.Abs(exponent.Imaginary) < 1e-32 && exponent.Real.IsInteger32()) return new(Math.Round(exp.Real), 0);
            return exp;
        }
    }
}
