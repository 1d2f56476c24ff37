/*
 * Lowercases a text using a language culture. The component implements IPinCushion to declare
 * support for the linguistic culture pin, and Process reads the language from the data access
 * before converting.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types.Linguistic;
using GrasshopperIO;

namespace TextComponents.Operators
{
  [IoId("00000000-7862-485e-9864-2e1609728b40")]
  [Author("ObleDor")]
  public sealed class Lowercase : Component, IPinCushion
  {
    #region constructors

    public Lowercase() : base(
      new Nomen(
        "Lower Case",
        "Convert all characters in a text block to their lowercase equivalents.",
        "Text", "Operators", 1, Rank.Normal))
    { }

    public Lowercase(IReader reader) : base(reader)
    { }

    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text to make lowercase.", Access.Item, Requirement.MustExist).Set("AbCdEf");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Text", "tx", "Lower case version of the input text.", Access.Item);
    }

    /// <summary>
    /// Yields only the culture pin id, so that is the one pin type this component reports as
    /// supported.
    /// </summary>
    System.Collections.Generic.IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return LinguisticCulturePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out string text);

      // The culture comes from the data access rather than from an input parameter, and its
      // StringLowercase applies that culture's casing rules.
      _ = access.GetLanguage(out Language langCulture);
      string result = langCulture.StringLowercase(text);

      access.SetItem(0, result);
    }
  }
}
