/*
 * Holds one string per legacy locale and resolves lookups with a fallback to English (US). Entries
 * are only added, never replaced, and enumeration exposes the raw locale-text pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Toolbars.IO.Legacy
{
    /// <summary>String based on a cultures</summary>
    internal record LegacyLocaleText : IEnumerable<KeyValuePair<LegacyLocale, string>>
    {
        private Dictionary<LegacyLocale, String> Texts { get; set; }

        /// <summary>
        /// When the requested locale is missing, falls back to the English_US text, then to an
        /// empty string.
        /// </summary>
        public String GetText(LegacyLocale locale = LegacyLocale.English_US)
        {
            if (Texts.TryGetValue(locale, out var text))
                return text;
            if (Texts.TryGetValue(LegacyLocale.English_US, out var textEng))
                return textEng;
            return string.Empty;
        }

        /// <summary>
        /// An existing locale is kept, and the call returns false instead of overwriting it.
        /// </summary>
        public Boolean TryAddLocale(LegacyLocale locale, String value)
        {
            if (Texts.ContainsKey(locale))
                return false;
            Texts.Add(locale, value);
            return true;
        }

        /// <summary>
        /// With no English_US entry, the first stored value is used, which depends on dictionary
        /// order.
        /// </summary>
        public override string ToString()
        {
            if (Texts.TryGetValue(LegacyLocale.English_US, out var textEng))
                return textEng;
            if (Texts.Count > 0)
                return Texts.Values.FirstOrDefault() ?? string.Empty;
            return "Empty";
        }

        /// <summary>
        /// Each access returns a new, separate instance, so defaults never share entries.
        /// </summary>
        public static LegacyLocaleText Default => new();

        public LegacyLocaleText()
        {
            Texts = new Dictionary<LegacyLocale, string>();
        }

        public IEnumerator<KeyValuePair<LegacyLocale, string>> GetEnumerator()
        => Texts.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => (IEnumerator)Texts.GetEnumerator();

        public Boolean IsEmpty() => Texts.Count == 0;
    }
}
