/*
 * Merges meta data from a variable number of item inputs into one collection. Process folds the
 * inputs in order into an accumulator, keeping the earlier value when names collide, and reports
 * the total number of collisions as a warning. Users can add or remove inputs, and
 * VariableParameterMaintenance labels each input by its position.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Undo;
using Grasshopper2.UI;

using GrasshopperIO;


namespace MetaComponents.Modify
{
  [AuthorAttribute("ObleDor")]
  [IoIdAttribute("00000000-CC07-41A3-AB32-EBE972CCED8E")]
  public sealed class MergeMetaData : Component
  {
    public MergeMetaData(IReader reader) : base(reader) { }
    public MergeMetaData()
    : base (new Nomen("Merge Meta Data", "Merge two or more meta data collections.", "Data", "Meta"))
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Names are left empty here; VariableParameterMaintenance assigns them by position.
      inputs.AddMetaData(string.Empty, string.Empty, string.Empty, Access.Item);
      inputs.AddMetaData(string.Empty, string.Empty, string.Empty, Access.Item);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMetaData("Meta Data", "Md", "Merged meta data.");
    }

    protected override void Process(IDataAccess access)
    {
      // Starting from MetaData.Empty makes the output an empty collection, not nothing, when every
      // input is missing or empty.
      var accumulatedMetaData = MetaData.Empty;
      var numTotalCollisions = 0;
      for (var i = 0; i < access.CountIn; ++i)
      {
        if (!access.GetItem(i, out MetaData inputMetaData)) continue;
        if (inputMetaData.IsNullOrEmpty()) continue;

        // Keep retains the accumulated value. If inputs 1 and 2 both hold the same name, input 1's
        // value stays and numCollisions is 1.
        accumulatedMetaData = accumulatedMetaData.Merge(inputMetaData, MergeBehaviour.Keep, out _, out var numCollisions);
        numTotalCollisions += numCollisions;
      }

      if (numTotalCollisions > 0)
        access.AddWarning("Meta name collision", MetaDataMergeCollisionWarning(numTotalCollisions));

      access.SetItem(0, accumulatedMetaData);
    }

    internal static string MetaDataMergeCollisionWarning(int collisions)
    {
      // A count of zero or less yields null; Process calls this only with a positive total.
      if (collisions <= 0) return null;
      if (collisions == 1) return "A single name collision occurred resulting in one dropped value.";
      return $"{collisions.ToEnglishNumeral(" ")} name collisions occured resulting in ({collisions}) dropped values.";
    }

    public override bool CanCreateParameter(Side side, int index) => side == Side.Input;
    public override bool CanRemoveParameter(Side side, int index) => side == Side.Input;

    public override void DoCreateParameter(Side side, int index, ActionList undo)
    {
      // New parameters are created unnamed, the same way as the two default inputs.
      if (side != Side.Input) return;
      var newParameterToAdd = new MetaDataParameter(Nomen.Empty, Access.Item);
      Parameters.AddInput(newParameterToAdd, index, undo);
    }

    public override void VariableParameterMaintenance()
    {
      for (var i = 0; i < Parameters.InputCount; ++i)
      {
        var inputParam = Parameters.Input(i);
        // For i = 1 the text is the second ordinal plus the collision note, which the first input
        // never gets because nothing comes before it.
        inputParam.ModifyNameAndInfo("Meta Data", $"{(i + 1).ToEnglishOrdinal()} meta data to merge." + (i == 0 ? string.Empty : " Colliding names from this collection will be ignored."));
        inputParam.FallbackName = "M" + (i + 1);
      }
    }
  }
}
