/*
 * Writes an integer as English words, or as plain digits once its magnitude passes the transition
 * value.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Create
{
  [IoId("00000000-76c4-469c-9799-60e166b8074e"), Author("MarkT")]
  public sealed class TextFromCardinal : Component
  {
    public TextFromCardinal()
      : base(new Nomen("Text From Cardinal", "Convert an integer into English text.", "Text", "Create", 1, Rank.Obscure))
    {
    }

    public TextFromCardinal(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Integer", "In", "Integer to convert.", Access.Item, Requirement.MustExist)
            .Set(-5, 0, 12, 99);

      inputs.AddInteger("Transition", "Tr", "Magnitude at which to switch from words to digits.", Access.Item, Requirement.MustExist)
            .Set(20);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Text", "Tx", "Text representing the cardinal integer.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<int>(0, out var value);
      access.GetItem<int>(1, out var threshold);

      // Both sides compare magnitudes, so a negative transition works like its positive value.
      // With a transition of 20, the values 12 and 20 become words, while 99 and -99 stay as
      // digits.
      if (Math.Abs(value) > Math.Abs(threshold))
      {
        access.SetItem(0, value.ToString());
        return;
      }

      access.SetItem(0, value.ToEnglishNumeral(" "));
    }
  }
}
