/*
 * Merges any number of integer index maps, one per input, into a single map. Each input twig
 * becomes an IndexMap in the slot for its input position. The filled array goes to
 * IndexMap.Combine, and the combined map's array is the only output. The user adds and removes
 * inputs; VariableParameterMaintenance then renames and re-flags them by position.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;
using System;

namespace DataComponents.Order
{
  [Author("ObleDor")]
  [IoId("00000000-89ff-45b9-8fea-9dc49fea908d")]
  public sealed class CombineIndexMaps
    : Component
  {
    #region Constructors

    public CombineIndexMaps()
    : base(new Nomen("Combine Maps", "Combine two or more index maps into a single map.", "Data", "Order", 2))
    { }

    public CombineIndexMaps(IReader reader)
    : base(reader)
    { }

    #endregion

    #region Protected methods

    protected override void AddInputs(InputAdder inputs)
    {
      // Names are left empty here because VariableParameterMaintenance assigns every input's name
      // from its position.
      inputs.AddInteger("", "", "", Access.Twig);
      inputs.AddInteger("", "", "", Access.Twig);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Combined Map", "Pm", "Combined index map.", Access.Twig);
    }

    public override bool CanCreateParameter(Side side, int index)
      => side is Side.Input;

    /// <summary>
    /// Outputs are fixed. An input can be removed only while at least two exist, so the last
    /// remaining input cannot be removed.
    /// </summary>
    public override bool CanRemoveParameter(Side side, int index)
    {
      if (side is Side.Output)
        return false;
     
      if (Parameters.InputCount < 2)
        return false;

      return true;
    }

    public override void DoCreateParameter(Side side, int index, ActionList undo)
    {
      if (side is Side.Input)
        Parameters.AddInput(new IntegerParameter(Nomen.Empty, Access.Twig), index, undo);
    }

    public override void VariableParameterMaintenance()
    {
      // Each input is made optional and named from its position. For example, index 1 gets the
      // ordinal of 2 and the fallback name M2.
      for (int i = 0; i < Parameters.InputCount; ++i)
      {
        var input = Parameters.Input(i);
        input.Requirement = Requirement.MayBeMissing;

        var ordinal = (i + 1).ToEnglishOrdinal();
        input.ModifyNameAndInfo($"{ordinal} Map", $"{ordinal} map to combine.");
        input.FallbackName = $"M{i + 1}";
      }
    }

    protected override void Process(IDataAccess access)
    {
      // Slots for missing, empty or null-containing inputs stay null in this array, and the whole
      // array is still passed to Combine.
      var maps = new IndexMap[Parameters.InputCount];

      for (int i = 0; i < Parameters.InputCount; ++i)
      {
        access.GetTwig(i, out Twig<int> twig);
        if (twig is null || twig.LeafCount is 0)
          continue;

        if (twig.NullCount > 0)
        {
          access.AddError("Null input values.", "An index map may not contain null values, the entire map will be skipped.");
          continue;
        }

        maps[i] = new IndexMap(twig.ToItemArray(ToArrayMethod.Always));
      }

      var map = IndexMap.Combine(maps);
      access.SetTwig(0, map.Array);
    }
#endregion
  }
}
