/*
 * Removes from twig A every pear that occurs in twig B, keeping the order and any repeats of the
 * remaining pears. When B cannot be read or is empty, A is emitted unchanged and no set is built.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types;

namespace DataComponents.Sets
{
  [IoId("00000000-c6d8-48fd-a084-ce8070df93c5")]
  [Author("ObleDor")]
  public sealed class SetSubtraction : Component
  {
    public SetSubtraction()
        : base(new Nomen("Set Subtraction", "Create a set which contais only those elements from set A that do not also occur in set B. Note that duplicate elements in A will be retrained.", "Data", "Sets", 1)) { }

    public SetSubtraction(IReader reader)
      : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("First Set", "A", "Set to subtract from.", Access.Twig);
      inputs.AddGeneric("Second Set", "B", "Subtraction set.", Access.Twig, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Remainder", "Rm", "Set containing the elements present in A, but not in B.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      ITwig a_twig;
      access.GetITwig(0, out a_twig);

      ITwig b_twig;
      // Example: A = {1, 1, 2, 3} and B = {2} give {1, 1, 3}; both copies of 1 stay because only
      // membership in B is tested.
      if (access.GetITwig(1, out b_twig) && b_twig.LeafCount > 0)
      {
        var set = new AgnosticHashSet(b_twig);
        // The capacity assumes nothing is removed, which is the largest possible result.
        var pears = new List<IPear>(a_twig.LeafCount);
        foreach (var pear in a_twig.Pears)
        {
          if (!set.Contains(pear))
            pears.Add(pear);
        }

        access.SetTwig(0, Garden.ITwigFromPears(pears));
      }
      else
        access.SetTwig(0, a_twig);
    }
  }
}
