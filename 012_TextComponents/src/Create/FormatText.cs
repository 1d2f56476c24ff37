/*
 * Fills the numbered placeholders in a template text with values from the inputs after it, using
 * string.Format with the component's language. Input 0 holds the template. Input i feeds
 * placeholder {i-1}. Users can add or remove value inputs, and VariableParameterMaintenance
 * renames them so their names keep matching their placeholders.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Create
{
  [IoId("00000000-67da-49aa-a32e-83a9e2c426bd"), Author("MarkT")]
  public sealed class FormatText : Component, IPinCushion
  {
    /// <summary>
    /// This {0} is not used by string.Format. VariableParameterMaintenance swaps it for each
    /// input's own placeholder, so input 2 reads "Value replacing {1} in the input text."
    /// </summary>
    private const string Info = "Value replacing {0} in the input text.";

    public FormatText()
    : base(new Nomen("Format", "Replace bracketed indices embedded within a text using the input with the same index.", "Text", "Create", 1, Rank.Important))
    {
    }

    public FormatText(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text with bracketed indices.", Access.Item, Requirement.MustExist)
            .Set("PI approximately equals {0:0.00}, as Archimedes figured out in {1} B.C.");
      inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Item, Requirement.MustExist)
            .Set(Math.PI);
      inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Item, Requirement.MustExist)
            .Set(250);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Result", "Rs", "Modified text.");
    }

    /// <summary>
    /// Input 0 is the template and must stay first, because every value input maps to placeholder
    /// {index-1}. Outputs are fixed.
    /// </summary>
    public override bool CanCreateParameter(Side side, int index)
    {
      if (side == Side.Output) return false;
      if (index == 0) return false;
      return true;
    }
    public override bool CanRemoveParameter(Side side, int index) => CanCreateParameter(side, index);

    public override void DoCreateParameter(Side side, int index, Grasshopper2.Undo.ActionList undo)
    {
      if (side == Side.Input && index > 0)
      {
        var input = new GenericParameter(new Nomen("Value", Info), Access.Item);
        Parameters.AddInput(input, index, undo);
      }
    }

    public override void VariableParameterMaintenance()
    {
      for (var i = 1; i < Parameters.InputCount; i++)
      {
        var input = Parameters.Input(i);

        // The tripled braces print literal braces, so input 1 gets "{0}" and input 3 gets "{2}".
        var name = $"{{{i - 1}}}";
        input.FallbackName = name;
        input.ModifyNameAndInfo("Value", Info.Replace("{0}", name));
        input.Requirement = Requirement.MayBeMissing;
      }
    }

    IEnumerable<Guid> IPinCushion.SupportedPins 
    {
      get
      {
        yield return LinguisticCulturePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<string>(0, out var text);
      access.GetLanguage(out Language language);
      var items = new object[access.CountIn - 1];
      for (var i = 1; i < access.CountIn; i++)
      {
        access.GetItem<object>(i, out var item);
        // A null item is formatted as an empty string. A placeholder fed by a missing value
        // therefore just vanishes from the result.
        items[i-1] = item ?? string.Empty;
      }
      // With the defaults, {0:0.00} turns Math.PI into 3.14 and {1} turns 250 into 250. The
      // decimal separator comes from the language's format provider.
      access.SetItem(0, string.Format(language.Info(), text, items));
    }
  }
}
