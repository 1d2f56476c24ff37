/*
 * Converts integers, big integers and text into a Language value, returning a Merit grade plus an
 * optional message. Big integers are range-checked and then go through the integer path, which
 * accepts only defined enum values. Text is trimmed and tried against a cascade of matches, from
 * exact keywords and codes down to loose name searches. Within each step the first language in
 * enum order wins. Any failure yields Language.Invariant graded Zilch.
 */
using System;
using System.Numerics;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Linguistic;

namespace Grasshopper.Types.ConversionMethods
{
  public class LanguageConversions : ConversionRepository
  {
    #region Integers

    /// <summary>
    ///   Converts an Integer value to its matching Language equivalent.
    /// </summary>
    /// <param name="from">Integer value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(int from, out Language to, out string message)
    {
      // Enum.IsDefined accepts only values that have a named member, so a plain cast can never
      // yield an unnamed Language.
      if (Enum.IsDefined(typeof(Language), from))
      {
        to = (Language)from;
        message = null;
        return Merit.Direct;
      }

      // Invariant is still written to the out value on failure, but the Zilch grade marks the
      // result as unusable.
      to = Language.Invariant;
      message = $"The integer '{from}' does not map to a defined language locale.";
      return Merit.Zilch;
    }

    /// <summary>
    ///   Converts a BigInt to its matching Language equivalent.
    /// </summary>
    /// <param name="from">BigInt value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(BigInteger from, out Language to, out string message)
    {
      // The range check must come first because an explicit BigInteger-to-int cast throws
      // OverflowException outside the int range. In-range values reuse the int overload and its
      // grades.
      if (from < int.MinValue || from > int.MaxValue)
      {
        to = Language.Invariant;
        message = $"The integer '{from}' does not map to a defined language locale.";
        return Merit.Zilch;
      }

      return Convert((int)from, out to, out message);
    }

    #endregion

    #region Strings

    /// <summary>
    ///   Converts a text string value to its matching Language equivalent.
    /// </summary>
    /// <param name="from">Text value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(string from, out Language to, out string message)
    {
      message = null;
      // Trimming lets padded input such as " fr " match. A null input throws here.
      from = from.Trim();

      if (string.Equals(from, "invariant", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(from, "default", StringComparison.OrdinalIgnoreCase))
      {
        to = Language.Invariant;
        return Merit.Direct;
      }

      // Two-letter text is compared case-insensitively with each language's two-letter ISO name.
      // Without a match it falls through to the later steps.
      if (from.Length == 2)
      {
        foreach (Language language in Enum.GetValues(typeof(Language)))
        {
          if(!string.Equals(language.Info().TwoLetterISOLanguageName, from, StringComparison.OrdinalIgnoreCase))
            continue;

          to = language;
          message = "An ISO two-letter language code was match was found.";
          return Merit.Fair;
        }
      }

      if (from.Length == 3)
      {
        // For each language the ISO name is checked before the Windows name. A Windows-code match
        // on an earlier language therefore beats an ISO match on a later one.
        foreach (Language language in Enum.GetValues(typeof(Language)))
        {
          var info = language.Info();

          if (string.Equals(info.ThreeLetterISOLanguageName, from, StringComparison.OrdinalIgnoreCase))
          {
            to = language;
            message = "An ISO three-letter language code was match was found.";
            return Merit.Fair;
          }

          if (!string.Equals(info.ThreeLetterWindowsLanguageName, from, StringComparison.OrdinalIgnoreCase))
            continue;

          to = language;
          message = "A Microsoft three-letter language code was match was found.";
          return Merit.Fair;
        }
      }

      // An exact enum-name match, ignoring case, is graded Direct like the keywords.
      foreach (Language language in Enum.GetValues(typeof(Language)))
      {
        if (!string.Equals(language.ToString(), from, StringComparison.OrdinalIgnoreCase))
          continue;

        to = language;
        return Merit.Direct;
      }

      // From here on, matching is by substring. Upper-casing both sides makes Contains ignore
      // case. Short text can occur in several names, and only the first language in enum order is
      // returned.
      foreach (Language language in Enum.GetValues(typeof(Language)))
      {
        if (!language.Info().Name.ToUpperInvariant().Contains(from.ToUpperInvariant()))
          continue;

        to = language;
        message = "A match to the global language identifier code was found.";
        return Merit.Direct;
      }

      // The step order sets priority: English name, then display name, then native name.
      foreach (Language language in Enum.GetValues(typeof(Language)))
      {
        if (!language.Info().EnglishName.ToUpperInvariant().Contains(from.ToUpperInvariant()))
          continue;

        to = language;
        message = "A match to the English name of the language was found.";
        return Merit.Fair;
      }

      foreach (Language language in Enum.GetValues(typeof(Language)))
      {
        if (!language.Info().DisplayName.ToUpperInvariant().Contains(from.ToUpperInvariant()))
          continue;

        to = language;
        message = "A match to the local OSs culture name of the language was found.";
        return Merit.Fair;
      }

      foreach (Language language in Enum.GetValues(typeof(Language)))
      {
        if (!language.Info().NativeName.ToUpperInvariant().Contains(from.ToUpperInvariant()))
          continue;

        to = language;
        message = "A match to the native name of the language was found.";
        return Merit.Fair;
      }

      // Reached only when every step above finds no match.
      to = Language.Invariant;
      message = $"The text '{from}' does not map to a defined language locale.";
      return Merit.Zilch;
    }

    #endregion
  }
}
