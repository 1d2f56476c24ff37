/*
 * Removes items from a list at a fixed step, counting forward from a start index for a positive
 * frequency or backward for a negative one, and also outputs the boolean mask it applied. Process
 * builds the mask first and then hands it to RemovePattern, so the two outputs describe the same
 * culled positions.
 */
using System;
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;


namespace DataComponents.Filter
{
  [IoId("00000000-9AF8-4255-BA16-A2E625FF62B8")]
  [Author("JDoe")]
  public sealed class CullByFrequency : Component
  {

    public CullByFrequency()
    : base(new Nomen("Cull By Frequency", "Remove every Nth item from a list.", "Data", "Filter", 10))
    { }


    public CullByFrequency(IReader reader)
    : base(reader)
    {
      // Components read back from a file also get the Start input marked as optional, matching the
      // requirement set in AddInputs.
      Parameters.Input(2).Requirement = Requirement.MayBeMissing;
    }


    protected override void AddInputs(InputAdder inputs)
    {
      var tmpList1 = new object[] { "Apricot", "Banana", "Cherry", "Dewberry", "EggPlant" };
      inputs.AddGeneric("List", "Li", "List whose items to cull.", Access.Twig)
            .Set(tmpList1);

      inputs.AddInteger("Frequency", "Fq", "Culling frequency. From a given starting point, every Nth item will be culled.", new UiInteger(2, 2, 100), Access.Item);
      inputs.AddIndex("Start", "St", "Index of first item to cull. If no start is given, culling begins at the last item of the first cycle, so every Nth item is culled.", Access.Item, Requirement.MayBeMissing);
    }


    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Culled List", "Li", "List without the culled items.", Access.Twig);
      outputs.AddBoolean("Culling Pattern", "Cp", "The applied culling pattern.", Access.Twig);
    }


    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig list);
      access.GetItem(1, out int freq);
      bool hasStart = access.GetIndex(2, list.LeafCount, out int start);


      // Input validation.
      if (list.LeafCount == 0)
      {
        access.SetTwig(0, list);
        return;
      }

      // A zero frequency is rejected before the loops, where a step of zero would never advance i.
      if (freq == 0)
      {
        access.AddError($"The '{access.NameIn(1)}' input contains an invalid frequency.", "Only non-zero integers are valid culling frequencies.");
        return;
      }


      // Compute start of culling.
      if (!hasStart)
      {
        // With 5 items and a frequency of 2, culling begins at index 1 and hits 1 and 3. With a
        // frequency of -2 it begins at 5 - 2 = 3 and hits 3 and 1.
        if (freq > 0)
          start = freq - 1;
        else
          start = list.LeafCount + freq;
      }


      // Compute culling pattern.
      bool[] cullingPattern = new bool[list.LeafCount];
      if (freq > 0)
      {
        // Positions before index zero are skipped rather than written, so a negative start only
        // delays the first cull.
        for (int i = start; i < cullingPattern.Length; i += freq)
          if (i >= 0)
            cullingPattern[i] = true;
      }
      else
      {
        // Walking backward, positions past the end are skipped until i drops into range.
        for (int i = start; i >= 0; i += freq)
          if (i < cullingPattern.Length)
            cullingPattern[i] = true;
      }


      // Return results.
      access.SetTwig(0, list.RemovePattern(cullingPattern, RemovalMethod.RemoveWhenTrue));
      access.SetTwig(1, cullingPattern);
    }
  }
}
