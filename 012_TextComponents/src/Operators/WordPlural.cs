/*
 * Turns a singular English noun into its plural by passing the word to Prose.ToPlural and
 * outputting the result as a single item.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Doc;
using GrasshopperIO;

namespace TextComponents.Operators
{
  [IoId("00000000-d2f3-4635-98e4-94957f72102c")]
  [Author("ObleDor")]
  public sealed class WordPlural : Component
  {
    #region constructors

    public WordPlural() : base(
      new Nomen(
        "Word Plural",
        "Apply standard English language rules to create the plural of a noun.",
        "Text", "Operators", 2, Rank.Normal))
    { }

    public WordPlural(IReader reader) : base(reader)
    { }

    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Word", "Sn", "Singular noun.", Access.Item, Requirement.MustExist).Set("Word");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Plural", "Pl", "Best guess at the plural of the input noun.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out string word);

      // The word reaches Prose.ToPlural unchanged, so how regular and irregular nouns are handled
      // depends entirely on that method.
      string plural = Prose.ToPlural(word);
      access.SetItem(0, plural);
    }
  }
}
