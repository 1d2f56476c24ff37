/*
 * Supplies handling for language values. Languages are stored as their integer constant and parsed
 * from either a numeric identifier or a text name. They are described through the culture
 * information returned by Info(), with the invariant language given its own fixed wording.
 */
using System;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.ConversionMethods;
using Grasshopper.Types.Linguistic;
using GrasshopperIO;
using Prose;

namespace Grasshopper.Types.Assistants
{
  /// <summary>
  /// Type assistant for languages.
  /// </summary>
  public sealed class LanguageTypeAssistant : TypeAssistant<Linguistic.Language>
  {
    public LanguageTypeAssistant() : base("Language") { }
    #region Base Implementation
    public override bool Same(Linguistic.Language a, Linguistic.Language b)
    {
      return a.Equals(b);
    }
    public override int Sort(Linguistic.Language a, Linguistic.Language b)
    {
      return a.CompareTo(b);
    }
    public override Text Text(Linguistic.Language instance)
    {
      return Prose.Text.Create($"language:{instance}");
    }
    public override Linguistic.Language Copy(Linguistic.Language instance)
    {
      return instance;
    }
    public override bool Write(IWriter writer, Name location, Linguistic.Language instance)
    {
      // The enum is stored by its integer value. Read casts the stored number straight back, and
      // the Enum.IsDefined check in Test is what rejects a value that matches no constant.
      writer.Integer32(location, (int)instance);
      return true;
    }
    public override bool Read(IReader reader, Name location, out Linguistic.Language instance)
    {
      if (reader.HasItem(location))
      {
        instance = (Linguistic.Language)reader.Integer32(location);
        return true;
      }
      // A missing item yields the invariant language and false.
      instance = Linguistic.Language.Invariant;
      return false;
    }
    public override string DescribePrimary(Data.Pear<Linguistic.Language> pear)
    {
      if (pear.Item == Linguistic.Language.Invariant)
        return "invariant language";

      // The result is the English name followed by the numeric LCID in parentheses.
      return $"{pear.Item.Info().EnglishName} ({pear.Item.Info().LCID})";
    }
    public override string DescribeSecondary(Data.Pear<Linguistic.Language> pear)
    {
      if (pear.Item == Linguistic.Language.Invariant)
        return null;

      // When no native name is available an empty string is returned, whereas the invariant
      // language gives null.
      return pear.Item.Info().NativeName ?? "";
    }
    public override string Format(Linguistic.Language instance)
    {
      if (instance == Linguistic.Language.Invariant)
        return "invariant";

      return instance.Info().EnglishName;
    }
    /// <summary>
    /// Text that parses as an integer after trimming is treated as an identifier; anything else
    /// goes to the name conversion exactly as given. In both paths a Merit.Zilch result means
    /// failure, and the reason it reports becomes the failure.
    /// </summary>
    public override bool Parse(string text, out Linguistic.Language instance, out ParseFailure failure)
    {
      if (int.TryParse(text.Trim(), out int id))
      {
        if (LanguageConversions.Convert(id, out instance, out string reason) == Merit.Zilch)
        {
          failure = reason;
          return false;
        }
        
        failure = null;
        return true;
      }

      if (LanguageConversions.Convert(text, out instance, out string cultureReason) == Merit.Zilch)
      {
        failure = cultureReason;
        return false;
      }

      failure = null;
      return true;
    }
    public override int Hash(Linguistic.Language instance)
    {
      return base.Hash(instance);
    }
    public override bool Test(Linguistic.Language instance, out string invalidReason)
    {
      if (!Enum.IsDefined(typeof(Linguistic.Language), instance))
      {
        invalidReason = $"Language is a not a known constant.";
        return false;
      }
      invalidReason = null;
      return true;
    }
    #endregion
  }
}
