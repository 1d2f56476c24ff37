/*
 * Generates a flat list of pseudo-random integers from a count, a discrete distribution and a
 * random engine. The distribution's sampling of that length comes out as one twig. The default
 * uniform distribution is set between 0 and 99.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace MathsComponents.Random;

[GrasshopperIO.IoId("00000000-25D2-463D-B0A1-685A7218E819")]
[Grasshopper2.Author("ObleDor")]
public sealed class RandomIntegers : Component
{
    public RandomIntegers()
      : base(new Nomen("Random Integers",
                       "Generate a sequence of pseudo-random integers.",
                       "Maths", "Random", 0, Rank.Important))
    {
    }

    #region (de)serialisation

    public RandomIntegers(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    #endregion (de)serialisation

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Count", "N", "Integer sequence length.",
        new UiInteger(100, 1, 1000));
      var d0 = DiscreteDistribution.CreateUniform(0, 99);
      inputs.AddDiscrete("Distribution", "Di",
        "Discrete statistical distribution which controls the limits and spread of random integers."
      ).Set(d0);
      inputs.AddRandom();
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Random Integers", "Sq",
        "Pseudo-random integer sequence.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out int n);
      access.GetItem(1, out DiscreteDistribution distribution);
      access.GetItem(2, out Grasshopper2.Types.Random.RandomEngine random);

      // After rectification, a count at or below zero yields an empty twig, and no engine instance
      // or sampling is created.
      access.RectifyNonNegative(ref n, "n");
      if (n <= 0)
      {
        access.SetTwig(0, Garden.TwigEmpty<int>());
        return;
      }

      // The engine value is turned into an instance first. The distribution then draws all n
      // integers from that instance in one call.
      var engine = random.CreateInstance();
      var result = distribution.CreateSampling(engine, n);

      access.SetTwig(0, result);
    }
  }
