/*
 * Extension methods that tie the Language enum to .NET culture data and to hand-built groupings.
 * Culture lookups go through Info, which uses the enum value as a culture identifier. That culture
 * data drives comparison, ordering, casing and length, with Language.Invariant special-cased
 * throughout. Two fixed tables group languages by family and by region, and FindFamily and
 * FindRegion search them in reverse. ToFlag builds vector flag icons through a small element model
 * of bands, crosses, dots and shapes, and caches them in a lock-guarded static dictionary shared
 * across threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Maths;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;

namespace Grasshopper.Types.Linguistic
{
  /// <summary>
  /// Extension methods to get information about or convert strings using languages.
  /// </summary>
  public static partial class LanguageExtensionMethods
  {
    /// <summary>
    /// Resolves a language to its culture data. Every string method below that is not special-cased
    /// for Invariant goes through here, so an enum value the platform does not know as a culture
    /// fails here when the CultureInfo constructor throws.
    /// </summary>
    public static System.Globalization.CultureInfo Info(this Language language)
    {
      // Invariant is mapped to the built-in invariant culture rather than constructed, because its
      // enum value is not used as a culture identifier; every other value is cast straight to an
      // LCID.
      return language == Language.Invariant
        ? System.Globalization.CultureInfo.InvariantCulture
        : new System.Globalization.CultureInfo((int)language);
    }

    /// <summary>
    /// Builds a display name from the culture's English name, optionally followed by its numeric
    /// identifier and native name, e.g. "EnglishName (LCID, NativeName)".
    /// </summary>
    public static string ToString(this Language language, bool includeDetails)
    {
      // Handled before Info so the invariant culture's own English name is never shown; the
      // details flag is ignored for Invariant.
      if (language == Language.Invariant) return "Invariant";

      var info = Info(language);
      return !includeDetails ? info.EnglishName : $"{info.EnglishName} ({info.LCID}, {info.NativeName})";
    }

    /// <summary>
    /// Returns the culture-aware comparison result: negative when a sorts before b, zero when equal
    /// under the given options, positive otherwise. Options such as IgnoreCase change which strings
    /// count as equal.
    /// </summary>
    public static int StringComparison(this Language language, string a, string b, System.Globalization.CompareOptions options = System.Globalization.CompareOptions.None)
    {
      var info = Info(language);
      return info.CompareInfo.Compare(a, b, options);
    }

    /// <summary>
    /// Same comparison as StringComparison reduced to a yes/no, so two strings that differ only in
    /// ways the options ignore are reported equal.
    /// </summary>
    public static bool StringEquality(this Language language, string a, string b, System.Globalization.CompareOptions options = System.Globalization.CompareOptions.None)
    {
      var info = Info(language);
      return info.CompareInfo.Compare(a, b, options) == 0;
    }

    /// <summary>
    /// Produces the permutation that sorts keys under the language's collation rules, returned as
    /// an IndexMap rather than a sorted copy of the strings.
    /// </summary>
    public static IndexMap StringOrdering(this Language language, string[] keys, System.Globalization.CompareOptions options = System.Globalization.CompareOptions.None)
    {
      // Null and empty arrays both give an empty map, so callers need no null check of their own.
      if (keys.IsNullOrEmpty()) return new IndexMap(Array.Empty<int>());
      // A single key needs no comparison; new int[1] is zero-filled, giving the identity map [0].
      if (keys.Length == 1) return new IndexMap(new int[1]);

      // The comparer carries the culture's CompareInfo and the caller's options, so the sort uses
      // the same rules as StringComparison.
      var comparer = new OrderingComparer(Info(language).CompareInfo, options);
      // SortMap reports the ordering through its out parameter, and that ordering is what this
      // method returns.
      keys.SortMap(out var order, comparer);
      return order;
    }

    /// <summary>
    /// Uses culture-specific casing for anything but Invariant, so languages with special case
    /// rules (for example the Turkish dotted and dotless i) convert according to that culture.
    /// </summary>
    public static string StringUppercase(this Language language, string text)
    {
      // Invariant takes the string's own invariant method instead of building culture data.
      return language == Language.Invariant ? text.ToUpperInvariant() : Info(language).TextInfo.ToUpper(text);
    }

    public static string StringLowercase(this Language language, string text)
    {
      return language == Language.Invariant ? text.ToLowerInvariant() : Info(language).TextInfo.ToLower(text);
    }

    /// <summary>
    /// Counts characters as a reader would see them. For a non-invariant language the count is text
    /// elements rather than UTF-16 code units. For example "e" followed by a combining accent has
    /// Length 2 but one text element, and a surrogate pair likewise counts once.
    /// </summary>
    public static int StringLength(this Language language, string text)
    {
      // The invariant branch returns the raw code-unit count. Every other language takes the same
      // text-element path, so the choice of non-invariant language does not change the result.
      if (language == Language.Invariant) return text.Length;

      var si = new System.Globalization.StringInfo(text);
      return si.LengthInTextElements;
    }

    /// <summary>
    /// Lists every language family in a fixed order, each tagged as primary or not. FindFamily
    /// walks this sequence, so the first family here that lists a language is the one reported.
    /// </summary>
    public static IEnumerable<(LanguageFamily family, bool primary)> LinguisticFamilies
    {
      get
      {
        // One flag serves both groups: the first thirteen entries are yielded as primary, then it
        // is flipped and the remaining nineteen are yielded as non-primary.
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

        // Because the iterator is lazy, this flip happens only when enumeration reaches the second
        // group; each new enumeration starts again at true.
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
    /// Pairs each top-level region with one of its sub-regions. Only sub-regions appear in the
    /// second slot, and FindRegion searches those, so a language is always reported through its
    /// sub-region together with the parent from the same pair.
    /// </summary>
    public static IEnumerable<(LanguageRegion region, LanguageRegion subRegion)> LinguisticRegions
    {
      get
      {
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
        yield return (LanguageRegion.Oceania, LanguageRegion.Australia);
        yield return (LanguageRegion.Oceania, LanguageRegion.Melanesia);
        yield return (LanguageRegion.Oceania, LanguageRegion.Micronesia);
        yield return (LanguageRegion.Oceania, LanguageRegion.Polynesia);
      }
    }

    /// <summary>
    /// Gets all languages that share the same language family, if any.
    /// </summary>
    public static IEnumerable<Language> Languages(this LanguageFamily family)
    {
      // This is an iterator, so an unrecognised family throws only when the sequence is first
      // enumerated, not when Languages is called. Every family yielded by LinguisticFamilies has a
      // case here, so FindFamily never reaches the default.
      switch (family)
      {
        case LanguageFamily.AfroAsiatic:
          yield return Language.Hausa;
          yield return Language.Tamazight;
          yield break;

        case LanguageFamily.Albanian:
          yield return Language.Albanian;
          yield break;

        case LanguageFamily.Arauconian:
          yield return Language.Mapudungun;
          yield break;

        case LanguageFamily.Armenian:
          yield return Language.Armenian;
          yield break;

        case LanguageFamily.Baltic:
          yield return Language.Latvian;
          yield return Language.Lithuanian;
          yield break;

        case LanguageFamily.Basque:
          yield return Language.Basque;
          yield break;

        case LanguageFamily.Celtic:
          yield return Language.Breton;
          yield return Language.Gaelic;
          yield return Language.Welsh;
          yield break;

        case LanguageFamily.CentralIndic:
          yield return Language.Urdu;
          yield return Language.Hindi;
          yield return Language.Punjabi;
          yield return Language.Gujarati;
          yield return Language.Nepali;
          yield break;

        case LanguageFamily.Dravidian:
          yield return Language.Tamil;
          yield return Language.Telugu;
          yield return Language.Kannada;
          yield return Language.Malayalam;
          yield break;

        case LanguageFamily.EskimoAleut:
          yield return Language.Inuktitut;
          yield return Language.Greenlandic;
          yield break;

        case LanguageFamily.FennoUgric:
          yield return Language.Hungarian;
          yield return Language.Estonian;
          yield return Language.Finnish;
          yield return Language.Sami;
          yield return Language.Lule;
          yield return Language.Inari;
          yield return Language.Skolt;
          yield break;

        // Regional variants are separate Language values, so each English, Norwegian, Swedish and
        // German variant is listed individually and each resolves to Germanic through FindFamily.
        case LanguageFamily.Germanic:
          // English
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
          // Norwegian
          yield return Language.Norwegian;
          yield return Language.Nynorsk;
          yield return Language.Danish;
          // Swedish
          yield return Language.Swedish;
          yield return Language.Icelandic;
          yield return Language.Faroese;
          yield return Language.Finsk;
          // German
          yield return Language.German;
          yield return Language.Austrian;
          yield return Language.Swiss;
          yield return Language.Luxemburger;
          yield return Language.Luxembourgish;
          yield return Language.Liechtensteiner;
          yield return Language.Alsatian;
          // Misc
          yield return Language.Dutch;
          yield return Language.Frisian;
          yield return Language.Belgian;
          yield return Language.Afrikaans;
          yield break;

        case LanguageFamily.Hellenic:
          yield return Language.Greek;
          yield break;

        case LanguageFamily.IndoAryan:
          yield return Language.Bengali;
          yield return Language.Divehi;
          yield return Language.Konkani;
          yield return Language.Marathi;
          yield return Language.Oriya;
          yield return Language.Sanskrit;
          yield return Language.Sinhala;
          yield break;

        case LanguageFamily.Iranian:
          yield return Language.Tajik;
          yield return Language.Persian;
          yield return Language.Pashtoon;
          yield return Language.Dari;
          yield break;

        case LanguageFamily.Iroquoian:
          yield return Language.Mohawk;
          yield break;

        case LanguageFamily.Japonic:
          yield return Language.Japanese;
          yield break;

        case LanguageFamily.Kartvelian:
          yield return Language.Georgian;
          yield break;

        case LanguageFamily.Khmer:
          yield return Language.Khmer;
          yield break;

        case LanguageFamily.Koreanic:
          yield return Language.Korean;
          yield break;

        case LanguageFamily.MalayoPolynesian:
          yield return Language.Indonesian;
          yield return Language.Malay;
          yield return Language.BruneiDarussalam;
          yield return Language.Filipino;
          yield return Language.Maori;
          yield break;

        case LanguageFamily.Mayan:
          yield return Language.Kʹiche;
          yield break;

        case LanguageFamily.Mongolic:
          yield return Language.Mongol;
          yield return Language.Mongɣol;
          yield break;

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
          yield break;

        case LanguageFamily.Quechua:
          yield return Language.Quechua;
          yield break;

        case LanguageFamily.Romance:
          // French
          yield return Language.French;
          yield return Language.Belges;
          yield return Language.Luxembourgeois;
          yield return Language.Canadiens;
          yield return Language.Monaco;
          yield return Language.Suisses;
          // Spanish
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
          // Misc
          yield return Language.Catalan;
          // Portughese
          yield return Language.Portuguese;
          yield return Language.Brazilian;
          // Italian
          yield return Language.Italian;
          yield return Language.Svizzera;
          yield return Language.Romansh;
          // Misc
          yield return Language.Romanian;
          yield return Language.Galician;
          yield return Language.Occitan;
          yield return Language.Corsican;
          yield break;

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
          yield break;

        case LanguageFamily.SinoTibetan:
          yield return Language.Chinese;
          yield return Language.Yi;
          yield return Language.Zhonghua;
          yield return Language.HongKong;
          yield return Language.Macao;
          yield return Language.Taiwanese;
          yield return Language.Tibetan;
          yield return Language.Lao;
          yield break;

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
          yield break;

        case LanguageFamily.KraDai:
          yield return Language.Thai;
          yield break;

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
          yield break;

        case LanguageFamily.Vietic:
          yield return Language.Vietnamese;
          yield break;

        // Reached only for a family value with no case above; as with every iterator, the
        // exception surfaces on the first MoveNext.
        default:
          throw new ArgumentException($"Unrecognised linguistic family: {family}");
      }
    }

    /// <summary>
    /// Gets all languages that share the same linguistic region, if any.
    /// </summary>
    public static IEnumerable<Language> Languages(this LanguageRegion region)
    {
      // Parent regions have no lists of their own. They concatenate their sub-regions recursively,
      // so editing a sub-region list also changes the parent's output, and the parent's order
      // follows the order of the Concat calls.
      switch (region)
      {
        // Africa includes CentralAfrica, which yields nothing, so the combined sequence comes from
        // the other four sub-regions.
        case LanguageRegion.Africa:
          foreach (var language in Languages(LanguageRegion.CentralAfrica)
            .Concat(Languages(LanguageRegion.EasternAfrica))
            .Concat(Languages(LanguageRegion.NorthernAfrica))
            .Concat(Languages(LanguageRegion.SouthernAfrica))
            .Concat(Languages(LanguageRegion.WesternAfrica)))
            yield return language;
          yield break;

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

        case LanguageRegion.Americas:
          foreach (var language in Languages(LanguageRegion.NorthAmerica)
            .Concat(Languages(LanguageRegion.CentralAmerica))
            .Concat(Languages(LanguageRegion.SouthAmerica))
            .Concat(Languages(LanguageRegion.Caribbean)))
            yield return language;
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

        case LanguageRegion.Asia:
          foreach (var language in Languages(LanguageRegion.CentralAsia)
            .Concat(Languages(LanguageRegion.EasternAsia))
            .Concat(Languages(LanguageRegion.SouthernAsia))
            .Concat(Languages(LanguageRegion.SouthEasternAsia))
            .Concat(Languages(LanguageRegion.WesternAsia)))
            yield return language;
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

        case LanguageRegion.Europe:
          foreach (var language in Languages(LanguageRegion.EasternEurope)
            .Concat(Languages(LanguageRegion.NorthernEurope))
            .Concat(Languages(LanguageRegion.SouthernEurope))
            .Concat(Languages(LanguageRegion.WesternEurope)))
            yield return language;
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

        case LanguageRegion.Oceania:
          foreach (var language in Languages(LanguageRegion.Australia)
            .Concat(Languages(LanguageRegion.Melanesia))
            .Concat(Languages(LanguageRegion.Micronesia))
            .Concat(Languages(LanguageRegion.Polynesia)))
            yield return language;
          yield break;

        case LanguageRegion.Australia:
          yield return Language.Australian;
          yield return Language.NewZealand;
          yield return Language.Maori;
          yield break;

        // Case order inside a switch does not affect matching: default applies only to values with
        // no case label, so the empty sub-regions listed after it still take their own branch.
        default:
          throw new ArgumentException($"Unknown linguistic region: {region}");

        // These sub-regions are valid and appear in LinguisticRegions, but they currently yield an
        // empty sequence rather than throwing, so FindRegion simply skips them.
        case LanguageRegion.CentralAfrica:
        case LanguageRegion.Melanesia:
        case LanguageRegion.Micronesia:
        case LanguageRegion.Polynesia:
          yield break;
      }
    }

    /// <summary>
    /// Looks in the list of known linguistic families and compares against each one.
    /// </summary>
    public static LanguageFamily FindFamily(this Language language)
    {
      // Scans every family in LinguisticFamilies order and returns the first one whose list
      // contains the language; each lookup re-enumerates the tables, so the cost grows with the
      // total number of listed languages.
      foreach (var (family, _) in LinguisticFamilies)
      foreach (var lang in family.Languages())
        if (lang == language) return family;

      // Thrown for any value not listed in a family, including Language.Invariant, which no family
      // case yields.
      throw new ArgumentException($"Language '{language}' does not belong to a known family.");
    }

    /// <summary>
    /// Returns both the parent region and the sub-region for a language by scanning the sub-region
    /// lists in LinguisticRegions order; the first pair whose sub-region lists the language wins.
    /// </summary>
    public static (LanguageRegion part, LanguageRegion subPart) FindRegion(this Language language)
    {
      // Only sub-regions are enumerated here, never the aggregated parents, so each language is
      // examined once per pair rather than twice.
      foreach (var (part, subPart) in LinguisticRegions)
      foreach (var lang in subPart.Languages())
        if (lang == language) return (part, subPart);

      throw new ArgumentException($"Language '{language}' does not belong to a known region.");
    }

    /// <summary>
    /// Shared across all threads and guarded by locking on the dictionary itself. Null results are
    /// stored too, so a language without a flag is not rebuilt on every call.
    /// </summary>
    private static readonly Dictionary<Language, IIcon> _flagCache = new Dictionary<Language, IIcon>();
    /// <summary>
    /// Returns the cached icon when there is one; otherwise it builds the icon and caches it. The
    /// result is null for languages with no flag.
    /// </summary>
    public static IIcon ToFlag(this Language language)
    {
      // The first lock covers only the lookup, so icon construction below runs without holding it.
      lock (_flagCache)
        if (_flagCache.TryGetValue(language, out var flag))
          return flag;

      // Built outside the lock, so two threads asking for the same uncached language may both
      // build an icon.
      var icon = CreateLanguageFlag(language);
      // The second lock re-checks before adding so a concurrent builder that got there first is
      // not overwritten. The thread that lost the race still returns its own icon, not the cached
      // one.
      lock (_flagCache)
      {
        if (!_flagCache.ContainsKey(language))
          _flagCache.Add(language, icon);
      }

      return icon;
    }

    /// <summary>
    /// Creates a vector flag icon for a language, or null if no flag is defined for it.
    /// </summary>
    private static IIcon CreateLanguageFlag(Language language)
    {
      // Maps each language to a flag description. Canvas width and height come first, then an
      // optional opaque background colour, then elements drawn in argument order, so later
      // elements paint over earlier ones. Band and cross sizes are relative weights, while dot and
      // shape coordinates are absolute positions in the canvas units.
      switch (language)
      {
        // A background fill plus six polygons. Each S call gives a flat list of x, y values in the
        // 90 by 60 canvas, so the first shape has three points.
        case Language.Afrikaans:     return FlagIcon(90, 60, Color.FromArgb(0, 122, 77, 255), S((255, 182, 18), 0, 7, 34, 30, 0, 53), S((20, 20, 20), 0, 12, 27, 30, 0, 48), S((250, 250, 250), 11, 0, 90, 0, 90, 24, 47, 24), S((250, 250, 250), 11, 60, 90, 60, 90, 36, 47, 36), S((222, 56, 49), 18, 0, 90, 0, 90, 20, 48, 20), S((0, 35, 149), 18, 60, 90, 60, 90, 40, 48, 40));
        case Language.Albanian:      return FlagIcon(70, 50, Color.FromArgb(240, 0, 0, 255), S((20, 20, 20), 21, 10, 32, 10, 35, 14, 38, 10, 49, 10, 49, 33, 41, 33, 35, 41, 29, 33, 21, 33));
        // Some languages return an icon looked up by name instead of one assembled from elements
        // here.
        case Language.Algerian:      return AbstractIcon.FromName("Algeria");
        case Language.Alsatian:      return FlagIcon(90, 60, H(255, 0, 0), H(250, 250, 250));
        case Language.American:      return AbstractIcon.FromName("UnitedStates");
        // Three equal horizontal bands, then a filled dot centred at (50, 25) on the 100 by 50
        // canvas; the dot comes last so it is painted over the bands.
        case Language.Amharic:       return FlagIcon(100, 50, H(7, 137, 48), H(252, 221, 9), H(218, 18, 26), D((6, 69, 176), 50, 25, 13));
        case Language.Arabic:        return FlagIcon(90, 60, Color.FromArgb(0, 108, 50, 255), S((250, 250, 250), 20, 15, 70, 15, 70, 30, 20, 30), S((250, 250, 250), 24, 40, 66, 40, 66, 43, 24, 43));
        case Language.Argentinian:   return null;
        case Language.Armenian:      return FlagIcon(120, 60, H(217, 0, 18), H(0, 51, 160), H(242, 168, 0));
        case Language.Australian:    return null;
        case Language.Austrian:      return FlagIcon(90, 60, H(200, 16, 46), H(250, 250, 250), H(200, 16, 46));
        case Language.Azeri:         return null;
        case Language.Bahrani:       return null;
        case Language.Bashkir:       return null;
        case Language.Basque:        return null;
        case Language.Belarusian:    return null;
        case Language.Belges:
        // Shared case labels give several languages the same icon, and each language still gets
        // its own cache entry in ToFlag.
        case Language.Belgian:       return FlagIcon(150, 130, V(10, 10, 10), V(253, 218, 36), V(239, 51, 64));
        case Language.Belize:        return null;
        case Language.Bengali:       return null;
        case Language.Bolivian:      return FlagIcon(220, 150, H(218, 41, 28), H(244, 228, 0), H(0, 122, 51));
        case Language.Bosnian:       return null;
        case Language.Brazilian:     return null;
        case Language.Breton:        return null;
        case Language.British:       return null;
        case Language.BruneiDarussalam: return null;
        case Language.Bulgarian:     return FlagIcon(100, 60, H(250, 250, 250), H(0, 155, 116), H(208, 28, 31));
        case Language.Canadiens:
        case Language.Canadian:      return null;
        case Language.Caribbean:     return null;
        case Language.Catalan:       return null;
        case Language.Chilean:       return null;
        case Language.Chinese:       return null;
        // Band widths are weights: 2, 1, 1 on a height of 60 gives bands of 30, 15 and 15 units.
        case Language.Colombian:     return FlagIcon(90, 60, H(252, 209, 22, 2), H(0, 56, 147, 1), H(206, 17, 38, 1));
        case Language.Corsican:      return null;
        case Language.CostaRican:    return FlagIcon(100, 60, H(0, 43, 127, 1), H(250, 250, 250, 1), H(206, 17, 38, 2), H(250, 250, 250, 1), H(0, 43, 127, 1));
        case Language.Croatian:      return null;
        case Language.Czech:         return null;
        // Worked cross: horizontal weights 12, 4, 21 total 37, so on a width of 370 the vertical
        // bar spans x 120 to 160. Vertical weights 12, 4, 12 total 28, so on a height of 280 the
        // horizontal bar spans y 120 to 160.
        case Language.Danish:        return FlagIcon(370, 280, Color.FromArgb(199, 4, 44, 255), C((250, 250, 250), 12, 4, 21, 12, 4, 12));
        case Language.Dari:          return null;
        case Language.Divehi:        return null;
        case Language.Dominican:     return null;
        case Language.Dutch:         return FlagIcon(90, 60, H(174, 28, 40), H(250, 250, 250), H(33, 70, 139));
        case Language.Egyptian:      return null;
        case Language.Emirati:       return null;
        case Language.Equadorian:    return null;
        case Language.Estonian:      return FlagIcon(110, 70, H(0, 114, 206), H(10, 10, 10), H(250, 250, 250));
        // Two crosses layered: both use totals of 22 across and 16 down, and the second starts one
        // unit later and is two units narrower, so it sits centred inside the first, leaving a
        // one-unit border on each side.
        case Language.Faroese:       return FlagIcon(110, 80, Color.FromArgb(250, 250, 250, 255), C((0, 101, 190), 6, 4, 12, 6, 4, 6), C((238, 36, 54), 7, 2, 13, 7, 2, 7));
        case Language.Filipino:      return null;
        case Language.Finnish:
        case Language.Finsk:         return FlagIcon(180, 110, Color.FromArgb(250, 250, 250, 255), C((0, 50, 129), 5, 3, 10, 4, 3, 4));
        case Language.French:        return FlagIcon(90, 60, V(0, 86, 164), V(250, 250, 250), V(239, 65, 53));
        case Language.Frisian:       return null;
        case Language.Gaelic:        return null;
        case Language.Galician:      return null;
        case Language.Georgian:      return null;
        case Language.German:        return FlagIcon(100, 60, H(10, 10, 10), H(255, 0, 0), H(255, 204, 0));
        case Language.Greek:         return null;
        case Language.Greenlandic:   return null;
        case Language.Guatemalan:    return null;
        case Language.Hausa:
        case Language.Yoruba:        return FlagIcon(120, 60, V(0, 135, 83), V(250, 250, 250), V(0, 135, 83));
        case Language.Hebrew:        return null;
        case Language.Hindi:
        case Language.Punjabi:
        case Language.Gujarati:
        case Language.Oriya:
        case Language.Tamil:
        case Language.Telugu:
        case Language.Kannada:
        case Language.Malayalam:
        case Language.Marathi:
        // The second, smaller dot at the same centre is drawn after the first, leaving a ring of
        // the first dot's colour two units wide around it.
        case Language.Sanskrit:      return FlagIcon(90, 60, H(255, 154, 48), H(250, 250, 250), H(9, 137, 1), D((0, 0, 137), 45, 30, 8), D((150, 150, 220), 45, 30, 6));
        case Language.Honduran:      return null;
        case Language.HongKong:      return null;
        case Language.Hungarian:     return FlagIcon(120, 60, H(206, 41, 57), H(250, 250, 250), H(71, 112, 80));
        case Language.Icelandic:     return FlagIcon(250, 180, Color.FromArgb(0, 81, 157, 255), C((250, 250, 250), 7, 4, 14, 7, 4, 7), C((221, 24, 50), 8, 2, 15, 8, 2, 8));
        case Language.Igbo:          return null;
        case Language.Inari:         return null;
        case Language.Indonesian:    return FlagIcon(90, 60, H(255, 0, 0), H(250, 250, 250));
        case Language.Inuktitut:     return null;
        case Language.Iraqi:         return null;
        case Language.Irish:         return FlagIcon(120, 60, V(22, 155, 98), V(250, 250, 250), V(255, 136, 62));
        case Language.isiXhosa:      return null;
        case Language.isiZulu:       return null;
        case Language.Italian:       return FlagIcon(90, 60, V(0, 140, 69), V(250, 250, 250), V(205, 33, 42));
        case Language.Jamaican:      return null;
        case Language.Japanese:      return null;
        case Language.Jordanian:     return null;
        case Language.Kazakh:        return null;
        case Language.Khmer:         return null;
        case Language.Kinyarwanda:   return null;
        case Language.Kiswahili:     return null;
        case Language.Konkani:       return null;
        case Language.Korean:        return null;
        case Language.Kuwaiti:       return null;
        case Language.Kyrgyz:        return null;
        case Language.Kʹiche:        return null;
        case Language.Lao:           return null;
        case Language.Latvian:       return FlagIcon(120, 60, H(157, 34, 53, 2), H(250, 250, 250, 1), H(157, 34, 53, 2));
        case Language.Lebanese:      return null;
        case Language.Libyan:        return null;
        case Language.Liechtensteiner: return null;
        case Language.Lithuanian:    return FlagIcon(100, 60, H(253, 185, 19), H(0, 106, 68), H(193, 39, 45));
        case Language.Lule:          return null;
        case Language.Luxembourgish:
        case Language.Luxemburger:
        case Language.Luxembourgeois: return FlagIcon(100, 60, H(239, 51, 64), H(250, 250, 250), H(0, 163, 224));
        case Language.Macao:         return null;
        case Language.Macedonian:    return null;
        case Language.Malay:         return null;
        case Language.Maltese:       return null;
        case Language.Maori:         return null;
        case Language.Mapudungun:    return null;
        case Language.Mexican:       return null;
        case Language.Mohawk:        return null;
        case Language.Monaco:        return null;
        case Language.Mongol:
        case Language.Mongɣol:       return null;
        case Language.Montenegrin:   return null;
        case Language.Moroccan:      return null;
        case Language.Nepali:        return null;
        case Language.NewZealand:    return null;
        case Language.Nicaraguan:    return null;
        case Language.Norwegian:
        // Same layered-cross pattern as the entries above; the order matters, because drawing the
        // narrow cross first would hide it under the wide one.
        case Language.Nynorsk:       return FlagIcon(110, 80, Color.FromArgb(239, 39, 41, 255), C((250, 250, 250), 6, 4, 12, 6, 4, 6), C((0, 35, 104), 7, 2, 13, 7, 2, 7));
        case Language.Occitan:       return null;
        case Language.Omani:         return null;
        case Language.Panamanian:    return null;
        case Language.Paraguayan:    return null;
        case Language.Pashtoon:      return null;
        case Language.Persian:       return null;
        case Language.Peruvian:      return FlagIcon(90, 60, V(217, 16, 35), V(250, 250, 250), V(217, 16, 35));
        case Language.Polish:        return FlagIcon(160, 100, H(250, 250, 250, 1), H(217, 16, 35, 1));
        case Language.Portuguese:    return null;
        case Language.PuertoRican:   return null;
        case Language.Qatar:         return null;
        case Language.Quechua:       return null;
        case Language.Romanian:      return FlagIcon(90, 60, V(0, 43, 127), V(252, 209, 22), V(206, 17, 38));
        case Language.Russian:       return FlagIcon(90, 60, H(250, 250, 250), H(0, 50, 160), H(218, 41, 28));
        case Language.Salvadoran:    return null;
        case Language.Sami:          return null;
        case Language.Serbian:       return null;
        case Language.Sesotho:       return null;
        // Weights 9, 1, 4, 1, 9 sum to 24, so on a height of 60 the bands are 22.5, 2.5, 10, 2.5
        // and 22.5 units tall.
        case Language.Setswana:      return FlagIcon(90, 60, H(109, 170, 211, 9), H(250, 250, 250, 1), H(10, 10, 10, 4), H(250, 250, 250, 1), H(109, 170, 211, 9));
        case Language.Singapore:     return null;
        case Language.Sinhala:       return null;
        case Language.Skolt:         return null;
        case Language.Slovak:        return null;
        case Language.Slovenian:     return null;
        case Language.SorbianLower:  return null;
        case Language.SorbianUpper:  return null;
        case Language.Spanish:       return null;
        case Language.Romansh:
        case Language.Swiss:
        case Language.Svizzera:
        case Language.Suisses:       return null;
        case Language.Swedish:       return FlagIcon(160, 100, Color.FromArgb(0, 106, 168, 255), C((254, 205, 0), 5, 2, 9, 4, 2, 4));
        case Language.Syriac:        return null;
        case Language.Syrian:        return null;
        case Language.Taiwanese:     return null;
        case Language.Tajik:         return null;
        case Language.Tamazight:     return null;
        case Language.Tatar:         return null;
        case Language.Thai:          return FlagIcon(90, 60, H(165, 25, 49, 1), H(244, 245, 248, 1), H(45, 42, 74, 2), H(244, 245, 248, 1), H(165, 25, 49, 1));
        case Language.Tibetan:       return null;
        case Language.Tobago:        return null;
        case Language.Tunis:         return null;
        case Language.Turkish:       return null;
        case Language.Turkmen:       return null;
        case Language.Ukrainian:     return FlagIcon(90, 60, H(0, 87, 183), H(255, 215, 0));
        case Language.Urdu:          return null;
        case Language.Uruguayan:     return null;
        case Language.Uyghur:        return null;
        case Language.Uzbek:         return null;
        case Language.Venezuelan:    return null;
        case Language.Vietnamese:    return null;
        case Language.Welsh:         return null;
        case Language.Wolof:         return null;
        case Language.Yakut:         return null;
        case Language.Yemeni:        return FlagIcon(90, 60, H(250, 0, 0), H(250, 250, 250), H(10, 10, 10));
        case Language.Yi:            return null;
        case Language.Zhonghua:      return null;
        case Language.Zimbabwean:    return null;
      }

      // Reached by any value without a case, such as Language.Invariant, which then gets a null
      // icon that ToFlag also caches.
      return null;
    }

    /// <summary>
    /// Overload without a background: a transparent field has zero alpha, so the other overload
    /// skips the background box.
    /// </summary>
    internal static IIcon FlagIcon(int width, int height, params IFlagElement[] elements)
    {
      return FlagIcon(width, height, Colors.Transparent, elements);
    }

    /// <summary>
    /// Builds a vector icon from a background and a list of elements. Elements are consumed in
    /// groups from the front of the array: consecutive bands of the same direction form one group
    /// sharing the full canvas, and each other element forms a group on its own.
    /// </summary>
    internal static IIcon FlagIcon(int width, int height, Color field, params IFlagElement[] elements)
    {
      var builder = new Builder(width, height);

      // Only a field with some opacity is painted, so transparent backgrounds add no geometry.
      if (field.A > 0f)
        using (builder.WithFill(field))
          builder.Box(0.0, 0.0, width, height);

      // The elements parameter is reassigned by HarvestNextElements on every pass, so this loop
      // ends once all elements have been consumed.
      while (!elements.IsNullOrEmpty())
      {
        var next = HarvestNextElements(ref elements);
        // Guards against a harvest that returns nothing, which would otherwise make the index on
        // the next line fail.
        if (next.IsNullOrEmpty()) break;

        // The first element of a group decides how the whole group is drawn; band groups are
        // already known to share one direction.
        switch (next[0])
        {
          case FlagDot dot: AddFlagDot(builder, dot); break;
          case FlagCross cross: AddFlagCross(builder, cross); break;
          case FlagShape shape: AddFlagShape(builder, shape); break;
          // All bands in the group are passed together so their weights are normalised against
          // each other; splitting them would make each fill the whole canvas.
          case FlagBand b0 when b0.Horizontal: AddHorBands(builder, next.Convert(e => (FlagBand)e)); break;
          case FlagBand b1 when !b1.Horizontal: AddVerBands(builder, next.Convert(e => (FlagBand)e)); break;
        }
      }

      // Drawing calls were applied to the builder in element order, so the resulting icon layers
      // them the same way.
      return new VectorIcon(builder);
    }

    /// <summary>
    /// Removes and returns the next group from the front of the array, updating the caller's array
    /// through ref. Dots, crosses and shapes come out one at a time. A run of bands is taken
    /// together up to the first element that is not a band or whose direction differs: for H, H, H,
    /// D the first call returns the three bands and the second returns the dot.
    /// </summary>
    internal static IFlagElement[] HarvestNextElements(ref IFlagElement[] elements)
    {
      if (elements.IsNullOrEmpty()) return null;
      // Type patterns never match null, so a null element falls through to the exception at the
      // end just like an unknown element type.
      switch (elements[0])
      {
        case FlagDot dot: elements = elements.RemoveAt(0); return new IFlagElement[] { dot };
        case FlagCross cross: elements = elements.RemoveAt(0); return new IFlagElement[] { cross };
        case FlagShape shape: elements = elements.RemoveAt(0); return new IFlagElement[] { shape };
        case FlagBand band:
          int last;
          // Starts at 1 because the first band is already known to belong to the run; last ends as
          // the count of bands taken.
          for (last = 1; last < elements.Length; last++)
            if (!(elements[last] is FlagBand b) || b.Horizontal != band.Horizontal)
              break;
          // The run and the remainder are sliced from the same array before it is replaced, so no
          // element is lost or repeated.
          var result = elements.Slice(0, last);
          elements = elements.Slice(last, elements.Length);
          return result;
      }

      // Only reached for an element of an unknown kind or a null entry.
      throw new ArgumentException();
    }

    /// <summary>
    /// Stacks bands top to bottom across the full width. Each band's height is its weight's share
    /// of the canvas height, so weights 2, 1, 1 on a height of 60 give boundaries at 0, 30, 45 and
    /// 60.
    /// </summary>
    internal static void AddHorBands(Builder builder, params FlagBand[] bands)
    {
      var unitWidths = bands.Convert(band => (float)band.Width);
      // Normalise is relied on to turn the weights into fractions of their total; the running y
      // only ends at the full height when they sum to one.
      unitWidths.Normalise();

      var y = 0f;
      for (var i = 0; i < bands.Length; i++)
      {
        using (builder.WithFill(bands[i].Colour))
        {
          // The end of this band is computed from the accumulated start, so rounding in one band
          // shifts later boundaries rather than leaving gaps.
          var yy = y + (builder.Size.Height * unitWidths[i]);
          // The box runs one unit past the band's end, clamped to the canvas height, so adjacent
          // bands overlap and no background shows along the seam; the next band is drawn later and
          // covers the overlap.
          builder.Box(0d, y, builder.Size.Width, Math.Min(yy + 1f, builder.Size.Height));
          y = yy;
        }
      }
    }

    /// <summary>
    /// Mirror of AddHorBands for bands laid left to right across the full height, with the same
    /// weighting, one-unit overlap and clamping along the width.
    /// </summary>
    internal static void AddVerBands(Builder builder, params FlagBand[] bands)
    {
      var unitWidths = bands.Convert(band => (float)band.Width);
      unitWidths.Normalise();

      var x = 0f;
      for (var i = 0; i < bands.Length; i++)
      {
        using (builder.WithFill(bands[i].Colour))
        {
          var xx = x + (builder.Size.Width * unitWidths[i]);
          // Clamping to the canvas width keeps the last band's overlap from drawing outside the
          // icon.
          builder.Box(x, 0d, Math.Min(xx + 1f, builder.Size.Width), builder.Size.Height);
          x = xx;
        }
      }
    }

    /// <summary>
    /// Draws a plus-shaped cross as one filled outline. Left, Width and Right split the canvas
    /// width, and Top, Height and Bottom split its height, by their share of each total. The bars
    /// therefore keep their proportions at any canvas size.
    /// </summary>
    internal static void AddFlagCross(Builder builder, FlagCross cross)
    {
      // Cumulative weights give the four x boundaries: canvas edge, start of the vertical bar, its
      // end and the far edge. Weights 12, 4, 21 give 0, 12, 16, 37.
      var weightsX = new[] { 0f, cross.Left, cross.Left + cross.Width, cross.Left + cross.Width + cross.Right };
      var weightsY = new[] { 0f, cross.Top, cross.Top + cross.Height, cross.Top + cross.Height + cross.Bottom };

      // Each boundary is scaled by its fraction of the total in element 3. The lambda still reads
      // the original array, because the conversion completes before the variable is reassigned.
      // Using the example above with width 370, this gives 0, 120, 160, 370.
      weightsX = weightsX.Convert(t => builder.Size.Width * (t / weightsX[3]));
      weightsY = weightsY.Convert(t => builder.Size.Height * (t / weightsY[3]));
      // The twelve vertices trace the outline of the plus shape, starting at the left edge on the
      // upper side of the horizontal bar and returning to its lower side, so a single fill covers
      // both bars.
      using (builder.WithFill(cross.Colour))
        builder.Polyline(new double[] {
          weightsX[0], weightsY[1],
          weightsX[1], weightsY[1],
          weightsX[1], weightsY[0],
          weightsX[2], weightsY[0],
          weightsX[2], weightsY[1],
          weightsX[3], weightsY[1],
          weightsX[3], weightsY[2],
          weightsX[2], weightsY[2],
          weightsX[2], weightsY[3],
          weightsX[1], weightsY[3],
          weightsX[1], weightsY[2],
          weightsX[0], weightsY[2],
        });
    }

    /// <summary>
    /// Unlike bands and crosses, a dot uses absolute canvas coordinates and radius. The fill is
    /// drawn before the edge so the outline stays visible on top of its own fill.
    /// </summary>
    internal static void AddFlagDot(Builder builder, FlagDot dot)
    {
      // The same circle is reused for both passes so fill and outline line up exactly.
      var c = new CircleF(dot.X, dot.Y, dot.R);
      if (dot.Fill.A > 0f)
        using (builder.WithFill(dot.Fill))
          builder.Circle(c);

      // An edge is drawn only when its colour has some opacity, using T as the stroke thickness;
      // dots made with the radius-only D overload have a zero thickness and are drawn as filled
      // circles.
      if (dot.Edge.A > 0f)
        using (builder.WithEdge(dot.Edge, (float)dot.T))
          builder.Circle(c);
    }

    /// <summary>
    /// Fills the shape's polygon as given, in absolute canvas coordinates, with no scaling to the
    /// canvas size.
    /// </summary>
    internal static void AddFlagShape(Builder builder, FlagShape shape)
    {
      using (builder.WithFill(shape.Colour))
        builder.Polyline(shape.V);
    }

    /// <summary>
    /// Adapts culture-aware comparison to IComparer&lt;string&gt; so it can drive a general sort,
    /// carrying the options chosen by the caller of StringOrdering.
    /// </summary>
    private class OrderingComparer : IComparer<string>
    {
      private readonly System.Globalization.CompareInfo _info;
      private readonly System.Globalization.CompareOptions _options;

      public OrderingComparer(System.Globalization.CompareInfo info, System.Globalization.CompareOptions options)
      {
        _info = info;
        _options = options;
      }

      /// <summary>
      /// Explicitly implemented, so Compare is reachable only through the IComparer&lt;string&gt;
      /// interface.
      /// </summary>
      int IComparer<string>.Compare(string x, string y)
      {
        return _info.Compare(x, y, _options);
      }
    }

    /// <summary>
    /// A stripe whose Width is a relative weight rather than a size; its actual extent depends on
    /// the other bands in the same run and on the canvas size.
    /// </summary>
    internal struct FlagBand : IFlagElement
    {
      /// <summary>
      /// Colour components are in the 0 to 255 range, with the alpha forced to fully opaque.
      /// </summary>
      public FlagBand(int r, int g, int b, int width, bool horizontal)
      {
        Width = width;
        Horizontal = horizontal;
        Colour = Color.FromArgb(r, g, b, 255);
      }

      public FlagBand(Color colour, int width, bool horizontal)
      {
        Width = width;
        Colour = colour;
        Horizontal = horizontal;
      }

      public Color Colour { get; }
      public int Width { get; }
      public bool Horizontal { get; }
    }

    /// <summary>
    /// A cross described by weights, not coordinates; Left, Width and Right only matter relative to
    /// their sum, as do Top, Height and Bottom.
    /// </summary>
    internal struct FlagCross : IFlagElement
    {
      /// <summary>
      /// Parameters x0, x1, x2 become Left, Width, Right and y0, y1, y2 become Top, Height, Bottom,
      /// in that order.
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

      public Color Colour { get; }
      public int Left { get; }
      public int Width { get; }
      public int Right { get; }
      public int Top { get; }
      public int Height { get; }
      public int Bottom { get; }
    }

    internal partial struct FlagDot : IFlagElement
    {
      /// <summary>
      /// X and Y give the centre and R the radius in canvas units; T is the outline thickness, used
      /// only when the edge colour is not transparent.
      /// </summary>
      public int X { get; }
      public int Y { get; }
      public int R { get; }
      public int T { get; }
      public Color Fill { get; }
      public Color Edge { get; }
    }

    /// <summary>
    /// A filled polygon in absolute canvas coordinates, converted once at construction to
    /// floating-point points.
    /// </summary>
    internal struct FlagShape : IFlagElement
    {
      public FlagShape(Color colour, params int[] coordinates)
      {
        Colour = colour;
        // Coordinates arrive as a flat list of x, y values, as in the S calls above where six
        // integers describe three points.
        V = coordinates.Convert(i => (float)i).ToPointFArray();
      }

      public Color Colour { get; }
      public PointF[] V { get; }
    }

    /// <summary>
    /// Horizontal band helpers: the three-argument form gives weight 1, so bands built with it
    /// split the height equally, and the four-argument form takes an explicit weight.
    /// </summary>
    internal static FlagBand H(int red, int green, int blue) { return new FlagBand(red, green, blue, 1, true); }
    internal static FlagBand H(int red, int green, int blue, int width) { return new FlagBand(red, green, blue, width, true); }
    /// <summary>
    /// Vertical counterparts of the H helpers, splitting the canvas width instead of the height.
    /// </summary>
    internal static FlagBand V(int red, int green, int blue) { return new FlagBand(red, green, blue, 1, false); }
    internal static FlagBand V(int red, int green, int blue, int width) { return new FlagBand(red, green, blue, width, false); }

    /// <summary>
    /// Builds an opaque cross from a colour tuple and the six weights, passed through in the same
    /// order as the FlagCross constructor.
    /// </summary>
    internal static FlagCross C((int r, int g, int b) colour, int left, int width, int right, int top, int height, int bottom) { return new FlagCross(Color.FromArgb(colour.r, colour.g, colour.b, 255), left, width, right, top, height, bottom); }

    /// <summary>
    /// Filled dot: the colour becomes the fill, the edge is left unset and the thickness is zero.
    /// </summary>
    internal static FlagDot D((int r, int g, int b) colour, int x, int y, int radius) { return new FlagDot(x, y, radius, 0, Color.FromArgb(colour.r, colour.g, colour.b, 255), null); }
    /// <summary>
    /// Outlined dot: the colour becomes the edge with the given thickness, and the fill is left
    /// unset.
    /// </summary>
    internal static FlagDot D((int r, int g, int b) colour, int x, int y, int radius, int thickness) { return new FlagDot(x, y, radius, thickness, null, Color.FromArgb(colour.r, colour.g, colour.b, 255)); }
    /// <summary>
    /// Builds an opaque filled polygon from a colour tuple and a flat x, y coordinate list.
    /// </summary>
    internal static FlagShape S((int r, int g, int b) colour, params int[] coordinates) { return new FlagShape(Color.FromArgb(colour.r, colour.g, colour.b, 255), coordinates); }
  }
}
