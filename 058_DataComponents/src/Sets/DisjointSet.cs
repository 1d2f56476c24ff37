using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;

namespace DataComponents.Sets
{
  [IoId("00000000-3795-4182-9a74-1e07fbfb885c")]
  [Author("JaneQ")]
  public sealed class DisjointSet : Component
  {
    public DisjointSet()
      : base(new Grasshopper2.UI.Nomen("Disjoint Set", "Test whether two sets are fully disjoint.", "Data", "Sets", 2, Grasshopper2.UI.Rank.Normal))
    {
    }

    public DisjointSet(IReader reader)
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
      outputs.AddBoolean("Disjoint", "Dj", "Disjoint state. If true, A and B share no values.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      // Get A and B as raw data.
      access.GetITwig(0, out ITwig twA);
      access.GetITwig(1, out ITwig twB);

      // Build a hash set from A.
      AgnosticHashSet hashSetA = new(twA);

      // Loop through the set data of B, check if they exist in A. If so,
      // return false. Else return true at the end of iteration.
      foreach (IPear pear in twB.Pears)
      {
        if (hashSetA.Contains(pear))
        {
          access.SetItem(0, false);
          return;
        }
      }

      access.SetItem(0, true);
    }
  }
}
