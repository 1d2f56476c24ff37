/*
 * Fills the null slots of the first input list with values taken from the same positions in the
 * later input lists, which are scanned in input order. The component starts with two generic
 * inputs and lets the user add or remove inputs while always keeping at least one.
 * VariableParameterMaintenance renames every input from its position. Process gathers all input
 * lists and warns when their lengths differ. When the first list holds no nulls it is returned
 * untouched; otherwise the gaps are filled and a new list is returned.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;


namespace DataComponents.Filter
{
  [IoId("00000000-1B82-43a0-BA28-4763B969C4EA")]
  [Author("JDoe")]
  public sealed class Combine : Component
  {
    public Combine()
    : base(new Nomen("Combine", "Replace the null values in the first list with the parallel values of following lists. This component functions as the inverse of the Sift component. The Sift and Combine components are the preferred tools for conditional logic in Grasshopper.", "Data", "Filter", 1, Rank.Normal))
    { }


    public Combine(IReader reader)
    : base(reader)
    { }


    protected override void AddInputs(InputAdder inputs)
    {
      // The two default lists complement each other: combining them yields Apricot, Banana, Lemon,
      // Orange, Kumquat, Lime, because the first list's null slots at positions 2 and 3 take Lemon
      // and Orange.
      var tmpList1 = new object[] { "Apricot", "Banana", null, null, "Kumquat", "Lime" };
      var tmpList2 = new object[] { null, null, "Lemon", "Orange", "Pear", "Eggplant" };
      // Inputs start with empty names, and VariableParameterMaintenance supplies the real names
      // and descriptions.
      inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Twig)
            .Set(tmpList1);
      inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Twig)
            .Set(tmpList2);
    }


    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Combined List", "Li", "List with inserted non-null values.", Access.Twig);
    }


    #region Maintenance
    public override bool CanCreateParameter(Side side, int index)
    { return side == Side.Input; }


    public override bool CanRemoveParameter(Side side, int index)
    {
      if (side == Side.Output)
        return false;
      // Keeping at least one input matters because Process reads twigs[0] as the master list.
      if (Parameters.InputCount == 1)
        return false;
      return true;
    }


    public override void DoCreateParameter(Side side, int index, ActionList undo)
    { Parameters.AddInput(new GenericParameter(Nomen.Empty, Access.Twig), index, undo); }


    public override void VariableParameterMaintenance()
    {
      // Maintain input meta data.
      for (int i = 0; i < Parameters.InputCount; ++i)
      {
        var p = Parameters.Input(i);
        p.FallbackName = i.ToString();
        // Names are regenerated from the current position each time this method runs, so they
        // follow the input order rather than being stored per parameter.
        p.ModifyNameAndInfo($"Input {i}", $"{(i + 1).ToEnglishOrdinal()} input to combine.");
      }
    }
    #endregion


    protected override void Process(IDataAccess access)
    {
      // Fetch input lists.
      var twigs = new ITwig[Parameters.InputCount];
      for (int i = 0; i < twigs.Length; ++i)
      {
        access.GetITwig(i, out var twig);
        twigs[i] = twig;
      }


      // Validate input list count
      int master = twigs[0].LeafCount;
      for (int i = 1; i < twigs.Length; ++i)
      {
        // A length mismatch only warns; the fill loop below still runs and bounds-checks each
        // later list.
        if (twigs[i].LeafCount != master)
        {
          access.AddWarning($"The '{access.NameIn(i)}' input has a deviant number of values.", "The 'Combine' component was designed to operate on a collection of equally long input lists. Although the component will work, mismatched input like this typically means something has gone wrong.");
        }
      }


      // Return master list if there are no empty slots.
      if (twigs[0].NullCount == 0)
      {
        access.SetTwig(0, twigs[0]);
        return;
      }


      // There are null slots - try to fix.
      // -------------------------------------------
      var tmpOutput = twigs[0].ToPearArray(ToArrayMethod.Always);
      // For each null slot, the first later list holding a non-null value at that index wins.
      // Slots where every later list is null or too short stay null. For example, if the second
      // and third lists hold null and X at that index, X is used.
      for (int i = 0; i < tmpOutput.Length; ++i)
      {
        if (tmpOutput[i] == null)
        {
          for (int j = 1; j < twigs.Length; ++j)
          {
            if (i < twigs[j].LeafCount && !twigs[j].NullAt(i))
            {
              tmpOutput[i] = twigs[j][i];
              break;
            }
          }
        }
      }
      // -------------------------------------------


      // Return new list.
      access.SetTwig(0, Garden.ITwigFromPears(tmpOutput));
    }
  }
}
