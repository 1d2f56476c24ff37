/*
 * Returns the prime at a given 1-based index by delegating to Grasshopper2.Maths.NthPrime. The
 * index first passes through RectifyNonNegative, and both ends of its range are guarded with
 * warnings.
 */
using GrasshopperIO;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using Rectangle = Rhino.Geometry.Rectangle3d;
using Line = Rhino.Geometry.Line;
using GeometryBase = Rhino.Geometry.GeometryBase;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Numerics;
using Grasshopper2.UI.Canvas;

namespace MathsComponents.NumberTheory
{
    [IoId("00000000-98F8-48F6-AF8D-78EB69500D57")]
    [Author("ObleDor")]
    public sealed class NthPrime : Component
    {
        public NthPrime() : base(new Nomen("Nth Prime", "Compute the Nth prime number.", "Maths", "Special", 2, Rank.Normal))
        { }
        public NthPrime(GrasshopperIO.IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Prime index", "N", "Prime number index (2 is the first prime, 3 the second, 5 the third, …).", new UiInteger(1, 1, 1000));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Prime", "P", "Nth prime.");
        }
        protected override void Process(IDataAccess access)
        {
            if (!access.GetItem(0, out int n)) return;
            access.RectifyNonNegative(ref n, nameof(n));
            // Index zero has no prime, so the component warns and outputs 1 as a fallback value
            // instead of leaving the output empty.
            if (n == 0)
            {
                access.AddWarning("Out of range input.", "When n equals zero, 1 is returned, this is technically not a prime.");
                access.SetItem(0, 1);
                return;
            }

            // An index above Grasshopper2.Maths.PrimeCount is rejected with a warning, and no
            // output is set for that solution.
            if (n > Grasshopper2.Maths.PrimeCount)
            {
                access.AddWarning("Out of range input.", $"The prime index may not exceed {Grasshopper2.Maths.PrimeCount}.");
                return;
            }

            // Index 1 gives 2 and index 3 gives 5, following the order stated in the input
            // description.
            access.SetItem(0, Grasshopper2.Maths.NthPrime(n));
        }
    }
}
