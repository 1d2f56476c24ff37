/*
 * Joins the input fragments, in input order, into one text. Users can add inputs without limit and
 * remove them down to one. VariableParameterMaintenance marks every input as optional and gives
 * each a one-based ordinal name. Process appends only the fragments it can read.
 */
using System.Text;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Create
{
  [IoId("00000000-3057-44aa-8a8c-f5e5217df38c"), Author("MarkT")]
  public sealed class TextConcatenate : Component
  {
    public TextConcatenate()
      : base(new Nomen("Concatenate", "String together two or more fragments into a longer text.", "Text", "Create"))
    {
    }

    public TextConcatenate(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText(string.Empty, string.Empty, string.Empty, Access.Item, Requirement.MustExist)
            .Set("ABC");
      inputs.AddText(string.Empty, string.Empty, string.Empty, Access.Item, Requirement.MustExist)
            .Set("XYZ");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Text", "Tx", "Concatenated text.");
    }

    /// <summary>
    /// Removing an input is refused when only one input is left. Outputs can never be added or
    /// removed.
    /// </summary>
    public override bool CanRemoveParameter(Side side, int index) => side == Side.Input && Parameters.InputCount > 1;

    public override bool CanCreateParameter(Side side, int index) => side == Side.Input;

    public override void DoCreateParameter(Side side, int index, Grasshopper2.Undo.ActionList undo)
    {
      if (side == Side.Input)
      {
        var input = new TextParameter(Nomen.Empty, Access.Item);
        Parameters.AddInput(input, index, undo);
      }
    }

    public override void VariableParameterMaintenance()
    {
      for (var i = 0; i < Parameters.InputCount; i++)
      {
        var input = Parameters.Input(i);
        input.Requirement = Requirement.MayBeMissing;

        // Only the first input is described as the starting fragment. The index is shown
        // one-based, so input 2 gets the fallback name F3.
        if (i == 0)
          input.ModifyNameAndInfo(string.Concat((i + 1).ToEnglishOrdinal(), " fragment."), "Text fragment to start with.");
        else
          input.ModifyNameAndInfo(string.Concat((i + 1).ToEnglishOrdinal(), " fragment."), "Text fragment to append.");

        input.FallbackName = $"F{i + 1}";
      }
    }

    protected override void Process(IDataAccess access)
    {
      var result = new StringBuilder();

      // Any fragment for which GetItem returns false is skipped. With inputs "ABC", a missing one
      // and "XYZ", the result is "ABCXYZ".
      for (var i = 0; i < access.CountIn; i++)
        if (access.GetItem(i, out string fragment))
          result.Append(fragment);

      access.SetItem(0, result.ToString());
    }
  }
}
