/*
 * Generates a flat list of pseudo-random numbers from a count, a continuous distribution and an
 * engine value. After the count is rectified and checked, the distribution is sampled once for the
 * whole length and the result is written as a single twig.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace MathsComponents.Random;

[GrasshopperIO.IoId("00000000-E84D-46D7-A433-B3936583C54F")]
[Grasshopper2.Author("ObleDor")]
public sealed class RandomNumbers : Component
{
    public RandomNumbers()
      : base(new Nomen("Random Numbers",
                       "Generate a distribution of pseudo-random numbers.",
                       "Maths", "Random", 0, Rank.Important))
    {
    }

    #region (de)serialisation

    public RandomNumbers(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    #endregion (de)serialisation

    protected override void AddInputs(InputAdder inputs)
    {
      // The distribution is uniform over 0 to 1 unless the user supplies another one.
      var d0 = ContinuousDistribution.CreateUniform(0.0, 1.0);

      inputs.AddInteger("Count", "N", "Length of number sequence.",
        new UiInteger(100, 1, 1000));
      inputs.AddContinuous("Distribution", "Di",
        "Continuous statistical distribution which controls the limits and spread of random numbers."
      ).Set(d0);
      inputs.AddRandom();
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Random Numbers", "Sq",
        "Pseudo-random number sequence.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out int n);
      access.GetItem(1, out ContinuousDistribution distribution);
      access.GetItem(2, out Grasshopper2.Types.Random.RandomEngine random);

      access.RectifyNonNegative(ref n, "n");
      // A count of zero or less ends the solve early with an empty twig, so no sampling happens.
      if (n <= 0)
      {
        access.SetTwig(0, Garden.TwigEmpty<int>());
        return;
      }

      // Unlike the point components, this passes the engine value straight to the sampler rather
      // than creating an instance from it here.
      var result = distribution.CreateSamplingConsistent(random, n);

      access.SetTwig(0, result);
    }
  }
