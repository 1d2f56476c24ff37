/*
 * Builds up to a limited number of reorderings of one list, each as its own branch, and reports
 * how many were produced. The order of permutations can come from an optional random engine; the
 * limit is also capped by the factorial of the list length.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;

using GrasshopperIO;

namespace DataComponents.List
{
  [IoId("00000000-ec4e-4616-98b1-cbb7ff9291de")]
  [Author("JaneDoe")]
  public sealed class Permutations : Component
  {
    public Permutations()
      : base(new Nomen(
               "Permutations",
               "Create various permutations of a list.",
               "Data", "List",
               1,
               Rank.Normal))
    {

    }
    public Permutations(IReader reader)
      : base(reader)
    {

    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs
        .AddGeneric(
          "List", "Li", "List to permute.", Access.Twig)
        .Set(new object[] { "Apricot", "Banana", "Cherry", "Dewberry" });

      inputs.AddInteger(
        "Limit", "Lm", "Maximum number of permutations to generate.",
        new UiInteger(1000, 1, 10000));

      inputs
        .AddRandom(
          "Random", "Rd", "Optional random engine to use for permutation ordering.", Access.Item, Requirement.MayBeMissing)
        .Set(RandomEngine.Default);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric(
        "Permutations", "Pm",
        "Tree containing permutations of the input list.",
        Access.Tree);

      outputs.AddInteger(
        "Count", "Cn",
        "Number of unique permutations generated.",
        Access.Item);

      outputs[0].Display = ObjectDisplay.Hidden;
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig twig);
      access.GetItem(1, out int limit);
      // ok is false when no engine is supplied; null is then passed to Maths.Permutations instead
      // of an engine instance.
      bool ok = access.GetItem(2, out RandomEngine engine);

      access.RectifyDomain(ref limit, (0, 1000000000), "limit");
      // The factorial is computed as a BigInteger, so long lists don't overflow, and taking the
      // minimum with limit keeps the cast to int in range. Four items give 24, so a limit of 1000
      // becomes 24.
      limit = (int)Maths.Min(Maths.Factorial(twig.LeafCount, access.Solution.Token), new System.Numerics.BigInteger(limit));

      var leaves = new List<ITwig>(limit);
      var paths = new List<Path>(limit);

      foreach (Maths.IndexMap map in Maths.Permutations(twig.LeafCount, access.Solution.Token, ok ? engine.CreateInstance() : null))
      {
        // Stops once limit branches exist, which also covers a limit of 0.
        if (leaves.Count >= limit)
          break;

        // Sort applies the index order of the current map to the twig.
        ITwig shuffled = twig.Sort(map.Array);
        leaves.Add(shuffled);
        // Branch paths extend the iteration index with a counter that starts at 1, since the count
        // is read after the Add.
        paths.Add(new Path(access.Index, leaves.Count));
      }

      access.SetTree(0, Garden.ITreeFromITwigs(new Paths(paths), leaves));
      // Count reports the branches actually made, which can be fewer than limit if the permutation
      // sequence ends early.
      access.SetItem(1, leaves.Count);
    }
  }
}
