/*
 * Picks a flag key for a language and draws the flag through FlagArchive. Key first checks a fixed
 * list of regional languages, then maps Invariant to no flag and Zhonghua to CN. For any other
 * language, Region uses the language's numeric value as a culture identifier and derives a
 * two-letter ISO region code from it. A null key means there is no flag, which makes Draw return
 * false. Has passes the key to FlagArchive.Contains.
 */
using System;
using System.Globalization;

using Eto.Drawing;

using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Linguistic;

/// <summary>
/// Flag renderer. Maps languages to a flag key, either a regional flag or a national flag by region code.
/// Languages without a flag return false from <see cref="Draw"/>.
/// </summary>
internal static class LanguageFlags
{
    internal static bool Draw(Graphics graphics, RectangleF frame, Language language)
    {
        if (graphics == null)
            throw new ArgumentNullException(nameof(graphics));

        // A frame with zero or negative width or height draws nothing and returns false.
        if (frame.Width <= 0.0f || frame.Height <= 0.0f)
            return false;

        string key = Key(language);
        if (key == null)
            return false;

        return FlagArchive.Draw(graphics, frame.ToInnerSquare(), key);
    }

    internal static bool Has(Language language)
    {
        return FlagArchive.Contains(Key(language));
    }

    internal static string Key(Language language)
    {
        switch (language)
        {
            case Language.Basque:
                return "Basque";

            case Language.Breton:
                return "Breton";

            case Language.Catalan:
                return "Catalan";

            case Language.Corsican:
                return "Corsican";

            case Language.Alsatian:
                return "Alsace";

            case Language.Frisian:
                return "Frisia";

            case Language.Galician:
                return "Galicia";

            case Language.Occitan:
                return "Occitania";

            case Language.Welsh:
                return "Wales";

            // Several languages share one key: both Sorbian variants map to Sorbia, and the four
            // listed Sami languages map to Sapmi.
            case Language.SorbianUpper:
            case Language.SorbianLower:
                return "Sorbia";

            case Language.Lule:
            case Language.Sami:
            case Language.Skolt:
            case Language.Inari:
                return "Sapmi";

            default:
                break;
        }

        // These checks run after the switch, so the regional names above take priority over any
        // region lookup.
        if (language == Language.Invariant)
            return null; // culture-invariant: no national flag

        if (language == Language.Zhonghua)
            return "CN";

        return Region(language);
    }

    private static string Region(Language language)
    {
        CultureInfo culture;
        try
        {
            // The enum value is cast to an LCID; a value the runtime cannot map throws here, and
            // the method returns null.
            culture = new CultureInfo((int)language);
        }
        catch (Exception)
        {
            return null; // unmapped LCID
        }

        string code;
        try
        {
            code = new RegionInfo(culture.Name).TwoLetterISORegionName; // ISO 3166-1 alpha-2
        }
        catch (Exception)
        {
            return null; // language-only cultures ("en", "fr"): no region
        }

        // Rejects any region name that is not exactly two letters.
        if (!IsCountry(code))
            return null;

        if (string.Equals(code, "CS", StringComparison.OrdinalIgnoreCase))
            return "RS"; // legacy Serbia and Montenegro -> Serbia now

        // Upper-casing makes the key independent of the case RegionInfo returns; for example, "de"
        // becomes "DE".
        return code.ToUpperInvariant();
    }

    private static bool IsCountry(string code)
    {
        return code != null &&
               code.Length == 2 &&
               char.IsLetter(code[0]) &&
               char.IsLetter(code[1]);
    }
}
