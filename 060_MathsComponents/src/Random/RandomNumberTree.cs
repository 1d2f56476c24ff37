/*
 * Produces a tree of pseudo-random numbers shaped like any input tree. One call samples the
 * continuous distribution for every leaf slot, passing the engine value itself rather than an
 * instance. Process then walks the branches in order, places sample k at flat leaf position k, and
 * rebuilds the tree under the input's paths with each leaf's metadata.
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

[GrasshopperIO.IoId("00000000-30f6-4a1d-8203-e7db65795674")]
[Grasshopper2.Author("ObleDor")]
public sealed class RandomNumberTree : Component
{
    public RandomNumberTree()
      : base(new Nomen("Random Number Tree",
                       "Generate a tree of pseudo-random numbers which matches a given tree.",
                       "Maths", "Random"))
    {
    }

    #region (de)serialisation

    public RandomNumberTree(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    #endregion (de)serialisation

    protected override void AddInputs(InputAdder inputs)
    {
      var t0 = Garden.TreeFromArrays<string>([
        ["Apricot", "Banana", "Cherry"],
        ["Lemon", "Lime", "Orange", "Kumquat"],
        ["Eggplant", null, "Pear"],
      ]);
      // The default distribution is uniform over 0 to 1, and the default tree has the same 3-4-3
      // shape with one null.
      var d0 = ContinuousDistribution.CreateUniform(0.0, 1.0);

      inputs.AddGeneric("Tree", "Tr", "Tree whose topology to match.", Access.Tree)
        .Set(t0);
      inputs.AddContinuous("Distribution", "Di",
        "Continuous statistical distribution which controls the limits and spread of random numbers."
      ).Set(d0);
      inputs.AddRandom();
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Random Tree", "Tr", "Pseudo-random number " +
                        "tree with a structure matching that of the input tree.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out var tree);
      access.GetItem(1, out ContinuousDistribution distribution);
      access.GetItem(2, out Grasshopper2.Types.Random.RandomEngine random);

      var sampling = distribution.CreateSamplingConsistent(random, tree.LeafCount);

      // Raising the counter from -1 before use gives flat indices 0, 1 and 2 for the first branch
      // and 3 to 6 for the second branch of the default tree.
      int count = -1;
      var twigs = new Twig<double>[tree.PathCount];
      for (int t = 0; t < tree.PathCount; t++)
      {
        var twig = tree.Twigs[t];
        var pears = new Pear<double>[twig.LeafCount];

        for (int l = 0; l < twig.LeafCount; l++)
        {
          count++;

          // A null leaf uses up its sample without emitting it, which keeps every later value tied
          // to its own position.
          if (twig.NullAt(l)) pears[l] = null;
          else pears[l] = Pear<double>.Create(sampling[count], twig.MetaAt(l));
        }

        twigs[t] = Garden.TwigFromPears(pears);
      }

      var result = Garden.TreeFromTwigs(tree.Paths, twigs);

      access.SetTree(0, result);
    }
  }
