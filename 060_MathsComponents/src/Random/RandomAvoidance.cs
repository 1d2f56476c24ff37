/*
 * Produces a sequence of Count pseudo-random numbers inside an interval. It calls a
 * RandomWithAvoidance generator once per item; the generator is seeded from the input random
 * engine and given the list of avoidance radii. A NaN value from the generator stays in the
 * sequence, but it is flagged false in the validity list and added to the invalid total. A count
 * of zero sets only the empty number list and leaves the other two outputs unset.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Random
{
    /// <summary>
    /// This class implements the random avoidance component.
    /// It inherits from a base class of type Grasshopper2.Components.Component.
    /// </summary>
    [IoId("00000000-4F6A-4AC9-B16D-E0C3E1857B8A")]
    [Author("SamT")]
    public sealed class RandomAvoidance : Component
    {
        public RandomAvoidance() : base(new Nomen("Random Avoidance",
                                                  "Generate a distribution of pseudo-random numbers with a guaranteed spacing between consecutive numbers.",
                                                  "Maths", "Random", 0, rank: Rank.Normal))
        { }

        public RandomAvoidance(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddInteger("Count", "N", "Length of number sequence.", new UiInteger(100, 1, 1000));
            inputs.AddInterval("Interval", "Iv", "Interval for random numbers.").Set(new Interval(0.0d, 1.0d));
            // Twig access passes the whole list of radii to a single call of Process, rather than
            // one radius at a time.
            inputs.AddNumber("Avoidance", "Av", "Series of avoidance radii for previous values.", new UiNumber(3, 0.5m, 0.0m, 1.0m), Access.Twig);
            inputs.AddRandom();
        }

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("Random Numbers", "Sq", "Pseudo-random number sequence.", Access.Twig);
            outputs.AddBoolean("Number Validity", "Vd", "Validity of numbers in sequence.", Access.Twig);
            outputs.AddInteger("Invalid Count", "Xn", "Number of invalid numbers in sequence.");
        }

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out int n);
            // Only Interval.Min and Max are read later, so a reversed interval such as (1, 0)
            // still gives the bounds 0 and 1.
            access.GetItem(1, out Interval randommum);
            access.GetTwig(2, out Twig<double> avoidance);
            access.GetItem(3, out Grasshopper2.Types.Random.RandomEngine engine);

            access.RectifyNonNegative(ref n, "n");
            if (n == 0) { access.SetTwig(0, Garden.TwigEmpty<double>()); return; }

            double[] av = avoidance.NonNullItems.ToArray();
            // Null items were already dropped, so an input holding only nulls also lands here and
            // becomes a single radius of zero.
            if (av.IsNullOrEmpty()) { av = new double[1]; } // Default avoidance if no inputs.

            RandomWithAvoidance avoidRand = new RandomWithAvoidance(engine.CreateInstance(), randommum.Min, randommum.Max, av);

            double[] series = new double[n];
            bool[] isGood = new bool[n];
            int badCount = 0;
            for (int i = 0; i < n; i++)
            {
                double r = avoidRand.Next();
                series[i] = r;
                // isGood starts all false, so only the non-NaN branch has to set a flag.
                if (double.IsNaN(r)) { badCount++; } else { isGood[i] = true; }
            }

            access.SetTwig(0, series);
            access.SetTwig(1, isGood);
            access.SetItem(2, badCount);
        }
    }
}
