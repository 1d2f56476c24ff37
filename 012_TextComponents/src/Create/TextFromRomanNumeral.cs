/*
 * Turns an integer into a Roman numeral using ToRomanNumeral. It first adds a warning when the
 * value is zero, negative, or 4000 or more, since Roman numerals can't readily express those.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Create
{
  [IoId("00000000-1fb8-447e-97a5-73e8162d7fe3"), Author("MarkT")]
  public sealed class TextFromRomanNumeral : Component
  {
    public TextFromRomanNumeral()
      : base(new Nomen("Text From Roman", "Convert an integer into a Roman numeral.", "Text", "Create", 1, Rank.Obscure))
    {
    }

    public TextFromRomanNumeral(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // The defaults include 4 and 99, which need subtractive forms such as IV.
      inputs.AddInteger("Integer", "In", "Integer to convert.", Access.Item, Requirement.MustExist)
            .Set(1, 2, 3, 4, 5, 50, 99);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Text", "Tx", "Text representing the integer.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<int>(0, out var value);

      // Even if one restricts Roman numerals to their use in letter-numbering, they don't
      // have a representation for 0, and they don't have a native way to represent negative
      // numbers.
      if (value == 0) access.AddWarning("Ex Terminis", "Romani numerum nullum intellexerunt.");
      else if (value < 0) access.AddWarning("Ex Terminis", "Romani nullam negativorum multitudinem conceperunt.");
      else if (value >= 4000) access.AddWarning("Ex Terminis", "Romani magnis numeris non facile numerantur.");

      // The checks form an else-if chain, so each value raises at most one warning. A warning
      // doesn't stop the conversion: the result of ToRomanNumeral is still written for zero,
      // negative and large values.
      access.SetItem(0, value.ToRomanNumeral());
    }
  }
}
