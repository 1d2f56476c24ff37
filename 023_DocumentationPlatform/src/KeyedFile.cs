using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DocumentationPlatform
{
    /// <summary>
    /// Represents a data file that defines key-value pairs. Instances of this type are immutable, so the
    /// "modifying" methods return a new instance of the <see cref="KeyedFile"/> type with the alterations made.
    /// </summary>
    public sealed class KeyedFile
    {
        /// <summary>
        /// Parallel arrays: the key at an index belongs with the value at the same index, and every
        /// key is stored already cleaned.
        /// </summary>
        private readonly string[] _keys;
        private readonly string[] _vals;

        /// <summary>
        /// Initialises a new instance of the <see cref="KeyedFile"/> class that is empty.
        /// </summary>
        public KeyedFile()
        {
            _keys = new string[0];
            _vals = new string[0];
            Count = 0;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="KeyedFile"/> class with the specified keys and values.
        /// </summary>
        /// <param name="keys">The array of keys to use.</param>
        /// <param name="values">The array of values to use.</param>
        /// <exception cref="ArgumentNullException"><paramref name="keys"/> or <paramref name="values"/> is null.</exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="keys"/> and <paramref name="values"/> have different lengths.-or-
        /// One or more keys in <paramref name="keys"/> only contain whitespace.-or-
        /// <paramref name="keys"/> contains the same key more than once.
        /// </exception>
        public KeyedFile(string[] keys, string[] values)
        {
            // The caller's arrays are kept rather than copied, and the loops below overwrite their
            // elements in place with cleaned keys and empty values.
            _keys = keys ?? throw new ArgumentNullException(nameof(keys));
            _vals = values ?? throw new ArgumentNullException(nameof(values));

            // Count is set before the length check, but an instance is never handed out when that
            // check throws.
            Count = _keys.Length;

            if (_keys.Length != _vals.Length)
            {
                throw new ArgumentException("Key and value arrays must have the same length.");
            }

            // This loop is bounded by the value array, which the check above has already made the
            // same length as the key array.
            for (int i = 0; i < _vals.Length; i++)
            {
                // Keys are cleaned before the duplicate check, so "My-Key" and "mykey" both become
                // "MyKey" and "mykey" and are then rejected as duplicates.
                _keys[i] = CleanKey(_keys[i]);
            }

            // Pairwise comparison is O(n²), so ten keys take 45 comparisons; every later lookup
            // relies on keys being unique.
            for (int i = 1; i < _keys.Length; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    if (DoKeysMatch(_keys[i], _keys[j]))
                    {
                        throw new ArgumentException("The key '" + _keys[i] + "' occurs more than once.");
                    }
                }
            }

            // A null value becomes empty, so the indexers and SaveToFile never see a null value.
            for (int i = 0; i < _vals.Length; i++)
            {
                if (_vals[i] == null)
                {
                    _vals[i] = string.Empty;
                }
            }
        }

        /// <summary>
        /// Removes every character that is not a letter or digit, so "page title" becomes
        /// "pagetitle". Throws if nothing usable is left.
        /// </summary>
        private static string CleanKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Key strings may not be null, empty, or only consist of whitespace.");
            }

            var chars = key.ToCharArray();
            bool skipped = false;
            int j = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                if (IsAllowedChar(chars[i]))
                {
                    chars[j++] = chars[i];
                }
                else
                {
                    skipped = true;
                }
            }
            // When nothing was removed, the original string instance is returned unchanged.
            if (skipped)
            {
                Array.Resize(ref chars, j);
                string cleaned = new string(chars);

                // A key such as "--" passes the whitespace check but has no letters or digits
                // left, so it is rejected here.
                if (cleaned.Length == 0)
                {
                    throw new ArgumentException($"String '{key}' is not a valid key as all its characters are skipped.");
                }

                key = cleaned;
            }

            return key;
        }

        private static bool IsAllowedChar(char c) => char.IsLetterOrDigit(c);

        /// <summary>
        /// Key equality is ordinal and ignores case. Lookups, additions and the duplicate check all
        /// go through this method.
        /// </summary>
        private static bool DoKeysMatch(string a, string b) =>
            string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>Gets the number of key-value-pairs in this file.</summary>
        public int Count { get; }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key of the user string to get.</param>
        /// <returns>The value associated with the specified key, or <see langword="null"/> if <paramref name="key"/> is not found.</returns>
        /// <exception cref="ArgumentException"><paramref name="key"/> is <see langword="null"/>, empty or only whitespace.</exception>
        public string? this[string key]
        {
            get
            {
                // The lookup key is cleaned the same way as stored keys, so "Page Title" finds
                // "PageTitle". An empty or invalid key throws rather than returning null.
                int i = IndexOfKey(CleanKey(key));
                return i < 0 ? null : _vals[i];
            }
        }

        /// <summary>
        /// Gets the value associated with the specified key, and splits that value into a sequence of strings.
        /// </summary>
        /// <param name="key">The key of the user string to get.</param>
        /// <param name="separator">The delimiter to use when splitting.</param>
        /// <returns>
        /// The split subvalues of the value that is associated with the specified key. If the <paramref name="key"/>
        /// is undefined, this method returns an empty sequence.
        /// </returns>
        public string[] this[string key, string separator]
        {
            get
            {
                // Empty segments are dropped, so "a,,b" split on "," gives two entries. An unknown
                // key gives an empty array rather than null.
                string? value = this[key];
                return value == null
                    ? new string[0]
                    : value.Split(new string[1] { separator }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>Gets all the keys contained in this file.</summary>
        public IEnumerable<string> Keys
        {
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    yield return _keys[i];
                }
            }
        }

        /// <summary>Gets a collection of all key-value-pairs defined in this file in order.</summary>
        public IEnumerable<KeyValuePair<string, string>> Pairs
        {
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    yield return new KeyValuePair<string, string>(_keys[i], _vals[i]);
                }
            }
        }

        /// <summary>Determines whether the specified key is defined in this instance.</summary>
        /// <param name="key">The key to locate in this instance.</param>
        /// <returns><see langword="true"/> if the key is defined; otherwise, <see langword="false"/>.</returns>
        public bool HasKey(string key) => IndexOfKey(CleanKey(key)) >= 0;

        private int IndexOfKey(string key)
        {
            for (int i = 0; i < Count; i++)
            {
                if (DoKeysMatch(_keys[i], key))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="KeyedFile"/> type that ia a copy of this file,
        /// but with the specified key and value added.
        /// </summary>
        /// <param name="key">The key of the pair to add to the new file.</param>
        /// <param name="value">The value of the pair to add to the new file.</param>
        /// <returns>The new <see cref="KeyedFile"/> instance.</returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="key"/> is <see langword="null"/>, empty or only whitespace.-or-
        /// This instance already defines a value for the specified key.
        /// </exception>
        public KeyedFile AddPair(string key, string value)
        {
            key = CleanKey(key);

            // Matching ignores case, so adding "title" when "Title" already exists throws.
            // AddOrOverwritePair removes the old pair first to avoid this.
            if (IndexOfKey(key) >= 0)
            {
                throw new ArgumentException("The key '" + key + "' is already defined in this file.");
            }

            var newKeys = new string[Count + 1];
            var newVals = new string[Count + 1];

            Array.Copy(_keys, newKeys, Count);
            Array.Copy(_vals, newVals, Count);

            newKeys[Count] = key;
            newVals[Count] = value;

            // New pairs go at the end, so the existing order is kept in Pairs and in saved files.
            return new KeyedFile(newKeys, newVals);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="KeyedFile"/> type that ia a copy of this file, but with
        /// a new value for the specified key.
        /// </summary>
        /// <param name="key">The key of the user string to replace or add.</param>
        /// <param name="value">
        /// The new value for the specified key. This may be <see langword="null"/>, in which case an
        /// empty value is stored.
        /// </param>
        /// <returns>The new <see cref="KeyedFile"/> instance.</returns>
        /// <exception cref="ArgumentException"><paramref name="key"/> is <see langword="null"/>, empty or only whitespace.</exception>
        public KeyedFile AddOrOverwritePair(string key, string value) =>
            RemovePair(key).AddPair(key, value);

        /// <summary>
        /// Creates a new instance of the <see cref="KeyedFile"/> type that ia a copy of this file, but without
        /// the definition of the specified key.
        /// </summary>
        /// <param name="key">The key of the user string to replace or remove.</param>
        /// <returns>The new <see cref="KeyedFile"/> instance.</returns>
        /// <exception cref="ArgumentException"><paramref name="key"/> is <see langword="null"/>, empty or only whitespace.</exception>
        public KeyedFile RemovePair(string key)
        {
            key = CleanKey(key);

            int i = IndexOfKey(key);
            if (i < 0)
            {
                // When the key is absent, the same instance is returned; this is allowed because
                // instances are immutable.
                return this;
            }

            var newKeys = new string[Count - 1];
            var newVals = new string[Count - 1];

            Array.Copy(_keys, newKeys, i);
            Array.Copy(_vals, newVals, i);

            // Copies the tail after index i. For example, with Count 5 and i 1, three elements
            // from index 2 go to index 1.
            Array.Copy(_keys, i + 1, newKeys, i, Count - i - 1);
            Array.Copy(_vals, i + 1, newVals, i, Count - i - 1);

            return new KeyedFile(newKeys, newVals);
        }

        /// <summary>
        /// Stores the key-value pairs in this file in the specified file as UTF-8 text.
        /// </summary>
        /// <param name="path">The file to create or overwrite with the contents.</param>
        /// <exception cref="ArgumentNullException">path is null.</exception>
        /// <exception cref="DirectoryNotFoundException">The file could not be created because the containing directory does not exist.</exception>
        /// <exception cref="IOException">An I/O error occurred while opening the file.</exception>
        public void SaveToFile(string path)
        {
            var b = new StringBuilder();
            for (int i = 0; i < Count; i++)
            {
                // Keys are only letters and digits, so they never contain a colon and need no
                // escaping.
                string left = _keys[i] + ": ";
                // Values are trimmed before saving, and LoadFromFile trims them again, so leading
                // and trailing whitespace is not kept across a round trip.
                string right = Escape(_vals[i].Trim());
                b.Append(left);
                b.Append(right);
                // Pairs are separated by a blank line. The loader ignores it because the trailing
                // value is trimmed after unescaping.
                if (i < Count - 1)
                {
                    b.AppendLine();
                    b.AppendLine();
                }
            }
            // The text is composed to Unicode form C, matching the line normalisation done when
            // loading.
            File.WriteAllText(path, b.ToString().Normalize(NormalizationForm.FormC));
        }

        /// <summary>
        /// Reads the specified file into a new instance of the <see cref="KeyedFile"/> type.
        /// </summary>
        /// <param name="path">The file to read the definitions from.</param>
        /// <returns>The newly created and filled <see cref="KeyedFile"/> instance.</returns>
        /// <exception cref="ArgumentNullException">path is null.</exception>
        /// <exception cref="ArgumentException">path is a zero-length string, contains only white space, or contains one or more invalid characters as defined by InvalidPathChars.</exception>
        /// <exception cref="PathTooLongException">The specified path, file name, or both exceed the system-defined maximum length. For example, on Windows-based platforms, paths must be less than 248 characters, and file names must be less than 260 characters.</exception>
        /// <exception cref="DirectoryNotFoundException">The specified path is invalid, such as being on an unmapped drive.</exception>
        /// <exception cref="FileNotFoundException">The file that is specified in path was not found.</exception>
        /// <exception cref="InvalidDataException">Lines in the specified file cannot start with a colon.</exception>
        public static KeyedFile LoadFromFile(string path)
        {
            // Every pair starts on a line with an unescaped colon. Following lines without one are
            // continuation lines of the current value.
            string[] lines = File.ReadAllLines(path);
            var keys = new List<string>();
            var vals = new List<string>();
            string currentKey = string.Empty;
            string currentVal = string.Empty;

            foreach (string line in lines)
            {
                // Comment detection happens before normalisation. An escaped "\#" starts with a
                // backslash, so escaped value lines are not taken as comments.
                if (IsComment(line)) continue;
                var composedLine = line.Normalize(NormalizationForm.FormC);
                if (IsPairEntry(composedLine, out string newKey, out string restOfLine))
                {
                    // The first pair has nothing before it to flush. Non-comment lines before any
                    // key are gathered but then discarded when the first key arrives.
                    if (!string.IsNullOrEmpty(currentKey))
                    {
                        keys.Add(currentKey);
                        // Unescaping happens before trimming, so an escaped "\t" at either end
                        // becomes a tab and is then removed by Trim.
                        vals.Add(Unescape(currentVal).Trim());
                    }
                    currentKey = newKey;
                    currentVal = restOfLine + Environment.NewLine;
                }
                else currentVal += composedLine + Environment.NewLine;
            }

            // Flushes the last pair, which no following key line triggers.
            if (!string.IsNullOrEmpty(currentKey))
            {
                keys.Add(currentKey);
                vals.Add(Unescape(currentVal).Trim());
            }

            return new KeyedFile(keys.ToArray(), vals.ToArray());
        }

        private static bool IsComment(string line)
        {
            for (int i = 0; i < line.Length; i++)
            {
                if (!char.IsWhiteSpace(line[i]))
                {
                    // Only the first non-whitespace character decides, so "  # note" is a comment
                    // and "a # b" is not.
                    return line[i] == '#';
                }
            }
            return false;
        }

        private static bool IsPairEntry(string line, out string key, out string value)
        {
            key = null!;
            value = null!;

            // Only the first colon is examined. If it is escaped, the whole line is a continuation
            // even when a later colon is not escaped.
            int i = line.IndexOf(':');
            if (i < 0)
            {
                return false;
            }
            if (i == 0)
            {
                // A leading colon would leave an empty key, so the whole file is rejected instead
                // of the line being skipped.
                throw new InvalidDataException("Lines in documentation files cannot start with a colon.");
            }
            if (line[i - 1] == '\\') // "\:" denotes that the colon belongs to the value
            {
                return false;
            }

            // Cleaning also strips spaces, so "Page Title: x" gives the key "PageTitle". A key
            // made only of symbols throws ArgumentException here.
            key = CleanKey(line.Substring(0, i));
            value = line.Substring(i + 1).Trim(' ');
            return true;
        }

        private static readonly Dictionary<char, string> _escape = new Dictionary<char, string>()
        {
            { '\\', "\\\\" },
            { '\t', "\\t" },
            { ':', "\\:" },
            { '#', "\\#" },
        };

        /// <summary>
        /// Backslash must be escaped so that Unescape can tell "\:" written out from a literal
        /// backslash followed by a colon.
        /// </summary>
        public static string Escape(string text)
        {
            var sb = new StringBuilder(text.Length);
            bool escaped = false;
            foreach (char c in text)
            {
                if (_escape.TryGetValue(c, out var n))
                {
                    escaped = true;
                    sb.Append(n);
                }
                else
                {
                    sb.Append(c);
                }
            }

            // When no character needed escaping, the input instance itself is returned and no new
            // string is made.
            return escaped ? sb.ToString() : text;
        }

        public static string Unescape(string text)
        {
            var sb = new StringBuilder(text.Length);
            bool escaped = false;
            foreach (char c in text)
            {
                if (escaped)
                {
                    escaped = false;
                    // Only "t" has a special meaning. Any other escaped character, including a
                    // colon, "#" or a backslash, is kept as that character.
                    if (c == 't')
                    {
                        sb.Append('\t');
                        continue;
                    }
                    sb.Append(c);
                }
                else if (c == '\\')
                {
                    escaped = true;
                }
                else
                {
                    sb.Append(c);
                }
            }
            // A trailing lone backslash is kept as a backslash rather than dropped.
            if (escaped)
            {
                sb.Append('\\');
            }

            return sb.ToString();
        }
    }
}
