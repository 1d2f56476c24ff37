/*
 * Produces a tree of pseudo-random integers shaped like any input tree. Process walks the input's
 * leaves in branch order and draws one sample per leaf slot from the discrete distribution, using
 * an instance of the supplied engine. It then rebuilds the branches under the input's own paths.
 * Null leaves stay null, and each non-null value keeps the metadata of the leaf it replaces.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace MathsComponents.Random;

[GrasshopperIO.IoId("00000000-1caf-46df-8b1d-568e5d7adc7f")]
[Grasshopper2.Author("ObleDor")]
public sealed class RandomIntegerTree : Component
{
    public RandomIntegerTree()
      : base(new Nomen("Random Integer Tree",
                       "Generate a tree of pseudo-random integers which matches a given tree.",
                       "Maths", "Random"))
    {
    }

    #region (de)serialisation

    public RandomIntegerTree(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    #endregion (de)serialisation

    protected override void AddInputs(InputAdder inputs)
    {
      // The default tree has three branches holding 3, 4 and 3 items, one of them null, so the
      // default output shows both branch matching and null handling.
      var t0 = Garden.TreeFromArrays<string>([
        ["Apricot", "Banana", "Cherry"],
        ["Lemon", "Lime", "Orange", "Kumquat"],
        ["Eggplant", null, "Pear"],
      ]);
      var d0 = DiscreteDistribution.CreateUniform(0, 10);

      inputs.AddGeneric("Tree", "Tr", "Tree whose topology to match.", Access.Tree)
        .Set(t0);
      inputs.AddDiscrete("Distribution", "Di",
        "Discrete statistical distribution which controls the limits and spread of random integers."
      ).Set(d0);
      inputs.AddRandom();
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Random Tree", "Tr", "Pseudo-random integer tree " +
                         "with a structure matching that of the input tree.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out var tree);
      access.GetItem(1, out DiscreteDistribution distribution);
      access.GetItem(2, out Grasshopper2.Types.Random.RandomEngine random);

      var engine = random.CreateInstance();
      var sampling = distribution.CreateSampling(engine, tree.LeafCount);

      // The counter starts at -1 and is raised before use, so it indexes the sampling by flat leaf
      // position across all branches. In the default tree, the first leaf of the second branch
      // reads sampling[3].
      int count = -1;
      var twigs = new Twig<int>[tree.PathCount];
      for (int t = 0; t < tree.PathCount; t++)
      {
        var twig = tree.Twigs[t];
        var pears = new Pear<int>[twig.LeafCount];

        for (int l = 0; l < twig.LeafCount; l++)
        {
          count++;

          // Null leaves still advance the counter, so each value depends only on its flat position
          // and not on which other leaves are null.
          if (twig.NullAt(l)) pears[l] = null;
          else pears[l] = Pear<int>.Create(sampling[count], twig.MetaAt(l));
        }

        twigs[t] = Garden.TwigFromPears(pears);
      }

      var result = Garden.TreeFromTwigs(tree.Paths, twigs);

      access.SetTree(0, result);
    }
  }
