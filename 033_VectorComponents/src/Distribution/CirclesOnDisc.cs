using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino;
using Rhino.Geometry;

namespace VectorComponents.Distribution
{
    /// <summary>
    /// A discrete packing component.
    /// </summary>
    [IoId("00000000-70b5-4f7b-a97b-0ab23420a657")]
    [Author("JanetK")]
    public sealed class CirclesOnDisc : Component
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="CirclesOnDisc"/> class.
        /// </summary>
        public CirclesOnDisc() : base(new Nomen("Circles On Disc", "Generate a circle packing on a disc based on a Fibonacci distribution.", "Vector", "Spread", 10,Rank.Normal, "XX"))
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="CirclesOnDisc"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public CirclesOnDisc(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Lets the component specify its inputs.
        /// Use this if your component has exactly the inputs you need,
        /// and you don't mind hard coding them.
        /// </summary>
        /// <param name="inputs">The input adder.</param>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Count", "N", "Sample count.", new UiInteger(100, 1, 1000));
            var discParam = inputs.AddCircle("Disc", "D", "Disc region to cover.");
            discParam.Set(new Circle(Plane.WorldXY,4.0));
            inputs.AddEnum<CirclePacking>("Method", "Mt", "Circle packing method.", CirclePacking.Stacked);
        }
        /// <summary>
        /// Lets the component specify its outputs.
        /// Use this if your component has exactly the outputs you need,
        /// and you don't mind hard coding them.
        /// </summary>
        /// <param name="outputs">The output adder.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCircle("Circles", "Ci", "Circle packing on disc.", Access.Twig);
            outputs.AddNumber("Efficiency", "Ef", "Efficiency of packing. Total circle area divided by disc area.");
        }

        /// <summary>
        /// This routine will be called whenever the solution expires.
        /// This is where all the magic must happen.
        /// </summary>
        /// <param name="access">The data access gateway.</param>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out int n);
            access.GetItem(1, out Circle disc);
            access.GetItem(2, out CirclePacking method);

            // Negative counts are clamped to zero before the checks below.
            access.RectifyNonNegative(ref n, "n");

            if (n <= 0)
            {
                // Zero circles give an empty list and zero efficiency.
                access.SetTwig(0, Garden.TwigEmpty<int>());
                access.SetItem(1, 0.0);
                return;
            }

            // A single circle is the disc itself, which gives efficiency 1.
            if (n == 1)
            {
                access.SetTwig(0, Garden.TwigFromOneValue(disc));
                access.SetItem(1, 1.0);
                return;
            }

            Circle[] shpheres = null;
            switch (method)
            {
                case CirclePacking.Fibonacci:
                    shpheres = PseudoRandom.CirclesOnDiscFibonacci(disc, n, access.Solution.Token);
                    break;
                case CirclePacking.Stacked:
                    shpheres = PseudoRandom.CirclesOnDiscStacked(disc, n, access.Solution.Token);
                    break;
                case CirclePacking.Square:
                    shpheres = PseudoRandom.CirclesOnDiscSquare(disc, n, access.Solution.Token);
                    break;
                case CirclePacking.Hexagonal:
                    shpheres = PseudoRandom.CirclesOnDiscHexagonal(disc, n, access.Solution.Token);
                    break;
                case CirclePacking.Octagonal:
                    shpheres = PseudoRandom.CirclesOnDiscOctagonal(disc, n, access.Solution.Token);
                    break;
            }

            double circlesArea = 0.0;
            // If the method matches no case, shpheres stays null and this loop throws.
            foreach (Circle c in shpheres)
            {
                // The factor π cancels between the circle areas and the disc area, so only squared
                // radii are summed. For example, four circles of radius 1 in a disc of radius 4
                // give 4/16 = 0.25.
                circlesArea += c.Radius * c.Radius;
            }

            // A disc with radius zero makes this divide by zero, which gives infinity or NaN.
            double eff = circlesArea / (disc.Radius * disc.Radius);

            access.SetTwig(0, shpheres);
            access.SetItem(1, eff);
        }
    }
}
