/*
 * Applies a Unicode normalisation form to a text, with the form chosen through an enum input.
 */
using System.Text;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Operators
{
  [IoId("00000000-4aae-462b-8d68-39f82af9dc58")]
  [Author("ObleDor")]
  public sealed class NormaliseText : Component
  {
    #region constructors

    public NormaliseText() : base(
      new Nomen(
        "Normalise Text",
        "Apply one of the standard Unicode normalisation methods to a text.",
        "Text", "Operators", 3, Rank.Important))
    { }

    public NormaliseText(IReader reader) : base(reader)
    { }

    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text to normalise.", Access.Item, Requirement.MustExist).Set("\u2461 P\u00e4\u00e4ryn\u00e4 \ud83c\udf50");
      inputs.AddEnum("Method", "Mt", "Normalisation method.", NormalisationMethod.ExactDecomposition, Access.Item, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Text", "TX", "Normalised text.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out string text);
      // The enum value is read as a .NET NormalizationForm, so it maps directly onto composed or
      // decomposed forms C, D, KC or KD.
      _ = access.GetItem(1, out NormalizationForm form);

      // string.Normalize throws an ArgumentException when the text contains invalid code points
      // such as unpaired surrogates.
      string output = text.Normalize(form);

      access.SetItem(0, output);
    }
  }
}
