using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;

namespace DataComponents.Sets
{
  [IoId("00000000-a751-4a7e-83e0-a813d95711e2")]
  [Author("JaneQ")]
  public sealed class CartesianProduct : Component
  {
    public CartesianProduct()
      : base(new Grasshopper2.UI.Nomen("Cartesian Product", "Create the cartesian product of two sets.", "Data", "Sets", 2, Grasshopper2.UI.Rank.Normal))
    {
    }

    public CartesianProduct(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("First Set", "A", "First set of values.", Access.Twig);
      inputs.AddGeneric("Second Set", "B", "Second set of values.", Access.Twig);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTuple("Product", "Pr", "Cartesian product of A⨯B, as a list of tuples.", Access.Twig);
    }

    /// <summary>
    /// Every A is paired with every B. With A = [1,2,3] and B = [x,y], the
    /// result is (1,x), (1,y), (2,x), (2,y), (3,x), (3,y).
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      // Get A and B as raw data.
      access.GetITwig(0, out ITwig twA);
      access.GetITwig(1, out ITwig twB);

      // Get the display names of our inputs to use in the tuple.
      string nameA = Parameters.Input(0).DisplayName;
      string nameB = Parameters.Input(1).DisplayName;

      // We'll make a list of tuples to hold our cartesian product.
      // This tool doesn't rely on matching sizes.
      int countA = twA.LeafCount;
      int countB = twB.LeafCount;

      // The output always has countA * countB entries, one for each pair of items.
      var accum = new List<NTuple>(countA * countB);
      for (int indexA = 0; indexA < countA; indexA++)
      {
        for (int indexB = 0; indexB < countB; indexB++)
        {
          var tuple = new NTuple(
            (nameA, twA[indexA]),
            (nameB, twB[indexB])
            );

          accum.Add(tuple);
        }
      }

      // Output the product.
      access.SetTwig(0, Garden.TwigFromList(accum));
    }
  }
}
