/*
 * Maps Language values to .NET culture data and to hard-coded groupings, and draws small vector
 * flag icons for them. The string helpers turn a Language into a CultureInfo through Info, with
 * Invariant handled separately, and then use that culture's CompareInfo or TextInfo;
 * StringOrdering wraps the CompareInfo in OrderingComparer so SortMap can build an IndexMap.
 * Families and regions are lazy iterators, and FindFamily and FindRegion scan them in declaration
 * order to invert the lookup. ToFlag caches what CreateLanguageFlag returns, and FlagIcon draws a
 * field plus bands, crosses, dots and polygons in list order, with HarvestNextElements grouping
 * each run of same-direction bands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;

namespace Grasshopper2.Types.Linguistic
{
  /// <summary>
  /// Provides a range of extension methods for <see cref="Language"/> objects.
  /// </summary>
  public static partial class LanguageExtensionMethods
  {
    /// <summary>
    /// Shared by all callers of ToFlag and guarded by locking on the dictionary itself. Null
    /// results are stored too, so a language with no flag design is not rebuilt on every call.
    /// </summary>
    private static readonly Dictionary<Language, IIcon> _flagCache = new Dictionary<Language, IIcon>();

    /// <summary>
    /// Returns the <see cref="CultureInfo"/> object corresponding to a <see cref="Language"/>.
    /// </summary>
    public static CultureInfo Info(this Language language)
    {
      // Invariant maps to the shared invariant culture and never goes through the LCID constructor
      // below.
      if (language == Language.Invariant)
        return CultureInfo.InvariantCulture;

      // Every other enum value is cast to int and used as a locale identifier. The constructor
      // throws CultureNotFoundException when the runtime has no culture for that number. A new
      // CultureInfo is created on each call, so the helpers below pay that cost every time they
      // run.
      return new CultureInfo((int)language);
    }

    /// <summary>
    /// Returns a friendly string representation of a <see cref="Language"/>.
    /// </summary>
    /// <param name="language">Language object to represent.</param>
    /// <param name="includeDetails">True to include the Language's CultureInfo details in the string.</param>
    public static string ToString(this Language language, bool includeDetails)
    {
      // Checked before Info so Invariant gets a fixed label instead of the invariant culture's own
      // names.
      if (language == Language.Invariant)
        return "Invariant";

      var info = language.Info();
      // Without details the result is only the culture's EnglishName.
      if (!includeDetails)
        return info.EnglishName;

      // With details the format is "EnglishName (LCID, NativeName)": the English name, then the
      // numeric identifier and the native name in brackets, separated by a comma.
      return $"{info.EnglishName} ({info.LCID}, {info.NativeName})";
    }

    /// <summary>
    /// Compares two strings in the logical order of a language.
    /// </summary>
    public static int StringComparison(this Language language, string a, string b, CompareOptions options = CompareOptions.None)
    {
      // Follows the CompareInfo sign convention: negative when a sorts before b, zero when the
      // culture treats them as equal, positive when a sorts after b. Options such as IgnoreCase
      // change what counts as equal. Invariant also goes through Info, so it uses the invariant
      // culture's comparison rules.
      return language.Info().CompareInfo.Compare(a, b, options);
    }

    /// <summary>
    /// Compares two strings for logical equality in the logical order of a language.
    /// </summary>
    public static bool StringEquality(this Language language, string a, string b, CompareOptions options = CompareOptions.None)
    {
      // Equality means a zero culture comparison, not ordinal equality. With
      // CompareOptions.IgnoreCase, "abc" and "ABC" are equal, and strings that differ only in ways
      // the culture ignores also compare equal.
      return language.Info().CompareInfo.Compare(a, b, options) == 0;
    }

    /// <summary>
    /// Returns a list of indices corresponding to a <see cref="Language"/>'s sort order.
    /// </summary>
    /// <param name="language">Language to order by.</param>
    /// <param name="keys">Input keys.</param>
    /// <param name="options">Comparison options</param>
    public static IndexMap StringOrdering(this Language language, string[] keys, CompareOptions options = CompareOptions.None)
    {
      // Null or empty input gives an empty map without creating any culture data.
      if (keys.IsNullOrEmpty())
        return new IndexMap(Array.Empty<int>());

      // A single key needs no comparison. new int[1] is zero-filled, so the map is just [0].
      if (keys.Length == 1)
        return new IndexMap(new int[1]);

      // OrderingComparer adapts the culture's CompareInfo and the options to IComparer<string>.
      // SortMap orders the keys with it and returns the index permutation through map.
      var cmp = new OrderingComparer(language.Info().CompareInfo, options);
      keys.SortMap(out var map, cmp);

      return map;
    }

    /// <summary>
    /// Converts all the characters of a string into uppercase.
    /// </summary>
    public static string StringUppercase(this Language language, string text)
    {
      // Invariant uses the culture-independent casing rules of string.ToUpperInvariant.
      if (language == Language.Invariant)
        return text.ToUpperInvariant();

      // Other languages use their culture's TextInfo, so casing follows that culture. For example,
      // under a Turkish culture lowercase 'i' becomes dotted 'İ' rather than 'I'.
      return language.Info().TextInfo.ToUpper(text);
    }

    /// <summary>
    /// Converts all the characters of a string into lowercase.
    /// </summary>
    public static string StringLowercase(this Language language, string text)
    {
      // Same split as StringUppercase: invariant rules for Invariant, otherwise the culture's
      // TextInfo.
      if (language == Language.Invariant)
        return text.ToLowerInvariant();

      // Culture rules apply here too. Under a Turkish culture, 'I' lowercases to dotless 'ı'.
      return language.Info().TextInfo.ToLower(text);
    }

    /// <summary>
    /// Measures the length of a string in text elements.
    /// </summary>
    public static int StringLength(this Language language, string text)
    {
      // For Invariant the count is in UTF-16 code units. A character outside the Basic
      // Multilingual Plane counts as 2, and 'e' followed by a combining accent also counts as 2.
      if (language == Language.Invariant)
        return text.Length;

      // Every other language counts text elements (grapheme clusters), so both examples above
      // count as 1. The language value is not used on this path, so every non-invariant language
      // gives the same result.
      var stringInfo = new StringInfo(text);
      return stringInfo.LengthInTextElements;
    }

    /// <summary>
    /// Yields all linguistic families defined in Grasshopper.
    /// </summary>
    public static IEnumerable<(LanguageFamily, bool isPrimary)> LinguisticFamilies
    {
      // Lazy iterator: each enumeration starts again from the first family, and nothing is cached
      // between enumerations.
      get
      {
        // The sequence has two parts. The 13 families yielded before the flag flips are marked
        // primary, and the 19 after it are not. FindFamily searches in this order and stops at the
        // first family whose list contains the language.
        bool isPrimary = true;
        yield return (LanguageFamily.CentralIndic, isPrimary);
        yield return (LanguageFamily.Dravidian, isPrimary);
        yield return (LanguageFamily.FennoUgric, isPrimary);
        yield return (LanguageFamily.Germanic, isPrimary);
        yield return (LanguageFamily.Hellenic, isPrimary);
        yield return (LanguageFamily.IndoAryan, isPrimary);
        yield return (LanguageFamily.Iranian, isPrimary);
        yield return (LanguageFamily.Japonic, isPrimary);
        yield return (LanguageFamily.Koreanic, isPrimary);
        yield return (LanguageFamily.Romance, isPrimary);
        yield return (LanguageFamily.Semitic, isPrimary);
        yield return (LanguageFamily.Slavic, isPrimary);
        yield return (LanguageFamily.Turkic, isPrimary);
        // Every family yielded from here on is paired with false.
        isPrimary = false;
        yield return (LanguageFamily.AfroAsiatic, isPrimary);
        yield return (LanguageFamily.Albanian, isPrimary);
        yield return (LanguageFamily.Arauconian, isPrimary);
        yield return (LanguageFamily.Armenian, isPrimary);
        yield return (LanguageFamily.Baltic, isPrimary);
        yield return (LanguageFamily.Basque, isPrimary);
        yield return (LanguageFamily.Celtic, isPrimary);
        yield return (LanguageFamily.EskimoAleut, isPrimary);
        yield return (LanguageFamily.Iroquoian, isPrimary);
        yield return (LanguageFamily.Kartvelian, isPrimary);
        yield return (LanguageFamily.Khmer, isPrimary);
        yield return (LanguageFamily.MalayoPolynesian, isPrimary);
        yield return (LanguageFamily.Mayan, isPrimary);
        yield return (LanguageFamily.Mongolic, isPrimary);
        yield return (LanguageFamily.NigerCongo, isPrimary);
        yield return (LanguageFamily.Quechua, isPrimary);
        yield return (LanguageFamily.SinoTibetan, isPrimary);
        yield return (LanguageFamily.KraDai, isPrimary);
        yield return (LanguageFamily.Vietic, isPrimary);
      }
    }

    /// <summary>
    /// Yields all linguistic regions defined in Grasshopper.
    /// </summary>
    public static IEnumerable<(LanguageRegion Macro, LanguageRegion Micro)> LinguisticRegions
    {
      // Yields 22 (macro, micro) pairs across five macro regions. Only micro regions appear in the
      // second slot, and FindRegion depends on that because it enumerates only the micro member's
      // languages. The order of the pairs is the order FindRegion searches in.
      get
      {
        // For each macro region these pairs name the same micro regions that
        // Languages(LanguageRegion) concatenates for it, though not always in the same order.
        yield return (LanguageRegion.Europe, LanguageRegion.EasternEurope);
        yield return (LanguageRegion.Europe, LanguageRegion.NorthernEurope);
        yield return (LanguageRegion.Europe, LanguageRegion.SouthernEurope);
        yield return (LanguageRegion.Europe, LanguageRegion.WesternEurope);
        yield return (LanguageRegion.Americas, LanguageRegion.Caribbean);
        yield return (LanguageRegion.Americas, LanguageRegion.CentralAmerica);
        yield return (LanguageRegion.Americas, LanguageRegion.NorthAmerica);
        yield return (LanguageRegion.Americas, LanguageRegion.SouthAmerica);
        yield return (LanguageRegion.Asia, LanguageRegion.CentralAsia);
        yield return (LanguageRegion.Asia, LanguageRegion.EasternAsia);
        yield return (LanguageRegion.Asia, LanguageRegion.SouthernAsia);
        yield return (LanguageRegion.Asia, LanguageRegion.SouthEasternAsia);
        yield return (LanguageRegion.Asia, LanguageRegion.WesternAsia);
        yield return (LanguageRegion.Africa, LanguageRegion.CentralAfrica);
        yield return (LanguageRegion.Africa, LanguageRegion.EasternAfrica);
        yield return (LanguageRegion.Africa, LanguageRegion.NorthernAfrica);
        yield return (LanguageRegion.Africa, LanguageRegion.SouthernAfrica);
        yield return (LanguageRegion.Africa, LanguageRegion.WesternAfrica);
        // Of the four Oceania micro regions only Australia yields languages. FindRegion therefore
        // never returns the Melanesia, Micronesia or Polynesia pairs.
        yield return (LanguageRegion.Oceania, LanguageRegion.Australia);
        yield return (LanguageRegion.Oceania, LanguageRegion.Melanesia);
        yield return (LanguageRegion.Oceania, LanguageRegion.Micronesia);
        yield return (LanguageRegion.Oceania, LanguageRegion.Polynesia);
      }
    }

    /// <summary>
    /// Yields all languages belonging to a linguistic family.
    /// </summary>
    public static IEnumerable<Language> Languages(this LanguageFamily family)
    {
      // As an iterator, this switch runs on the first MoveNext, not when the method is called. An
      // unrecognised family throws only once the result is enumerated.
      switch (family)
      {
        case LanguageFamily.AfroAsiatic:
          yield return Language.Hausa;
          yield return Language.Tamazight;
          break;
        case LanguageFamily.Albanian:
          yield return Language.Albanian;
          break;
        case LanguageFamily.Arauconian:
          yield return Language.Mapudungun;
          break;
        case LanguageFamily.Armenian:
          yield return Language.Armenian;
          break;
        case LanguageFamily.Baltic:
          yield return Language.Latvian;
          yield return Language.Lithuanian;
          break;
        case LanguageFamily.Basque:
          yield return Language.Basque;
          break;
        case LanguageFamily.Celtic:
          yield return Language.Breton;
          yield return Language.Gaelic;
          yield return Language.Welsh;
          break;
        case LanguageFamily.CentralIndic:
          yield return Language.Urdu;
          yield return Language.Hindi;
          yield return Language.Punjabi;
          yield return Language.Gujarati;
          yield return Language.Nepali;
          break;
        case LanguageFamily.Dravidian:
          yield return Language.Tamil;
          yield return Language.Telugu;
          yield return Language.Kannada;
          yield return Language.Malayalam;
          break;
        case LanguageFamily.EskimoAleut:
          yield return Language.Inuktitut;
          yield return Language.Greenlandic;
          break;
        case LanguageFamily.FennoUgric:
          yield return Language.Hungarian;
          yield return Language.Estonian;
          yield return Language.Finnish;
          yield return Language.Sami;
          yield return Language.Lule;
          yield return Language.Inari;
          yield return Language.Skolt;
          break;
        // Each case yields a fixed list in source order. The same order is seen by callers and by
        // FindFamily's inner scan.
        case LanguageFamily.Germanic:
          yield return Language.British;
          yield return Language.American;
          yield return Language.Irish;
          yield return Language.Australian;
          yield return Language.NewZealand;
          yield return Language.Canadian;
          yield return Language.Singapore;
          yield return Language.Belize;
          yield return Language.Caribbean;
          yield return Language.Jamaican;
          yield return Language.Tobago;
          yield return Language.Zimbabwean;
          yield return Language.Norwegian;
          yield return Language.Nynorsk;
          yield return Language.Danish;
          yield return Language.Swedish;
          yield return Language.Icelandic;
          yield return Language.Faroese;
          yield return Language.Finsk;
          yield return Language.German;
          yield return Language.Austrian;
          yield return Language.Swiss;
          yield return Language.Luxemburger;
          yield return Language.Luxembourgish;
          yield return Language.Liechtensteiner;
          yield return Language.Alsatian;
          yield return Language.Dutch;
          yield return Language.Frisian;
          yield return Language.Belgian;
          yield return Language.Afrikaans;
          break;
        case LanguageFamily.Hellenic:
          yield return Language.Greek;
          break;
        case LanguageFamily.IndoAryan:
          yield return Language.Bengali;
          yield return Language.Divehi;
          yield return Language.Konkani;
          yield return Language.Marathi;
          yield return Language.Oriya;
          yield return Language.Sanskrit;
          yield return Language.Sinhala;
          break;
        case LanguageFamily.Iranian:
          yield return Language.Tajik;
          yield return Language.Persian;
          yield return Language.Pashtoon;
          yield return Language.Dari;
          break;
        case LanguageFamily.Iroquoian:
          yield return Language.Mohawk;
          break;
        case LanguageFamily.Japonic:
          yield return Language.Japanese;
          break;
        case LanguageFamily.Kartvelian:
          yield return Language.Georgian;
          break;
        case LanguageFamily.Khmer:
          yield return Language.Khmer;
          break;
        case LanguageFamily.Koreanic:
          yield return Language.Korean;
          break;
        case LanguageFamily.MalayoPolynesian:
          yield return Language.Indonesian;
          yield return Language.Malay;
          yield return Language.BruneiDarussalam;
          yield return Language.Filipino;
          yield return Language.Maori;
          break;
        case LanguageFamily.Mayan:
          yield return Language.Kʹiche;
          break;
        case LanguageFamily.Mongolic:
          yield return Language.Mongol;
          yield return Language.Mongɣol;
          break;
        case LanguageFamily.NigerCongo:
          yield return Language.Setswana;
          yield return Language.isiXhosa;
          yield return Language.isiZulu;
          yield return Language.Kiswahili;
          yield return Language.Yoruba;
          yield return Language.Sesotho;
          yield return Language.Igbo;
          yield return Language.Kinyarwanda;
          yield return Language.Wolof;
          break;
        case LanguageFamily.Quechua:
          yield return Language.Quechua;
          break;
        case LanguageFamily.Romance:
          yield return Language.French;
          yield return Language.Belges;
          yield return Language.Luxembourgeois;
          yield return Language.Canadiens;
          yield return Language.Monaco;
          yield return Language.Suisses;
          yield return Language.Spanish;
          yield return Language.Argentinian;
          yield return Language.Bolivian;
          yield return Language.Chilean;
          yield return Language.Colombian;
          yield return Language.Equadorian;
          yield return Language.Paraguayan;
          yield return Language.Peruvian;
          yield return Language.Uruguayan;
          yield return Language.Venezuelan;
          yield return Language.Mexican;
          yield return Language.Nicaraguan;
          yield return Language.Panamanian;
          yield return Language.PuertoRican;
          yield return Language.Salvadoran;
          yield return Language.CostaRican;
          yield return Language.Dominican;
          yield return Language.Guatemalan;
          yield return Language.Honduran;
          yield return Language.Catalan;
          yield return Language.Portuguese;
          yield return Language.Brazilian;
          yield return Language.Italian;
          yield return Language.Svizzera;
          yield return Language.Romansh;
          yield return Language.Romanian;
          yield return Language.Galician;
          yield return Language.Occitan;
          yield return Language.Corsican;
          break;
        case LanguageFamily.Semitic:
          yield return Language.Arabic;
          yield return Language.Algerian;
          yield return Language.Bahrani;
          yield return Language.Egyptian;
          yield return Language.Emirati;
          yield return Language.Iraqi;
          yield return Language.Jordanian;
          yield return Language.Kuwaiti;
          yield return Language.Lebanese;
          yield return Language.Libyan;
          yield return Language.Moroccan;
          yield return Language.Omani;
          yield return Language.Qatar;
          yield return Language.Syrian;
          yield return Language.Tunis;
          yield return Language.Yemeni;
          yield return Language.Hebrew;
          yield return Language.Maltese;
          yield return Language.Syriac;
          yield return Language.Amharic;
          break;
        case LanguageFamily.SinoTibetan:
          yield return Language.Chinese;
          yield return Language.Yi;
          yield return Language.Zhonghua;
          yield return Language.HongKong;
          yield return Language.Macao;
          yield return Language.Taiwanese;
          yield return Language.Tibetan;
          yield return Language.Lao;
          break;
        case LanguageFamily.Slavic:
          yield return Language.Russian;
          yield return Language.Czech;
          yield return Language.Slovak;
          yield return Language.Polish;
          yield return Language.Ukrainian;
          yield return Language.Belarusian;
          yield return Language.Bulgarian;
          yield return Language.Croatian;
          yield return Language.Serbian;
          yield return Language.Bosnian;
          yield return Language.Montenegrin;
          yield return Language.Macedonian;
          yield return Language.Slovenian;
          yield return Language.SorbianLower;
          yield return Language.SorbianUpper;
          break;
        case LanguageFamily.KraDai:
          yield return Language.Thai;
          break;
        case LanguageFamily.Turkic:
          yield return Language.Turkish;
          yield return Language.Azeri;
          yield return Language.Kazakh;
          yield return Language.Kyrgyz;
          yield return Language.Turkmen;
          yield return Language.Uzbek;
          yield return Language.Tatar;
          yield return Language.Bashkir;
          yield return Language.Uyghur;
          yield return Language.Yakut;
          break;
        case LanguageFamily.Vietic:
          yield return Language.Vietnamese;
          break;
        default:
          // Raised lazily on enumeration. FindFamily never reaches it, because it passes only
          // families taken from LinguisticFamilies and every one of those 32 has a case here.
          throw new ArgumentException($"Unrecognised linguistic family: {family}");
      }
    }

    /// <summary>
    /// Yields all languages belonging to a linguistic region.
    /// </summary>
    public static IEnumerable<Language> Languages(this LanguageRegion region)
    {
      // Macro regions are built by lazily concatenating their micro regions through recursive
      // calls to this method. Micro regions yield fixed lists. Unknown values throw on
      // enumeration, not at the call.
      switch (region)
      {
        case LanguageRegion.Africa:
          // Every African micro region is part of this concatenation, matching the pairs that
          // FindRegion searches.
          foreach (var item in
                   Languages(LanguageRegion.CentralAfrica)
                     .Concat(Languages(LanguageRegion.EasternAfrica))
                     .Concat(Languages(LanguageRegion.NorthernAfrica))
                     .Concat(Languages(LanguageRegion.SouthernAfrica))
                     .Concat(Languages(LanguageRegion.WesternAfrica)))
            yield return item;
          // yield break ends the sequence. It also supplies the jump that C# requires at the end
          // of each case section.
          yield break;

        // The micro-region lists are independent of the family lists above. A language's region is
        // found only through these micro cases, never through the macro ones.
        case LanguageRegion.EasternAfrica:
          yield return Language.Amharic;
          yield return Language.Kiswahili;
          yield return Language.Kinyarwanda;
          yield return Language.Yoruba;
          yield break;

        case LanguageRegion.NorthernAfrica:
          yield return Language.Algerian;
          yield return Language.Egyptian;
          yield return Language.Libyan;
          yield return Language.Moroccan;
          yield return Language.Tamazight;
          yield return Language.Tunis;
          yield break;

        case LanguageRegion.SouthernAfrica:
          yield return Language.Afrikaans;
          yield return Language.isiXhosa;
          yield return Language.isiZulu;
          yield return Language.Sesotho;
          yield return Language.Setswana;
          yield return Language.Zimbabwean;
          yield break;
        case LanguageRegion.WesternAfrica:
          yield return Language.Hausa;
          yield return Language.Igbo;
          yield return Language.Wolof;
          yield break;

        // The output runs North America, then Central America, South America and the Caribbean,
        // because that is the order of the concatenation.
        case LanguageRegion.Americas:
          foreach (var item in
                   Languages(LanguageRegion.NorthAmerica)
                     .Concat(Languages(LanguageRegion.CentralAmerica))
                     .Concat(Languages(LanguageRegion.SouthAmerica))
                     .Concat(Languages(LanguageRegion.Caribbean)))
            yield return item;
          yield break;

        case LanguageRegion.Caribbean:
          yield return Language.Caribbean;
          yield return Language.Dominican;
          yield return Language.Jamaican;
          yield return Language.PuertoRican;
          yield return Language.Tobago;
          yield break;

        case LanguageRegion.CentralAmerica:
          yield return Language.Belize;
          yield return Language.CostaRican;
          yield return Language.Salvadoran;
          yield return Language.Guatemalan;
          yield return Language.Honduran;
          yield return Language.Kʹiche;
          yield return Language.Mexican;
          yield return Language.Nicaraguan;
          yield return Language.Panamanian;
          yield break;
        case LanguageRegion.NorthAmerica:
          yield return Language.American;
          yield return Language.Canadian;
          yield return Language.Canadiens;
          yield return Language.Greenlandic;
          yield return Language.Inuktitut;
          yield return Language.Mohawk;
          yield return Language.Quechua;
          yield break;
        case LanguageRegion.SouthAmerica:
          yield return Language.Argentinian;
          yield return Language.Bolivian;
          yield return Language.Brazilian;
          yield return Language.Chilean;
          yield return Language.Colombian;
          yield return Language.Equadorian;
          yield return Language.Mapudungun;
          yield return Language.Paraguayan;
          yield return Language.Peruvian;
          yield return Language.Uruguayan;
          yield return Language.Venezuelan;
          yield break;

        // Concatenates the five Asian micro regions in this order. Laziness means each sub-list is
        // only started once the previous one is exhausted.
        case LanguageRegion.Asia:
          foreach (var item in
                   Languages(LanguageRegion.CentralAsia)
                     .Concat(Languages(LanguageRegion.EasternAsia))
                     .Concat(Languages(LanguageRegion.SouthernAsia))
                     .Concat(Languages(LanguageRegion.SouthEasternAsia))
                     .Concat(Languages(LanguageRegion.WesternAsia)))
            yield return item;
          yield break;

        case LanguageRegion.CentralAsia:
          yield return Language.Kazakh;
          yield return Language.Kyrgyz;
          yield return Language.Tajik;
          yield return Language.Turkmen;
          yield return Language.Uzbek;
          yield break;
        case LanguageRegion.EasternAsia:
          yield return Language.Chinese;
          yield return Language.HongKong;
          yield return Language.Japanese;
          yield return Language.Korean;
          yield return Language.Macao;
          yield return Language.Mongol;
          yield return Language.Mongɣol;
          yield return Language.Taiwanese;
          yield return Language.Tibetan;
          yield return Language.Uyghur;
          yield return Language.Yakut;
          yield return Language.Yi;
          yield return Language.Zhonghua;
          yield break;
        case LanguageRegion.SouthernAsia:
          yield return Language.Nepali;
          yield return Language.Bengali;
          yield return Language.Dari;
          yield return Language.Divehi;
          yield return Language.Nepali;
          yield return Language.Urdu;
          yield return Language.Sinhala;
          yield return Language.Gujarati;
          yield return Language.Hindi;
          yield return Language.Kannada;
          yield return Language.Konkani;
          yield return Language.Malayalam;
          yield return Language.Marathi;
          yield return Language.Oriya;
          yield return Language.Pashtoon;
          yield return Language.Persian;
          yield return Language.Punjabi;
          yield return Language.Sanskrit;
          yield return Language.Tamil;
          yield return Language.Telugu;
          yield break;

        case LanguageRegion.SouthEasternAsia:
          yield return Language.BruneiDarussalam;
          yield return Language.Khmer;
          yield return Language.Indonesian;
          yield return Language.Lao;
          yield return Language.Malay;
          yield return Language.Filipino;
          yield return Language.Singapore;
          yield return Language.Thai;
          yield return Language.Vietnamese;
          yield break;

        case LanguageRegion.WesternAsia:
          yield return Language.Arabic;
          yield return Language.Armenian;
          yield return Language.Azeri;
          yield return Language.Bahrani;
          yield return Language.Bashkir;
          yield return Language.Emirati;
          yield return Language.Georgian;
          yield return Language.Hebrew;
          yield return Language.Iraqi;
          yield return Language.Jordanian;
          yield return Language.Kuwaiti;
          yield return Language.Lebanese;
          yield return Language.Omani;
          yield return Language.Qatar;
          yield return Language.Syriac;
          yield return Language.Syrian;
          yield return Language.Tatar;
          yield return Language.Turkish;
          yield return Language.Yemeni;
          yield break;

        // Europe's output is its four micro regions in the order eastern, northern, southern,
        // western.
        case LanguageRegion.Europe:
          foreach (var item in
                   Languages(LanguageRegion.EasternEurope)
                     .Concat(Languages(LanguageRegion.NorthernEurope))
                     .Concat(Languages(LanguageRegion.SouthernEurope))
                     .Concat(Languages(LanguageRegion.WesternEurope)))
            yield return item;
          yield break;

        case LanguageRegion.EasternEurope:
          yield return Language.Albanian;
          yield return Language.Belarusian;
          yield return Language.Bulgarian;
          yield return Language.Bosnian;
          yield return Language.Czech;
          yield return Language.Croatian;
          yield return Language.Hungarian;
          yield return Language.Macedonian;
          yield return Language.Montenegrin;
          yield return Language.Polish;
          yield return Language.Romanian;
          yield return Language.Russian;
          yield return Language.Serbian;
          yield return Language.Slovak;
          yield return Language.Slovenian;
          yield return Language.Ukrainian;
          yield break;

        case LanguageRegion.NorthernEurope:
          yield return Language.British;
          yield return Language.Danish;
          yield return Language.Estonian;
          yield return Language.Finnish;
          yield return Language.Finsk;
          yield return Language.Faroese;
          yield return Language.Gaelic;
          yield return Language.Icelandic;
          yield return Language.Irish;
          yield return Language.Latvian;
          yield return Language.Lithuanian;
          yield return Language.Norwegian;
          yield return Language.Nynorsk;
          yield return Language.Swedish;
          yield return Language.Welsh;
          yield return Language.Sami;
          yield return Language.Lule;
          yield return Language.Inari;
          yield return Language.Skolt;
          yield break;

        case LanguageRegion.SouthernEurope:
          yield return Language.Basque;
          yield return Language.Catalan;
          yield return Language.Corsican;
          yield return Language.Greek;
          yield return Language.Italian;
          yield return Language.Maltese;
          yield return Language.Portuguese;
          yield return Language.Spanish;
          yield break;

        case LanguageRegion.WesternEurope:
          yield return Language.Austrian;
          yield return Language.Belgian;
          yield return Language.Belges;
          yield return Language.Dutch;
          yield return Language.French;
          yield return Language.Frisian;
          yield return Language.German;
          yield return Language.Liechtensteiner;
          yield return Language.Luxembourgeois;
          yield return Language.Luxembourgish;
          yield return Language.Luxemburger;
          yield return Language.Romansh;
          yield return Language.Suisses;
          yield return Language.Svizzera;
          yield return Language.Swiss;
          yield return Language.Alsatian;
          yield return Language.Breton;
          yield return Language.Galician;
          yield return Language.Monaco;
          yield return Language.Occitan;
          yield return Language.SorbianLower;
          yield return Language.SorbianUpper;
          yield break;

        // Only the Australia case contributes languages. The other three Oceania micro regions
        // yield empty sequences below.
        case LanguageRegion.Oceania:
          foreach (var item in
                   Languages(LanguageRegion.Australia)
                     .Concat(Languages(LanguageRegion.Melanesia))
                     .Concat(Languages(LanguageRegion.Micronesia))
                     .Concat(Languages(LanguageRegion.Polynesia)))
            yield return item;
          yield break;

        case LanguageRegion.Australia:
          yield return Language.Australian;
          yield return Language.NewZealand;
          yield return Language.Maori;
          yield break;

        // Placing default before the last case group does not change matching in a C# switch; only
        // values that no case names reach it. Like the family overload, it throws only when the
        // sequence is enumerated.
        default:
          throw new ArgumentException($"Unknown linguistic region: {region}");
        // These micro regions are recognised but have no languages. They end the sequence at once
        // instead of reaching the exception.
        case LanguageRegion.CentralAfrica:
        case LanguageRegion.Melanesia:
        case LanguageRegion.Micronesia:
        case LanguageRegion.Polynesia:
          yield break;
      }
    }

    /// <summary>
    /// Identifies the linguistic family that a language belongs to.
    /// </summary>
    public static LanguageFamily FindFamily(this Language language)
    {
      // Scans families in LinguisticFamilies order, then each family's languages in their listed
      // order, and returns the first match. Each call re-enumerates every iterator from the start,
      // so cost grows with how far down the lists the language sits.
      foreach (var (family, _) in LinguisticFamilies)
      foreach (var lang in family.Languages())
        if (lang == language)
          return family;

      // Reached for any language that no family lists, including Language.Invariant.
      throw new ArgumentException($"Language '{language}' does not belong to a known family.");
    }

    /// <summary>
    /// Identifies the linguistic region that a language belongs to.
    /// </summary>
    public static (LanguageRegion Macro, LanguageRegion Micro) FindRegion(this Language language)
    {
      // Searches only the micro region of each pair but returns the whole pair, so callers also
      // get the macro region. If a language appeared under two micro regions, the pair listed
      // first in LinguisticRegions would win.
      foreach (var pair in LinguisticRegions)
      foreach (var lang in pair.Micro.Languages())
        if (lang == language)
          return pair;

      // Reached for Invariant and for any language that no micro region lists.
      throw new ArgumentException($"Language '{language}' does not belong to a known region.");
    }

    /// <summary>
    /// Converts a <see cref="Language"/> to a vector icon resembling its linguistic flag.
    /// </summary>
    /// <returns>Vector Icon if available, otherwise null.</returns>
    public static IIcon ToFlag(this Language language)
    {
      // The lookup happens under the lock. Building the icon happens outside it, so other threads
      // are not blocked while geometry is created.
      lock (_flagCache)
      {
        // A cached null also counts as a hit, so languages without a design return null straight
        // from the cache.
        if (_flagCache.TryGetValue(language, out var flag))
          return flag;
      }

      // Two threads that miss at the same moment can both build an icon here, since nothing is
      // held between the two locks.
      var value = CreateLanguageFlag(language);
      lock (_flagCache)
      {
        // Only the first result to arrive is stored, which also keeps Dictionary.Add from throwing
        // on a duplicate key. A thread that loses the race still returns its own freshly built
        // icon. Concurrent first calls can therefore get different instances, while later calls
        // all get the cached one.
        if (!_flagCache.ContainsKey(language))
          _flagCache.Add(language, value);
      }

      return value;
    }

    /// <summary>
    /// Returns one of three things: a vector icon composed through FlagIcon, a named icon from
    /// AbstractIcon.FromName, or null when no design exists for the language. Several languages
    /// share one case, and so share one design.
    /// </summary>
    private static IIcon CreateLanguageFlag(Language language)
    {
      switch (language)
      {
        case Language.Afrikaans: // https://en.wikipedia.org/wiki/File:Flag_of_South_Africa.svg
          // An opaque field is filled first, then six polygons are drawn one at a time in list
          // order, so later ones paint over earlier ones. Each S takes a colour followed by x, y
          // coordinates in the 90-by-60 flag space. The first one has three points: (0,7), (34,30)
          // and (0,53).
          return FlagIcon(90, 60, Color.FromArgb(0, 122, 77, 255),
                          S((255, 182, 18), 0, 7, 34, 30, 0, 53),
                          S((20, 20, 20), 0, 12, 27, 30, 0, 48),
                          S((250, 250, 250), 11, 0, 90, 0, 90, 24, 47, 24),
                          S((250, 250, 250), 11, 60, 90, 60, 90, 36, 47, 36),
                          S((222, 56, 49), 18, 0, 90, 0, 90, 20, 48, 20),
                          S((0, 35, 149), 18, 60, 90, 60, 90, 40, 48, 40));

        case Language.Albanian: // https://en.wikipedia.org/wiki/File:Flag_of_Albania.svg
          // A single polygon over the field. Its 22 coordinates give 11 vertices in the 70-by-50
          // space.
          return FlagIcon(70, 50, Color.FromArgb(240, 0, 0, 255),
                          S((20, 20, 20), 21, 10, 32, 10, 35, 14, 38, 10, 49, 10, 49, 33, 41, 33, 35, 41, 29, 33, 21, 33));

        case Language.Algerian: // https://en.wikipedia.org/wiki/File:Flag_of_Algeria.svg
          // This case returns a named icon instead of building geometry.
          return AbstractIcon.FromName("Algeria");

        case Language.Alsatian: // https://en.wikipedia.org/wiki/File:Flag_of_Alsace.svg
          // Two horizontal bands of weight 1 each, so they get equal heights. With no field colour
          // the background stays transparent and the bands cover it.
          return FlagIcon(90, 60, H(255, 0, 0), H(250, 250, 250));

        case Language.American: // https://en.wikipedia.org/wiki/File:Flag_of_the_United_States.svg
          return AbstractIcon.FromName("UnitedStates");

        case Language.Amharic: // https://en.wikipedia.org/wiki/File:Flag_of_Ethiopia_(pre-1974).svg
          // HarvestNextElements returns the three horizontal bands as one group, then the dot on
          // its own. The dot's centre (50,25) is the middle of the 100-by-50 space, with radius
          // 13.
          return FlagIcon(100, 50, H(7, 137, 48), H(252, 221, 9), H(218, 18, 26), D((6, 69, 176), 50, 25, 13));

        case Language.Arabic: // https://en.wikipedia.org/wiki/File:Flag_of_the_Arab_League.svg
          // Each S has four corners, so both shapes are axis-aligned rectangles drawn over the
          // field in list order.
          return FlagIcon(90, 60, Color.FromArgb(0, 108, 50, 255),
                          S((250, 250, 250), 20, 15, 70, 15, 70, 30, 20, 30),
                          S((250, 250, 250), 24, 40, 66, 40, 66, 43, 24, 43));

        case Language.Argentinian: // https://en.wikipedia.org/wiki/File:Flag_of_Argentina.svg
          // A null here is returned by ToFlag and cached like any other result.
          return null;

        case Language.Armenian: // https://en.wikipedia.org/wiki/File:Flag_of_Armenia.svg
          return FlagIcon(120, 60, H(217, 0, 18), H(0, 51, 160), H(242, 168, 0));

        case Language.Australian: // https://en.wikipedia.org/wiki/File:Flag_of_Australia_(converted).svg
          return null;

        case Language.Austrian: // https://en.wikipedia.org/wiki/File:Flag_of_Austria.svg
          return FlagIcon(90, 60, H(200, 16, 46), H(250, 250, 250), H(200, 16, 46));

        case Language.Azeri: // https://en.wikipedia.org/wiki/File:Flag_of_Azerbaijan.svg
          return null;

        case Language.Bahrani: // https://en.wikipedia.org/wiki/File:Flag_of_Bahrain.svg
          return null;

        case Language.Bashkir: // https://en.wikipedia.org/wiki/Flag_of_Bashkortostan
          return null;

        case Language.Basque: // https://en.wikipedia.org/wiki/File:Flag_of_the_Basque_Country.svg
          return null;

        case Language.Belarusian: // https://en.wikipedia.org/wiki/File:Flag_of_Belarus.svg
          return null;

        case Language.Belges:
        case Language.Belgian: // File:Coat_of_arms_of_Belgium_(civil)_(lion).svg
          // Belges and Belgian share one case: three vertical bands of equal weight across a
          // 150-wide space.
          return FlagIcon(150, 130, V(10, 10, 10), V(253, 218, 36), V(239, 51, 64));
        
        case Language.Belize: // https://en.wikipedia.org/wiki/File:Flag_of_Belize.svg
          return null;

        case Language.Bengali: // https://en.wikipedia.org/wiki/File:Flag_of_Bangladesh.svg
          return null;

        case Language.Bolivian: // https://en.wikipedia.org/wiki/File:Flag_of_Bolivia.svg
          return FlagIcon(220, 150, H(218, 41, 28), H(244, 228, 0), H(0, 122, 51));

        case Language.Bosnian: // https://en.wikipedia.org/wiki/File:Flag_of_Bosnia_and_Herzegovina.svg
          return null;

        case Language.Brazilian: // https://en.wikipedia.org/wiki/File:Flag_of_Brazil.svg
          return null;

        case Language.Breton: // https://en.wikipedia.org/wiki/File:Gwenn_ha_du.svg
          return null;

        case Language.British: // https://en.wikipedia.org/wiki/File:Flag_of_the_United_Kingdom_(3-5).svg
          return null;

        case Language.BruneiDarussalam: // https://en.wikipedia.org/wiki/File:Flag_of_Brunei.svg
          return null;

        case Language.Bulgarian: // https://en.wikipedia.org/wiki/File:Flag_of_Bulgaria.svg
          return FlagIcon(100, 60, H(250, 250, 250), H(0, 155, 116), H(208, 28, 31));

        case Language.Canadiens:
        case Language.Canadian: // https://en.wikipedia.org/wiki/File:Flag_of_Canada_(Pantone).svg
          return null;
        
        case Language.Caribbean: // https://en.wikipedia.org/wiki/File:Flag-map_of_the_Caribbean_European_countries.svg
          return null;

        case Language.Catalan: // https://en.wikipedia.org/wiki/File:Flag_of_Catalonia.svg
          return null;

        case Language.Chilean: // https://en.wikipedia.org/wiki/File:Flag_of_Chile.svg
          return null;

        case Language.Chinese: // https://en.wikipedia.org/wiki/File:Flag_of_the_People%27s_Republic_of_China.svg
          return null;

        case Language.Colombian: // https://en.wikipedia.org/wiki/File:Flag_of_Colombia.svg
          // Weights 2, 1, 1: the first band gets twice the height of each of the other two.
          return FlagIcon(90, 60, H(252, 209, 22, 2), H(0, 56, 147, 1), H(206, 17, 38, 1));

        case Language.Corsican: // File:Flag_of_Corsica.svg
          return null;

        case Language.CostaRican: // https://en.wikipedia.org/wiki/File:Flag_of_Costa_Rica_(state).svg
          // Five horizontal bands weighted 1, 1, 2, 1, 1, so the middle band is twice as tall as
          // each of the others. Because all five are horizontal they form one group.
          return FlagIcon(100, 60, H(0, 43, 127, 1), H(250, 250, 250, 1), H(206, 17, 38, 2), H(250, 250, 250, 1), H(0, 43, 127, 1));

        case Language.Croatian: // https://en.wikipedia.org/wiki/File:Flag_of_Croatia.svg
          return null;

        case Language.Czech: // https://en.wikipedia.org/wiki/File:Flag_of_the_Czech_Republic.svg
          return null;

        case Language.Danish: // https://en.wikipedia.org/wiki/File:Flag_of_Denmark.svg
          // Trace of the cross: horizontal spans 12, 4, 21 give edges [0,12,16,37], scaled by
          // 370/37 = 10 to [0,120,160,370]. Vertical spans 12, 4, 12 give [0,12,16,28], scaled by
          // 280/28 = 10 to [0,120,160,280]. The vertical arm runs from x = 120 to 160 and the
          // horizontal arm from y = 120 to 160.
          return FlagIcon(370, 280, Color.FromArgb(199, 4, 44, 255), C((250, 250, 250), 12, 4, 21, 12, 4, 12));

        case Language.Dari: // https://en.wikipedia.org/wiki/File:Flag_of_Afghanistan_(2013%E2%80%932021).svg
          return null;

        case Language.Divehi: // https://en.wikipedia.org/wiki/File:Flag_of_Maldives.svg
          return null;

        case Language.Dominican: // https://en.wikipedia.org/wiki/File:Flag_of_the_Dominican_Republic.svg
          return null;

        case Language.Dutch: // https://en.wikipedia.org/wiki/File:Flag_of_the_Netherlands.svg
          return FlagIcon(90, 60, H(174, 28, 40), H(250, 250, 250), H(33, 70, 139));

        case Language.Egyptian: // https://en.wikipedia.org/wiki/File:Flag_of_Egypt.svg
          return null;

        case Language.Emirati: // https://en.wikipedia.org/wiki/File:Flag_of_the_United_Arab_Emirates.svg
          return null;

        case Language.Equadorian: // https://en.wikipedia.org/wiki/File:Flag_of_Ecuador.svg
          return null;

        case Language.Estonian: // https://en.wikipedia.org/wiki/File:Flag_of_Estonia.svg
          return FlagIcon(110, 70, H(0, 114, 206), H(10, 10, 10), H(250, 250, 250));

        case Language.Faroese: // https://en.wikipedia.org/wiki/File:Flag_of_the_Faroe_Islands.svg
          // Two crosses, the second drawn over the first. Both have horizontal spans summing to 22
          // and vertical spans summing to 16, so they share one scale. The second arm (7 to 9 of
          // 22) sits inside the first (6 to 10), which leaves a border of the first cross's
          // colour.
          return FlagIcon(110, 80, Color.FromArgb(250, 250, 250, 255), C((0, 101, 190), 6, 4, 12, 6, 4, 6), C((238, 36, 54), 7, 2, 13, 7, 2, 7));

        case Language.Filipino: // https://en.wikipedia.org/wiki/File:Flag_of_the_Philippines.svg
          return null;

        case Language.Finnish:
        case Language.Finsk: // https://en.wikipedia.org/wiki/File:Flag_of_Finland.svg
          // Spans sum to 18 across and 11 down. On a 180-by-110 space that is exactly 10 units
          // each way, so the vertical arm covers x = 50–80 and the horizontal arm y = 40–70.
          return FlagIcon(180, 110, Color.FromArgb(250, 250, 250, 255), C((0, 50, 129), 5, 3, 10, 4, 3, 4));

        case Language.French: // https://en.wikipedia.org/wiki/File:Flag_of_France.svg
          return FlagIcon(90, 60, V(0, 86, 164), V(250, 250, 250), V(239, 65, 53));

        case Language.Frisian: // https://en.wikipedia.org/wiki/File:Flag_of_Frisia.svg
          return null;

        case Language.Gaelic: // https://en.wikipedia.org/wiki/File:Flag_of_Scotland_(pantone).svg
          return null;

        case Language.Galician: // https://en.wikipedia.org/wiki/File:Bandera_de_Galicia.svg
          return null;

        case Language.Georgian: // https://en.wikipedia.org/wiki/File:Flag_of_Georgia_(country).svg
          return null;

        case Language.German: // https://en.wikipedia.org/wiki/File:Flag_of_Germany.svg
          return FlagIcon(100, 60, H(10, 10, 10), H(255, 0, 0), H(255, 204, 0));

        case Language.Greek: // https://en.wikipedia.org/wiki/File:Flag_of_Greece_(construction_sheet).svg
          return null;

        case Language.Greenlandic: // https://en.wikipedia.org/wiki/File:Flag_of_Greenland_(construction_sheet).svg
          return null;

        case Language.Guatemalan: // https://en.wikipedia.org/wiki/File:Flag_of_Guatemala.svg
          return null;

        case Language.Hausa:
        case Language.Yoruba:
          // Hausa and Yoruba share this design: three vertical bands of equal weight.
          return FlagIcon(120, 60, V(0, 135, 83), V(250, 250, 250), V(0, 135, 83));

        case Language.Hebrew: // https://en.wikipedia.org/wiki/File:Flag_of_Israel.svg
          return null;

        case Language.Hindi:
        case Language.Punjabi:
        case Language.Gujarati:
        case Language.Oriya:
        case Language.Tamil:
        case Language.Telugu:
        case Language.Kannada:
        case Language.Malayalam:
        case Language.Marathi:
        case Language.Sanskrit: // https://en.wikipedia.org/wiki/File:Flag_of_India.svg
          // Ten languages share this design. The three horizontal bands form one group, then each
          // dot is drawn alone. Both dots are centred at (45,30). The radius-6 dot is drawn after,
          // and over, the radius-8 dot, which leaves a 2-unit ring of the first dot's colour.
          return FlagIcon(90, 60, H(255, 154, 48), H(250, 250, 250), H(9, 137, 1), D((0, 0, 137), 45, 30, 8), D((150, 150, 220), 45, 30, 6));

        case Language.Honduran: // https://en.wikipedia.org/wiki/File:Flag_of_Honduras.svg
          return null;

        case Language.HongKong: // https://en.wikipedia.org/wiki/File:Flag_of_Hong_Kong.svg
          return null;

        case Language.Hungarian: // https://en.wikipedia.org/wiki/File:Flag_of_Hungary.svg
          return FlagIcon(120, 60, H(206, 41, 57), H(250, 250, 250), H(71, 112, 80));

        case Language.Icelandic: // https://en.wikipedia.org/wiki/File:Flag_of_Iceland.svg
          // Same two-cross layering as the Faroese case. The spans sum to 25 across and 18 down,
          // which on a 250-by-180 space is 10 units per step.
          return FlagIcon(250, 180, Color.FromArgb(0, 81, 157, 255), C((250, 250, 250), 7, 4, 14, 7, 4, 7), C((221, 24, 50), 8, 2, 15, 8, 2, 8));

        case Language.Igbo:
          return null;

        case Language.Inari:
          return null;

        case Language.Indonesian: // https://en.wikipedia.org/wiki/File:Flag_of_Indonesia.svg
          return FlagIcon(90, 60, H(255, 0, 0), H(250, 250, 250));

        case Language.Inuktitut:
          return null;

        case Language.Iraqi: // https://en.wikipedia.org/wiki/File:Flag_of_Iraq_(2004-2008).svg
          return null;

        case Language.Irish: // https://en.wikipedia.org/wiki/File:Flag_of_Ireland.svg
          return FlagIcon(120, 60, V(22, 155, 98), V(250, 250, 250), V(255, 136, 62));

        case Language.isiXhosa:
          return null;
        case Language.isiZulu:
          return null;

        case Language.Italian: // https://en.wikipedia.org/wiki/File:Flag_of_Italy.svg
          return FlagIcon(90, 60, V(0, 140, 69), V(250, 250, 250), V(205, 33, 42));

        case Language.Jamaican: // https://en.wikipedia.org/wiki/File:Flag_of_Jamaica.svg
          return null;

        case Language.Japanese: // https://en.wikipedia.org/wiki/File:Flag_of_Japan_(construction_sheet).svg
          return null;

        case Language.Jordanian: // https://en.wikipedia.org/wiki/File:Flag_of_Jordan_(construction_sheet).svg
          return null;

        case Language.Kazakh: // https://en.wikipedia.org/wiki/File:Flag_of_Kazakhstan.svg
          return null;

        case Language.Khmer: // https://en.wikipedia.org/wiki/File:Flag_of_Cambodia.svg
          return null;

        case Language.Kinyarwanda: // https://en.wikipedia.org/wiki/File:Flag_of_Rwanda.svg
          return null;

        case Language.Kiswahili: // https://en.wikipedia.org/wiki/File:Flag_of_Tanzania.svg
          return null;

        case Language.Konkani: // https://en.wikipedia.org/wiki/File:Flag_of_Goa.svg
          return null;

        case Language.Korean: // https://en.wikipedia.org/wiki/File:Flag_of_South_Korea.svg
          return null;

        case Language.Kuwaiti: // https://en.wikipedia.org/wiki/File:Flag_of_Kuwait_(construction_sheet).svg
          return null;

        case Language.Kyrgyz: // https://en.wikipedia.org/wiki/Flag_of_Kyrgyzstan
          return null;

        case Language.Kʹiche: // https://en.wikipedia.org/wiki/File:Flag_of_the_K%27iche%CC%81_Nation.svg
          return null;

        case Language.Lao: // https://en.wikipedia.org/wiki/File:Flag_of_Laos.svg
          return null;

        case Language.Latvian: // https://en.wikipedia.org/wiki/File:Flag_of_Latvia.svg
          // Weights 2, 1, 2: the middle band is half as tall as each outer band.
          return FlagIcon(120, 60, H(157, 34, 53, 2), H(250, 250, 250, 1), H(157, 34, 53, 2));

        case Language.Lebanese: // https://en.wikipedia.org/wiki/File:Flag_of_Lebanon.svg
          return null;

        case Language.Libyan: // https://en.wikipedia.org/wiki/File:Flag_of_Libya_(1977%E2%80%932011).svg
          return null;

        case Language.Liechtensteiner: // https://en.wikipedia.org/wiki/File:Flag_of_Liechtenstein.svg
          return null;

        case Language.Lithuanian: // https://en.wikipedia.org/wiki/File:Flag_of_Lithuania.svg
          return FlagIcon(100, 60, H(253, 185, 19), H(0, 106, 68), H(193, 39, 45));

        case Language.Lule:
          return null;

        case Language.Luxembourgish:
        case Language.Luxemburger:
        case Language.Luxembourgeois: // https://en.wikipedia.org/wiki/File:Flag_of_Luxembourg.svg
          return FlagIcon(100, 60, H(239, 51, 64), H(250, 250, 250), H(0, 163, 224));

        case Language.Macao: // https://en.wikipedia.org/wiki/File:Flag_of_Macau.svg
          return null;

        case Language.Macedonian: // https://en.wikipedia.org/wiki/File:Flag_of_North_Macedonia.svg
          return null;

        case Language.Malay: // https://en.wikipedia.org/wiki/File:Flag_of_Malaysia.svg
          return null;

        case Language.Maltese: // https://en.wikipedia.org/wiki/File:Flag_of_Malta.svg
          return null;

        case Language.Maori: // https://en.wikipedia.org/wiki/File:Flag_of_New_Zealand.svg
          return null;

        case Language.Mapudungun: // https://en.wikipedia.org/wiki/File:Flag_of_Wallmapu_(L%C3%BAmeles).svg
          return null;

        case Language.Mexican: // https://en.wikipedia.org/wiki/File:Flag_of_Mexico.svg
          return null;

        case Language.Mohawk: // https://en.wikipedia.org/wiki/File:Flag_of_the_Mohawk_Nation.svg
          return null;

        case Language.Monaco: // https://en.wikipedia.org/wiki/File:Flag_of_Monaco_(civil).svg
          return null;

        case Language.Mongol:
        case Language.Mongɣol: // https://en.wikipedia.org/wiki/File:Flag_of_Mongolia.svg
          return null;

        case Language.Montenegrin: // https://en.wikipedia.org/wiki/File:Flag_of_Montenegro.svg
          return null;

        case Language.Moroccan: // https://en.wikipedia.org/wiki/File:Flag_of_Morocco.svg
          return null;

        case Language.Nepali: // https://en.wikipedia.org/wiki/File:Flag_of_Nepal.svg
          return null;

        case Language.NewZealand: // https://en.wikipedia.org/wiki/File:Flag_of_New_Zealand_(construction_sheet).svg
          return null;

        case Language.Nicaraguan: // https://en.wikipedia.org/wiki/File:Flag_of_Nicaragua.svg
          return null;

        case Language.Norwegian:
        case Language.Nynorsk: // https://en.wikipedia.org/wiki/File:Flag_of_Norway.svg
          // Uses the same cross spans as the Faroese case, so the geometry is the same and only
          // the three colours differ.
          return FlagIcon(110, 80, Color.FromArgb(239, 39, 41, 255), C((250, 250, 250), 6, 4, 12, 6, 4, 6), C((0, 35, 104), 7, 2, 13, 7, 2, 7));

        case Language.Occitan: // https://en.wikipedia.org/wiki/File:Flag_of_Occitania.svg
          return null;

        case Language.Omani: // https://en.wikipedia.org/wiki/File:Flag_of_Oman_(construction_sheet).svg
          return null;

        case Language.Panamanian: // https://en.wikipedia.org/wiki/File:Flag_of_Panama.svg
          return null;

        case Language.Paraguayan: // https://en.wikipedia.org/wiki/File:Flag_of_Paraguay.svg
          return null;

        case Language.Pashtoon: // https://en.wikipedia.org/wiki/File:Flag_of_Afghanistan_(1880%E2%80%931919).svg
          return null;

        case Language.Persian: // https://en.wikipedia.org/wiki/File:Flag_of_Iran.svg
          return null;

        case Language.Peruvian: // https://en.wikipedia.org/wiki/File:Flag_of_Peru_(construction_sheet).svg
          return FlagIcon(90, 60, V(217, 16, 35), V(250, 250, 250), V(217, 16, 35));

        case Language.Polish: // https://en.wikipedia.org/wiki/File:Flag_of_Poland_(inverted_colors).svg
          // The explicit width 1 matches the default of the three-argument H, so the two bands get
          // equal heights.
          return FlagIcon(160, 100, H(250, 250, 250, 1), H(217, 16, 35, 1));

        case Language.Portuguese: // https://en.wikipedia.org/wiki/File:Flag_of_Portugal.svg
          return null;

        case Language.PuertoRican: // https://en.wikipedia.org/wiki/File:Flag_of_Puerto_Rico.svg
          return null;

        case Language.Qatar: // https://en.wikipedia.org/wiki/File:Flag_of_Qatar.svg
          return null;

        case Language.Quechua: // https://en.wikipedia.org/wiki/File:Flag_of_Cusco_(Peru).svg
          return null;

        case Language.Romanian: // https://en.wikipedia.org/wiki/File:Flag_of_Romania.svg
          return FlagIcon(90, 60, V(0, 43, 127), V(252, 209, 22), V(206, 17, 38));

        case Language.Russian: // https://en.wikipedia.org/wiki/File:Flag_of_Russia_(construction_sheet).svg
          return FlagIcon(90, 60, H(250, 250, 250), H(0, 50, 160), H(218, 41, 28));

        case Language.Salvadoran: // https://en.wikipedia.org/wiki/File:Flag_of_El_Salvador.svg
          return null;

        case Language.Sami: // https://en.wikipedia.org/wiki/File:Flag_of_the_S%C3%A1mi_people.svg
          return null;

        case Language.Serbian: // https://en.wikipedia.org/wiki/File:Flag_of_Serbia.svg
          return null;

        case Language.Sesotho: // https://en.wikipedia.org/wiki/File:Flag_of_Lesotho_(construction_sheet).svg
          return null;

        case Language.Setswana: // https://en.wikipedia.org/wiki/File:Flag_of_Botswana.svg
          // Weights 9, 1, 4, 1, 9, 24 in total. Each outer band gets 9/24 of the height, the
          // middle band 4/24 and each thin band 1/24.
          return FlagIcon(90, 60, H(109, 170, 211, 9), H(250, 250, 250, 1), H(10, 10, 10, 4), H(250, 250, 250, 1), H(109, 170, 211, 9));

        case Language.Singapore: // https://en.wikipedia.org/wiki/File:Flag_of_Singapore.svg
          return null;

        case Language.Sinhala: // https://en.wikipedia.org/wiki/File:Flag_of_Sri_Lanka.svg
          return null;

        case Language.Skolt: // https://en.wikipedia.org/wiki/File:Flag_of_P%C3%A4%C3%A4kk%C3%B6.svg
          return null;

        case Language.Slovak: // https://en.wikipedia.org/wiki/File:Flag_of_Slovakia.svg
          return null;

        case Language.Slovenian: // https://en.wikipedia.org/wiki/File:Flag_of_Slovenia.svg
          return null;

        case Language.SorbianLower: // https://en.wikipedia.org/wiki/File:Flag_of_Lower_Sorbia.svg
          return null;

        case Language.SorbianUpper:  // https://en.wikipedia.org/wiki/File:Flag_of_Upper_Sorbia.svg
          return null;

        case Language.Spanish: // https://en.wikipedia.org/wiki/File:Flag_of_Spain.svg
          return null;

        case Language.Romansh:
        case Language.Swiss:
        case Language.Svizzera:
        case Language.Suisses: // https://en.wikipedia.org/wiki/File:Flag_of_Switzerland.svg
          return null;

        case Language.Swedish: // https://en.wikipedia.org/wiki/File:Flag_of_Sweden.svg
          // Spans sum to 16 across and 10 down. On a 160-by-100 space that is exactly 10 units per
          // step.
          return FlagIcon(160, 100, Color.FromArgb(0, 106, 168, 255), C((254, 205, 0), 5, 2, 9, 4, 2, 4));

        case Language.Syriac: // https://en.wikipedia.org/wiki/Flag_of_Assyria
          return null;

        case Language.Syrian: // https://en.wikipedia.org/wiki/File:Flag_of_Syria_(construction_sheet).svg
          return null;

        case Language.Taiwanese: // https://en.wikipedia.org/wiki/File:Flag_of_the_Republic_of_China.svg
          return null;

        case Language.Tajik: // https://en.wikipedia.org/wiki/File:Flag_of_Tajikistan.svg
          return null;

        case Language.Tamazight: // https://en.wikipedia.org/wiki/File:Flag_of_the_Canary_Islands.svg
          return null;

        case Language.Tatar: // https://en.wikipedia.org/wiki/File:Flag_of_the_Republic_of_Tatarstan.svg
          return null;

        case Language.Thai: // https://en.wikipedia.org/wiki/File:Flag_of_Thailand.svg
          // Weights 1, 1, 2, 1, 1, as in the Costa Rican case: the middle band is twice as tall as
          // each of the others.
          return FlagIcon(90, 60, H(165, 25, 49, 1), H(244, 245, 248, 1), H(45, 42, 74, 2), H(244, 245, 248, 1), H(165, 25, 49, 1));

        case Language.Tibetan: // https://en.wikipedia.org/wiki/File:Flag_of_Tibet.svg
          return null;

        case Language.Tobago: // https://en.wikipedia.org/wiki/File:Flag_of_Tobago.svg
          return null;

        case Language.Tunis: // https://en.wikipedia.org/wiki/File:Flag_of_Tunisia.svg
          return null;

        case Language.Turkish: // https://en.wikipedia.org/wiki/File:Flag_of_Turkey.svg
          return null;

        case Language.Turkmen: // https://en.wikipedia.org/wiki/File:Flag_of_Turkmenistan.svg
          return null;

        case Language.Ukrainian: // https://en.wikipedia.org/wiki/File:Flag_of_Ukraine.svg
          return FlagIcon(90, 60, H(0, 87, 183), H(255, 215, 0));

        case Language.Urdu: // https://en.wikipedia.org/wiki/File:Flag_of_Pakistan.svg
          return null;

        case Language.Uruguayan: // https://en.wikipedia.org/wiki/File:Flag_of_Uruguay_(state).svg
          return null;

        case Language.Uyghur: // https://en.wikipedia.org/wiki/File:Flag_of_East_Turkistan.svg
          return null;

        case Language.Uzbek: // https://en.wikipedia.org/wiki/File:Flag_of_Uzbekistan.svg
          return null;

        case Language.Venezuelan: // https://en.wikipedia.org/wiki/File:Flag_of_(Venezuela)_(State).svg
          return null;

        case Language.Vietnamese: // https://en.wikipedia.org/wiki/File:Flag_of_Vietnam.svg
          return null;

        case Language.Welsh: // https://en.wikipedia.org/wiki/File:Flag_of_Wales_(construction_sheet).svg
          return null;


        case Language.Wolof:
          return null;

        case Language.Yakut:
          return null;

        case Language.Yemeni: // https://en.wikipedia.org/wiki/File:Flag_of_Yemen.svg
          return FlagIcon(90, 60, H(250, 0, 0), H(250, 250, 250), H(10, 10, 10));

        case Language.Yi:
          return null;

        case Language.Zhonghua:
          return null;

        case Language.Zimbabwean: // https://en.wikipedia.org/wiki/File:Flag_of_Zimbabwe.svg
          return null;

        default:
          // Any value without its own case, Invariant included, returns null, the same as the
          // explicit null cases.
          return null;
      }
    }

    /// <summary>
    /// With a transparent field, the field step is skipped and only the elements paint.
    /// </summary>
    internal static IIcon FlagIcon(int width, int height, params IFlagElement[] elements)
    {
      return FlagIcon(width, height, Colors.Transparent, elements);
    }

    /// <summary>
    /// The Builder's coordinate space is width by height. Cross and band positions are scaled to
    /// this size, while dot and polygon coordinates are used in it as given.
    /// </summary>
    internal static IIcon FlagIcon(int width, int height, Color field, params IFlagElement[] elements)
    {
      var builder = new Builder(width, height);

      // A field with zero alpha is skipped. Otherwise it fills the whole canvas before any
      // element, so every element paints on top of it.
      if (field.A > 0)
      {
        // WithFill returns a disposable scope. The using block limits the fill colour to this
        // single Box call.
        using (builder.WithFill(field))
           builder.Box(0, 0, width, height, null);
      }

      // HarvestNextElements shortens elements through its ref parameter, so the loop ends once
      // every group has been taken. A null or empty array skips the loop and gives an icon with at
      // most the field.
      while (!elements.IsNullOrEmpty())
      {
        var set = HarvestNextElements(ref elements);
        if (!set.IsNullOrEmpty())
        {
          // A set is either one non-band element or a run of bands with a shared orientation, so
          // its first element decides how the whole set is drawn.
          switch (set[0])
          {
            case FlagDot dot:
              AddFlagDot(builder, dot);
              break;
            case FlagCross cross:
              AddFlagCross(builder, cross);
              break;
            case FlagShape shape:
              AddFlagShape(builder, shape);
              break;
            case FlagBand band:
            {
              // Every band in the set shares set[0]'s orientation, so this one check covers them
              // all. For example, H, H, V, V gives two sets, each spread over the full flag, so
              // the vertical pair paints over the horizontal pair.
              if (band.Horizontal)
                AddHorBands(builder, set.Convert(e => (FlagBand)e));
              else
                AddVerBands(builder, set.Convert(e => (FlagBand)e));
              break;
            }
          }
        }
      }

      return new VectorIcon(builder);
    }

    /// <summary>
    /// Takes the next drawable group off the front of the array. Passing by ref gives the caller
    /// the shortened remainder.
    /// </summary>
    internal static IFlagElement[] HarvestNextElements(ref IFlagElement[] elements)
    {
      // Returns null for a null or empty array. FlagIcon's loop condition stops before this case
      // arises.
      if (elements.IsNullOrEmpty())
        return null;

      switch (elements[0])
      {
        case FlagDot dot:
          // The array without its first element is written back to the caller's variable.
          elements = elements.RemoveAt(0);
          return new IFlagElement[] { dot };

        case FlagCross cross:
          elements = elements.RemoveAt(0);
          return new IFlagElement[] { cross };

        case FlagShape shape:
          elements = elements.RemoveAt(0);
          return new IFlagElement[] { shape };

        // Bands are gathered greedily. The scan stops at the first element that is not a band or
        // whose Horizontal value differs from the first band's.
        case FlagBand band:
        {
          // Starts at 1 because element 0 is already known to be a matching band. After the loop,
          // i is the length of the run; for [H, H, H, D, D] it is 3.
          int i = 1;
          for (; i < elements.Length; i++)
            if (!(elements[i] is FlagBand b && b.Horizontal == band.Horizontal))
              break;

          // The run goes to the caller and the rest stays in elements. For [H, H, H, D, D] the
          // slice is the three bands and the remainder is [D, D].
          var slice = elements.Slice(0, i);
          elements = elements.Slice(i, elements.Length);

          return slice;
        }

        // Any element type other than the four handled above throws, without a message.
        default: throw new ArgumentException();
      }
    }

    /// <summary>
    /// Stacks the bands from top to bottom, each spanning the full width.
    /// </summary>
    internal static void AddHorBands(Builder builder, params FlagBand[] bands)
    {
      // Width values are relative weights, not flag units. After Normalise they are multiplied by
      // the flag height, so weights 2, 1, 1 give the first band twice the height of each other
      // band.
      var weights = bands.Convert(band => (float)band.Width);
      weights.Normalise();

      // y0 is the running top edge. Each band starts where the previous one ended.
      float y0 = 0.0f;
      for (int i = 0; i < bands.Length; i++)
      {
        using (builder.WithFill(bands[i].Colour))
        {
          float y1 = y0 + builder.Size.Height * weights[i];
          // The lower edge is pushed one unit further and clamped to the flag height. Neighbouring
          // bands overlap by that sliver, the next band paints over it, and no hairline gap shows
          // between them. The clamp stops the last band from spilling past the bottom.
          builder.Box(0.0, y0, builder.Size.Width, Math.Min(y1 + 1, builder.Size.Height));
          y0 = y1;
        }
      }
    }

    /// <summary>
    /// Same layout as AddHorBands rotated: bands run left to right, each spanning the full height.
    /// </summary>
    internal static void AddVerBands(Builder builder, params FlagBand[] bands)
    {
      var weights = bands.Convert(band => (float)band.Width);
      weights.Normalise();

      float x0 = 0.0f;
      for (int i = 0; i < bands.Length; i++)
      {
        using (builder.WithFill(bands[i].Colour))
        {
          float x1 = x0 + builder.Size.Width * weights[i];
          // The same one-unit overlap, clamped to the flag width.
          builder.Box(x0, 0.0, Math.Min(x1 + 1, builder.Size.Width), builder.Size.Height);
          x0 = x1;
        }
      }
    }

    /// <summary>
    /// Draws the cross as one 12-vertex polygon. Its six spans are relative and are rescaled to
    /// fill the flag.
    /// </summary>
    internal static void AddFlagCross(Builder builder, FlagCross cross)
    {
      // Use the order: left, centre, right then top, middle, bottom.
      var ws = new float[] { 0, cross.Left, cross.Left + cross.Width, cross.Left + cross.Width + cross.Right };
      // Cumulative edges: index 0 is the outer start, 1 and 2 bound the arm, and 3 is the total of
      // all three spans.
      var hs = new float[] { 0, cross.Top, cross.Top + cross.Height, cross.Top + cross.Height + cross.Bottom };
      // Dividing by ws[3] makes the last edge land on the full width, and the next line does the
      // same for the height. The three spans must not all be zero, since their total is the
      // divisor.
      ws = ws.Convert(t => builder.Size.Width * (t / ws[3]));
      hs = hs.Convert(t => builder.Size.Height * (t / hs[3]));

      using (builder.WithFill(cross.Colour))
      {
        // The vertices trace the outline around the left, top, right and bottom arms in turn. Both
        // arms come out as a single fill without an inner seam.
        builder.Polyline(new double[]
        {
          ws[0], hs[1],
          ws[1], hs[1],
          ws[1], hs[0],
          ws[2], hs[0],
          ws[2], hs[1],
          ws[3], hs[1],
          ws[3], hs[2],
          ws[2], hs[2],
          ws[2], hs[3],
          ws[1], hs[3],
          ws[1], hs[2],
          ws[0], hs[2]
        });
      }
    }

    /// <summary>
    /// The centre and radius are used directly in flag units. Unlike bands and crosses, nothing is
    /// rescaled.
    /// </summary>
    internal static void AddFlagDot(Builder builder, FlagDot dot)
    {
      var circle = new CircleF(dot.X, dot.Y, dot.R);

      // The fill is drawn first and the outline after it, so the edge sits on top. Each step is
      // skipped when its colour's alpha is zero.
      if (dot.Fill.A > 0)
      {
        using (builder.WithFill(dot.Fill))
          builder.Circle(circle);
      }

      if (dot.Edge.A > 0)
      {
        // T is the outline thickness passed to the edge scope.
        using (builder.WithEdge(dot.Edge, dot.T))
          builder.Circle(circle);
      }
    }

    /// <summary>
    /// Fills the polygon in one colour. Its vertices are used as given, in flag units.
    /// </summary>
    internal static void AddFlagShape(Builder builder, FlagShape shape)
    {
      using (builder.WithFill(shape.Colour))
      {
        builder.Polyline(shape.V);
      }
    }

    /// <summary>
    /// H makes a horizontal band, which AddHorBands stacks down the flag. The three-argument form
    /// gives weight 1.
    /// </summary>
    internal static FlagBand H(int red, int green, int blue)
    {
      return new FlagBand(red, green, blue, 1, true);
    }
    internal static FlagBand H(int red, int green, int blue, int width)
    {
      return new FlagBand(red, green, blue, width, true);
    }

    /// <summary>
    /// V makes a vertical band, which AddVerBands lays across the flag. The three-argument form
    /// gives weight 1.
    /// </summary>
    internal static FlagBand V(int red, int green, int blue)
    {
      return new FlagBand(red, green, blue, 1, false);
    }
    internal static FlagBand V(int red, int green, int blue, int width)
    {
      return new FlagBand(red, green, blue, width, false);
    }

    /// <summary>
    /// Packs the colour tuple into an opaque Color and passes the six spans in the order FlagCross
    /// expects: across first, then down.
    /// </summary>
    internal static FlagCross C((int r, int g, int b) colour, int left, int width, int right, int top, int height, int bottom)
    {
      return new FlagCross(Color.FromArgb(colour.r, colour.g, colour.b), left, width, right, top, height, bottom);
    }

    /// <summary>
    /// Filled dot: thickness 0, the colour in the fill slot and null in the edge slot.
    /// </summary>
    internal static FlagDot D((int r, int g, int b) colour, int x, int y, int radius)
    {
      return new FlagDot(x, y, radius, 0, Color.FromArgb(colour.r, colour.g, colour.b), null);
    }

    /// <summary>
    /// Outline dot: the colour goes to the edge slot with the given thickness, and the fill slot
    /// receives null.
    /// </summary>
    internal static FlagDot D((int r, int g, int b) colour, int x, int y, int radius, int thickness)
    {
      return new FlagDot(x, y, radius, thickness, null, Color.FromArgb(colour.r, colour.g, colour.b));
    }

    /// <summary>
    /// The coordinates are handed to FlagShape unchanged.
    /// </summary>
    internal static FlagShape S((int r, int g, int b) colour, params int[] coordinates)
    {
      return new FlagShape(Color.FromArgb(colour.r, colour.g, colour.b), coordinates);
    }

    /// <summary>
    /// Wraps a CompareInfo and fixed options as IComparer&lt;string&gt;, so culture-aware ordering
    /// can be passed to SortMap.
    /// </summary>
    private class OrderingComparer : IComparer<string>
    {
      private readonly CompareInfo _info;
      private readonly CompareOptions _options;

      public OrderingComparer(CompareInfo info, CompareOptions options)
      {
        _info = info;
        _options = options;
      }

      /// <summary>
      /// Implemented explicitly, so Compare can only be called through the IComparer&lt;string&gt;
      /// interface.
      /// </summary>
      int IComparer<string>.Compare(string x, string y)
      {
        return _info.Compare(x, y, _options);
      }
    }

    /// <summary>
    /// Width is a relative weight among the bands of one group, not a size in flag units.
    /// Horizontal selects which layout routine draws the group.
    /// </summary>
    internal struct FlagBand : IFlagElement
    {
      public FlagBand(int r, int g, int b, int width, bool horizontal)
      {
        Width = width;
        Horizontal = horizontal;
        // The three-channel FromArgb gives an opaque colour.
        Colour = Color.FromArgb(r, g, b);
      }
      /// <summary>
      /// Takes a ready-made Color, so the caller also chooses its alpha.
      /// </summary>
      public FlagBand(Color colour, int width, bool horizontal)
      {
        Width = width;
        Colour = colour;
        Horizontal = horizontal;
      }

      public readonly Color Colour { get; }
      public readonly int Width { get; }
      public readonly bool Horizontal { get; }
    }

    internal readonly struct FlagCross : IFlagElement
    {
      /// <summary>
      /// Despite the parameter names, x0 to x2 and y0 to y2 are span lengths, not coordinates. They
      /// are stored as Left, Width, Right, Top, Height and Bottom.
      /// </summary>
      public FlagCross(Color colour, int x0, int x1, int x2, int y0, int y1, int y2)
      {
        Colour = colour;
        Left = x0;
        Width = x1;
        Right = x2;
        Top = y0;
        Height = y1;
        Bottom = y2;
      }
      public readonly Color Colour { get; }
      public readonly int Left { get; }
      public readonly int Width { get; }
      public readonly int Right { get; }
      public readonly int Top { get; }
      public readonly int Height { get; }
      public readonly int Bottom { get; }
    }

    internal readonly partial struct FlagDot : IFlagElement
    {
      /// <summary>
      /// Centre X, Y and radius R are in flag units, and T is the outline thickness.
      /// </summary>
      public int X { get; }
      public int Y { get; }
      public int R { get; }
      public int T { get; }
      /// <summary>
      /// AddFlagDot draws each of these two colours only when its alpha is above zero.
      /// </summary>
      public Color Fill { get; }
      public Color Edge { get; }
    }

    internal struct FlagShape : IFlagElement
    {
      public FlagShape(Color colour, params int[] coordinates)
      {
        Colour = colour;
        // The integers become floats and then points. The Albanian case's 22 values give 11
        // vertices.
        V = coordinates.Convert(i => (float)i).ToPointFArray();
      }

      public readonly Color Colour { get; }
      public readonly PointF[] V { get; }
    }
  }
}
