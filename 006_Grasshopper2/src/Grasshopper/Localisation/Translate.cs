/*
 * Translates English UI text into other languages through the DeepL web API and caches each result
 * per language, in memory and in a text file in the settings folder. The static constructor loads
 * those files once. Translate looks the phrase up by its Hash and calls InvokeServer only on a
 * miss. It then adjusts the reply's ellipses, casing and padding to match the source, and passes
 * it to UpdateCache, which stores it and appends it to the file. TranslateAndAssign wraps
 * Translate and hands the result to the UI thread, and one lock on _table guards both the table
 * and creation of the HTTP client.
 */
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Grasshopper.Diagnostics;

namespace Grasshopper.Localisation
{
    /// <summary>
    /// Provides a multi-lingual text cache and translation services.
    /// </summary>
    public static class Translation
    {
        #region Table
        /// <summary>
        /// The outer key is the target language, the inner key is the Hash of the English source
        /// text, and the value is the translated text. After the static constructor, every read and
        /// write happens under a lock on this same dictionary, which also guards creation of
        /// _client.
        /// </summary>
        static readonly Dictionary<Language, Dictionary<Guid, string>> _table;

        /// <summary>
        /// Fills _table from the cache files before first use. English is skipped because Translate
        /// never looks it up. A language whose file is missing gets no entry here, so UpdateCache
        /// creates its inner table on that language's first translation.
        /// </summary>
        static Translation()
        {
            _table = new Dictionary<Language, Dictionary<Guid, string>>();
            foreach (var lang in SupportedLanguages)
            {
                if (lang == Language.English)
                    continue;

                var file = CacheFile(lang);
                if (!File.Exists(file))
                    continue;

                var dict = new Dictionary<Guid, string>();
                foreach (var line in File.ReadAllLines(file))
                {
                    // Each line is a Guid as 32 hex digits, one separator character, then the
                    // text, matching the lines UpdateCache writes. DecodeWhitespace undoes the
                    // EncodeWhitespace applied when the line was written.
                    var guid = line.Substring(0, 32);
                    var txt = line.Substring(33).DecodeWhitespace();
                    // A line whose first 32 characters do not parse as a Guid is dropped without
                    // notice.
                    if (Guid.TryParse(guid, out var id))
                    {
                        // A duplicate hash in a file keeps the last entry read for that key.
                        dict[id] = txt;
                    }
                }

                _table.Add(lang, dict);
            }
        }

        /// <summary>
        /// The static constructor visits languages in this order; English is listed first but has
        /// no cache file.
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

        /// <summary>
        /// Any value not matched, English included, falls through to the English name;
        /// LanguageNativeName and LanguageCode use the same fallback.
        /// </summary>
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
            }

            return "English";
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
            }

            return "English";
        }

        /// <summary>
        /// Gives the two-letter code that InvokeServer sends as target_lang; unmatched values give
        /// EN.
        /// </summary>
        public static string LanguageCode(Language language)
        {
            switch (language)
            {
                case Language.Dutch: return "NL";
                case Language.Czech: return "CS";
                case Language.Hungarian: return "HU";
                case Language.German: return "DE";
                case Language.French: return "FR";
                case Language.Spanish: return "ES";
                case Language.Italian: return "IT";
                case Language.Greek: return "EL";
                case Language.Korean: return "KO";
                case Language.Japanese: return "JA";
            }

            return "EN";
        }

        /// <summary>
        /// Derives the cache key for a phrase: the SHA-256 digest of its UTF-8 bytes, cut from 32
        /// bytes to its first 16, which is exactly the size of a Guid. Equal strings always give
        /// the same key, but any change in case or whitespace gives a different one, so "Open" and
        /// "open " are cached separately.
        /// </summary>
        public static Guid Hash(string text)
        {
            var h = SHA256.Create();
            h.Initialize();

            var bytes = h.ComputeHash(Encoding.UTF8.GetBytes(text));
            Array.Resize(ref bytes, 16);
            return new Guid(bytes);
        }

        #endregion
        
        #region Cache file

        /// <summary>
        /// Each cache file sits in the settings folder and is named in its language's own script,
        /// so these paths contain non-ASCII characters.
        /// </summary>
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
        /// Maps a language to its cache file path. English and any unlisted value give null, and
        /// for those UpdateCache keeps the entry in memory only.
        /// </summary>
        static string CacheFile(Language language)
        {
            switch (language)
            {
                case Language.French: return FrenchFile;
                case Language.German: return GermanFile;
                case Language.Dutch: return DutchFile;
                case Language.Spanish: return SpanishFile;
                case Language.Italian: return ItalianFile;
                case Language.Greek: return GreekFile;
                case Language.Czech: return CzechFile;
                case Language.Hungarian: return HungarianFile;
                case Language.Japanese: return JapaneseFile;
                case Language.Korean: return KoreanFile;
            }

            return null;
        }

        #endregion

        #region Translate and Assign

        /// <summary>
        /// Translates a phrase and assigns the result to the GUI
        /// </summary>
        public static async Task<bool> TranslateAndAssign(string english, Language targetLanguage, Action<string> assignment)
        {
            var result = await Translate(english, targetLanguage);

            // The language is compared after the await, so if the primary UI language changed
            // while the translation was pending, nothing is assigned and false is returned.
            if (targetLanguage == Settings.PrimaryUiLanguage)
            {
                // Invoke runs the assignment on the UI application's thread, whichever thread this
                // method resumed on.
                Application.Instance.Invoke(delegate
                {
                    assignment(result);
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the input unchanged when it is null or blank, or when the target is English;
        /// otherwise it returns a cached or freshly fetched translation.
        /// </summary>
        public static async Task<string> Translate(string english, Language targetLanguage)
        {
            if (string.IsNullOrWhiteSpace(english))
                return english;
            if (targetLanguage == Language.English)
                return english;

            // The hash does not depend on the target language; the language instead selects which
            // inner table is searched.
            var hash = Hash(english);
            var code = LanguageCode(targetLanguage);
            // The lock covers only the lookup. Two calls that miss at the same moment both go to
            // the server, and UpdateCache keeps whichever result it stores first.
            lock (_table)
            {
                if (_table.TryGetValue(targetLanguage, out var langTable))
                {
                    if (langTable.TryGetValue(hash, out var translation))
                        return translation;
                }
            }

            DeepLAnswer translationResult = await InvokeServer(english, code);

            // An answer with no translations yields null, while a blank first translation below
            // yields the English input.
            if (translationResult.Translations.IsNullOrEmpty())
                return null;

            // Only the first translation is read, since InvokeServer sends a single text.
            var result = translationResult.Translations[0].Text;
            if (string.IsNullOrWhiteSpace(result))
                return english;

            result = result.Replace("...", "…"); // Not really an ellipsis
            result = MatchCasing(english, result);
            result = MatchWhitespace(english, result); // We need to return the padding from the source

            // The adjusted text, not the raw reply, is cached, so later cache hits return it
            // without repeating these steps.
            UpdateCache(targetLanguage, hash, result);
            return result;
        }

        /// <summary>
        /// Replaces the reply's outer whitespace with the source's: the reply is trimmed, then the
        /// English leading run is put in front and the trailing run appended. For "  Save ", the
        /// first non-space is at index 2, giving a two-space prefix; the last non-space is at index
        /// 5, so Substring(6) adds one trailing space.
        /// </summary>
        static string MatchWhitespace(string english, string forrin)
        {
            forrin = forrin.Trim();
            for (int i = 0; i < english.Length; i++)
            {
                if (!Char.IsWhiteSpace(english[i]))
                {
                    if (i > 0)
                        forrin = english.Substring(0, i) + forrin;
                    break;
                }
            }

            for (int i = english.Length - 1; i > 0; i--)
            {
                if (!Char.IsWhiteSpace(english[i]))
                {
                    if (i < english.Length - 1)
                        forrin += english.Substring(i + 1);
                    break;
                }
            }

            return forrin;
        }

        /// <summary>
        /// If all words are started with a capital letter, then so should the output.
        /// </summary>
        static string MatchCasing(string english, string forrin)
        {
            // A word start is any character that follows whitespace or a '\0', and the loop starts
            // at -1 so that text[0] can be tested as a word start. If any word start is a
            // lowercase letter, the reply is returned unchanged; words starting with capitals,
            // digits or symbols leave capitals true. So "Open File" sends the reply through
            // ToWordCase, while "Open file" stops at 'f'.
            var text = new Prose.CharIndexer(english);
            bool capitals = true;
            
            for (int i = -1; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\0' || Char.IsWhiteSpace(c))
                {
                    if (Char.IsLower(text[i + 1]))
                    {
                        capitals = false;
                        break;
                    }
                }
            }

            return capitals ? Prose.ToWordCase(forrin) : forrin;
        }

        #endregion

        #region Cache

        /// <summary>
        /// Adds a translation to memory and, when the language has a cache file, appends one line
        /// to it in the format the static constructor reads. A hash already present returns early,
        /// so the first stored translation of a phrase wins and this process writes no duplicate
        /// line. The append happens inside the lock, so appends from concurrent calls cannot
        /// interleave.
        /// </summary>
        static void UpdateCache(Language language, Guid hash, string result)
        {
            lock (_table)
            {
                if (!_table.TryGetValue(language, out var langTable))
                {
                    langTable = new Dictionary<Guid, string>();
                    _table.Add(language, langTable);
                }
            
                if (langTable.ContainsKey(hash))
                    return;

                langTable.Add(hash, result);

                // {0:N} writes the Guid as 32 hex digits without hyphens, so after the space the
                // text always starts at index 33, where the loader reads it.
                var line = string.Format("{0:N} {1}", hash, result.EncodeWhitespace());
                var file = CacheFile(language);
                if (file != null)
                    File.AppendAllLines(file, new[] { line }, Encoding.UTF8);
            }
        }

        #endregion

        #region DeepL Server

        /// <summary>
        /// Created once by InvokeServer and reused for every request; its authorization header
        /// comes from whichever call created it.
        /// </summary>
        static HttpClient _client;

        /// <summary>
        /// Posts one phrase to the translate endpoint as form data, with English as the source
        /// language and lang as the target, and parses the JSON reply.
        /// </summary>
        static async Task<DeepLAnswer> InvokeServer(string text, string lang, string authKey = null)
        {
            if (authKey == null)
                authKey = "YOUR_DEEPL_AUTH_KEY";
            // Double-checked creation. The unlocked read avoids the lock once the client exists,
            // and the second read inside the lock stops two early callers from each building a
            // client. Headers are set only here, so an authKey passed on a later call has no
            // effect.
            var client = _client;
            if (client == null)
            {
                lock (_table)
                {
                    client = _client;
                    if (client == null)
                    {
                        // A request running past 10 seconds is cancelled by the client and
                        // surfaces as an exception from SendAsync.
                        client = new HttpClient
                        {
                            Timeout = TimeSpan.FromSeconds(10),
                            BaseAddress = new Uri("https://api-free.deepl.com")
                        };

                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("DeepL-Auth-Key", authKey);
                        _client = client;
                    }
                }
            }

            var request = new HttpRequestMessage(HttpMethod.Post, "/v2/translate");
            var data = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("text", text),
                new KeyValuePair<string, string>("source_lang", "EN"),
                new KeyValuePair<string, string>("target_lang", lang),
            };

            request.Content = new FormUrlEncodedContent(data);

            HttpResponseMessage response;
            // Network failures and timeouts are logged and rethrown, so they propagate out of
            // Translate and TranslateAndAssign.
            try
            {
                response = await client.SendAsync(request).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Add(e, $"Translate.{nameof(InvokeServer)}(text, {lang}, key)");
                throw;
            }

            // A non-success status is not logged here; it becomes a plain Exception carrying the
            // status code.
            if (!response.IsSuccessStatusCode)
                throw new Exception($"API request returned {response.StatusCode}");

            string responseData;
            try
            {
                responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Add(e, $"Translate..{nameof(HttpContent.ReadAsStringAsync)}()");
                Logger.Add(e, $"Translate.{nameof(HttpContent.ReadAsStringAsync)}");
                throw;
            }

            // Json.NET matches property names case-insensitively by default, so lowercase JSON
            // names such as translations and text fill DeepLAnswer.Translations and
            // DeepLResult.Text.
            return JsonConvert.DeserializeObject<DeepLAnswer>(responseData);
        }
        #endregion
    }

    /// <summary>
    /// Holds one translated text from the server reply; Translate reads only Text.
    /// </summary>
    class DeepLResult
    {
        public string Text;
    }

    /// <summary>
    /// Root of the deserialized reply; Translate reads only the first element of Translations.
    /// </summary>
    class DeepLAnswer
    {
        public DeepLResult[] Translations;
    }
}
