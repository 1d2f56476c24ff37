/*
 * Translates English UI text into other languages through the DeepL web API and keeps every
 * translation in a per-language table keyed by a hash of the English source. The static
 * constructor fills that table from cache files in the settings folder. Translate checks the table
 * first, then calls InvokeServer. It adjusts the reply's casing and outer whitespace to match the
 * English, then UpdateCache stores it and appends it to the language's cache file. The table lock
 * guards both the dictionaries and the lazy creation of the shared HttpClient.
 */
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

using Eto.Forms;

using static System.Math;

namespace Grasshopper2.Localisation
{
  public static class Translation
  {
    /// <summary>
    /// Outer key is the target language; inner key is Hash of the English text. Every access after
    /// static construction happens inside lock (_table).
    /// </summary>
    static readonly Dictionary<Language, Dictionary<Guid, string>> _table;
    /// <summary>
    /// Created on first use in InvokeServer and reused afterwards; its timeout and auth header are
    /// fixed when it is built.
    /// </summary>
    static HttpClient _client;

    /// <summary>
    /// An iterator, so each enumeration yields the same eleven languages again; the static
    /// constructor loops over it to find cache files.
    /// </summary>
    public static IEnumerable<Language> SupportedLanguages
    {
      get
      {
        yield return Language.English;
        yield return Language.Dutch;
        yield return Language.German;
        yield return Language.French;
        yield return Language.Spanish;
        yield return Language.Italian;
        yield return Language.Czech;
        yield return Language.Hungarian;
        yield return Language.Greek;
        yield return Language.Japanese;
        yield return Language.Korean;
      }
    }

    public static string LanguageEnglishName(Language language)
    {
      switch (language)
      {
        case Language.Dutch: return "Dutch";
        case Language.Czech: return "Czech";
        case Language.Greek: return "Greek";
        case Language.German: return "German";
        case Language.French: return "French";
        case Language.Korean: return "Korean";
        case Language.Spanish: return "Spanish";
        case Language.Italian: return "Italian";
        case Language.Japanese: return "Japanese";
        case Language.Hungarian: return "Hungarian";
        default: return "English";
      }
    }
    public static string LanguageNativeName(Language language)
    {
      switch (language)
      {
        case Language.Dutch: return "Nederlands";
        case Language.Czech: return "Čeština";
        case Language.Greek: return "ελληνικά";
        case Language.German: return "Deutsch";
        case Language.French: return "Français";
        case Language.Spanish: return "Español";
        case Language.Italian: return "Italiano";
        case Language.Korean: return "한글";
        case Language.Japanese: return "日本語";
        case Language.Hungarian: return "Magyarra";
        default: return "English";
      }
    }
    /// <summary>
    /// Two-letter codes sent as target_lang to the server; English and any value not listed fall
    /// through to "EN".
    /// </summary>
    public static string LanguageCode(Language language)
    {
      switch (language)
      {
        case Language.Dutch:          return "NL";
        case Language.Czech:          return "CS";
        case Language.Hungarian:      return "HU";

        case Language.German:         return "DE";
        case Language.French:         return "FR";
        
        case Language.Spanish:        return "ES";
        case Language.Italian:        return "IT";
        
        case Language.Greek:          return "EL";

        case Language.Korean:         return "KO";
        case Language.Japanese:       return "JA";

        default:
          return "EN";
      }
    }

    /// <summary>
    /// Loads each non-English language whose cache file exists; a language without a file gets no
    /// table entry until UpdateCache adds one.
    /// </summary>
    static Translation()
    {
      _table = new Dictionary<Language, Dictionary<Guid, string>>();

      foreach (var language in SupportedLanguages)
      {
        if (language == Language.English)
          continue;

        var cache = CacheFile(language);
        if (!File.Exists(cache))
          continue;

        var cached = new Dictionary<Guid, string>();
        var lines = File.ReadAllLines(cache);
        foreach (var line in lines)
        {
          // Cache lines are written as the 32 hex digits of the Guid "N" format, one space, then
          // the encoded text, so the text starts at index 33.
          var tag  = line.Substring(0, 32);
          var word = line.Substring(33).DecodeWhitespace(WhitespaceType.All);

          // Lines whose tag does not parse as a Guid are skipped. A repeated tag keeps the last
          // entry read.
          if (Guid.TryParse(tag, out var hash))
            cached[hash] = word;
        }

        _table.Add(language, cached);
      }
    }

    /// <summary>
    /// Hashes the UTF-8 bytes with SHA-256 and keeps the first 16 of the 32 bytes, which is exactly
    /// what the Guid constructor needs; equal English strings always map to the same key.
    /// </summary>
    public static Guid Hash(string text)
    {
      using (var hasher = System.Security.Cryptography.SHA256.Create())
      {
        var bytes = hasher.ComputeHash(Encoding.UTF8.GetBytes(text));
        Array.Resize(ref bytes, 16);

        return new Guid(bytes);
      }
    }

    static string FrenchFile => Folders.SettingsFolder + "Français.txt";
    static string GermanFile => Folders.SettingsFolder + "Deutsch.txt";
    static string DutchFile => Folders.SettingsFolder + "Nederlands.txt";
    static string SpanishFile => Folders.SettingsFolder + "Español.txt";
    static string ItalianFile => Folders.SettingsFolder + "Italiano.txt";
    static string GreekFile => Folders.SettingsFolder + "ελληνικά.txt";
    static string CzechFile => Folders.SettingsFolder + "Česky.txt";
    static string HungarianFile => Folders.SettingsFolder + "Magyarra.txt";
    static string JapaneseFile => Folders.SettingsFolder + "日本語.txt";
    static string KoreanFile => Folders.SettingsFolder + "한글.txt";
    /// <summary>
    /// Returns null for English or any language without a file, and UpdateCache then keeps the
    /// entry in memory only.
    /// </summary>
    static string CacheFile(Language language)
    {
      switch (language)
      {
        case Language.French:   return FrenchFile;
        case Language.German:   return GermanFile;
        case Language.Dutch:    return DutchFile;

        case Language.Spanish:  return SpanishFile;
        case Language.Italian:  return ItalianFile;

        case Language.Greek:    return GreekFile;
        case Language.Czech:    return CzechFile;
        case Language.Hungarian:return HungarianFile;

        case Language.Japanese: return JapaneseFile;
        case Language.Korean:   return KoreanFile;
      }

      return null;
    }

    /// <summary>
    /// The assignment runs through the Eto application's Invoke, and only if the target still
    /// equals the primary UI language when the translation arrives; the return value says whether
    /// it ran.
    /// </summary>
    public static async Task<bool> TranslateAndAssign(string english, Language targetLanguage, Action<string> assignment)
    {
      string text = await Translate(english, targetLanguage);

      if (targetLanguage == Settings.PrimaryUiLanguage)
      {
        Application.Instance.Invoke(() => assignment(text));
        return true;
      }

      else
        return false;
    }

    public static async Task<string> Translate(string english, Language targetLanguage)
    {
      // Blank input and English targets never hit the cache or the network.
      if (string.IsNullOrWhiteSpace(english) || targetLanguage == Language.English)
        return english;

      var hash = Hash(english);
      var lang = LanguageCode(targetLanguage);

      // The lock is released before the await below, so two callers missing on the same text can
      // both query the server; UpdateCache then keeps only the first result.
      lock (_table)
      {
        if
        (
          _table.TryGetValue(targetLanguage, out var cached) &&
          cached.TryGetValue(hash, out var text)
        )
        {
          return text;
        }
      }
      
      var answer = await InvokeServer(english, lang);
      // A reply with no translations returns null and is not cached, whereas a blank translation
      // returns the English text, also uncached.
      if (answer.Translations.IsNullOrEmpty())
        return null;

      var result = answer.Translations[0].Text;
      if (string.IsNullOrWhiteSpace(result))
        return english;

      // Three ASCII dots become a single ellipsis character before casing and whitespace are
      // adjusted.
      result = result.Replace("...", "…");
      // Find equivalent things we can dance around APIs for.
      // For instance, it appears that the casing-tolerant version of Translate will
      // *translate* word-cased strings correctly, but it also loses the word-casing.
      // And wow do we *love* word casing.
      // Additional things include paying attention to things like missing/excess whitespace
      // endings, and things like that.

      result = MatchCasing(english, result);
      // Casing is matched before whitespace, so ToWordCase works on the trimmed-or-not server text
      // and the English padding is added afterwards.
      result = MatchWhitespace(english, result);

      UpdateCache(targetLanguage, hash, result);

      return result;
    }

    /// <summary>
    /// Trims the translation, then copies the English leading and trailing whitespace onto it.
    /// Example: English "  Open " and reply " Ouvrir" give "Ouvrir", then the first non-space at
    /// index 2 prefixes "  ", and the last non-space at index 5 appends the single trailing space,
    /// giving "  Ouvrir ".
    /// </summary>
    static string MatchWhitespace(string english, string forrin)
    {
      forrin = forrin.Trim();
      for (int i = 0; i < english.Length; i++)
      {
        if (!char.IsWhiteSpace(english[i]))
        {
          if (i > 0)
            forrin = english.Substring(0, i) + forrin;

          break;
        }
      }

      for (int i = english.Length - 1; i > 0; i--)
      {
        if (!char.IsWhiteSpace(english[i]))
        {
          if(i < english.Length - 1)
            forrin += english.Substring(i + 1);

          break;
        }
      }

      return forrin;
    }
    /// <summary>
    /// The English counts as word-cased unless some character that follows whitespace, or starts
    /// the text, is lower case. Example: "Open File" stays word-cased and the translation goes
    /// through Prose.ToWordCase; "Open file" fails at 'f' and the translation is returned
    /// unchanged.
    /// </summary>
    static string MatchCasing(string english, string forrin)
    {
      var text = new Prose.CharIndexer(english);

      bool wordCased = true;
      // Starting at -1 treats the position before the first character as a boundary, so the first
      // letter is tested like any other word start.
      for (int i = -1; i < text.Length; i++)
      {
        char c = text[i];
        if (c == default || char.IsWhiteSpace(c))
        {
          if (char.IsLower(text[i + 1]))
          {
            wordCased = false;
            break;
          }
        }
      }

      if (wordCased)
        return Prose.ToWordCase(forrin);

      else
        return forrin;
    }

    static void UpdateCache(Language language, Guid hash, string result)
    {
      lock (_table)
      {
        if (!_table.TryGetValue(language, out var cache))
        {
          cache = new Dictionary<Guid, string>();
          _table.Add(language, cache);
        }

        // An existing entry wins, so the cache file gets at most one line per hash from this
        // process.
        if (cache.ContainsKey(hash))
          return;

        cache.Add(hash, result);

        // Whitespace in the text is encoded so that the entry stays on one line, and the
        // constructor decodes it again.
        var line = $"{hash:N} {result.EncodeWhitespace(WhitespaceType.All)}";

        var file = CacheFile(language);
        if (file != null)
          File.AppendAllLines(file, new[] { line }, Encoding.UTF8);
      }
    }

    /// <summary>
    /// Posts one form-encoded request with English as the source language and deserializes the JSON
    /// reply. Transport errors are logged and rethrown, and a non-success status throws, so callers
    /// of Translate see these as faulted tasks.
    /// </summary>
    static async Task<DeepLAnswer> InvokeServer(string text, string lang, string authKey = null)
    {
      if(authKey == null)
        authKey = @"YOUR-DEEPL-AUTH-KEY";

      var client = _client;
      if (client == null)
      {
        // A double-checked creation that reuses the table lock, so concurrent first calls still
        // build only one client.
        lock (_table)
        {
          client = _client;
          if (client == null)
          {
            client = new HttpClient
            {
              Timeout = TimeSpan.FromSeconds(10),
              BaseAddress = new Uri(@"https://api-free.deepl.com"),
            };

            // The key is read only here, so an authKey passed on a later call has no effect once
            // the client exists.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("DeepL-Auth-Key", authKey);
            _client = client;
          }
        }
      }


      var request = new HttpRequestMessage(HttpMethod.Post, "/v2/translate");
      var parameters = new List<KeyValuePair<string, string>>
      {
          new KeyValuePair<string, string>("text",        text),
          new KeyValuePair<string, string>("source_lang", @"EN"),
          new KeyValuePair<string, string>("target_lang", lang),
      };

      request.Content = new FormUrlEncodedContent(parameters);


      HttpResponseMessage response;
      try
      {
        response = await client.SendAsync(request).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"Translate.{nameof(InvokeServer)}({nameof(text)}, {lang}, key)");
        throw;
      }

      if (!response.IsSuccessStatusCode)
        throw new Exception($"API request returned {response.StatusCode}");


      string result;
      try
      {
        result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, @"Translate..ReadAsStringAsync()");
        Logger.Add(ex, $"Translate.{nameof(response.Content.ReadAsStringAsync)}");
        throw;
      }

      // Newtonsoft matches JSON names to the Translations and Text fields without regard to case.
      return JsonConvert.DeserializeObject<DeepLAnswer>(result);
    }
  }

  internal class DeepLResult
  {
    public string Text;
  }
  internal class DeepLAnswer
  {
    public DeepLResult[] Translations;
  }
}
