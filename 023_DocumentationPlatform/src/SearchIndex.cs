using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DocumentationPlatform
{
    /// <summary>
    /// The in-memory inverted index behind <see cref="SearchEngine"/>: every
    /// word of every document with its (document x field) frequency, i.e. the
    /// (document, field) => frequency map of the concordance. It is built
    /// from the database for a given database version.
    /// </summary>
    internal sealed class SearchIndex
    {
        /// <summary>
        /// Indexing fields per document (title, keywords & body)
        /// </summary>
        public const int FieldCount = 3;

        /// <summary>
        /// No. kinds of content ("specs", "topics" & "terms")
        /// </summary>
        public const int KindCount = 3;

        /// <summary>
        /// Matches a markdown link target "](...)" or any HTML tag; a match is replaced with "] ",
        /// so the link label stays and nearby words do not run together.
        /// </summary>
        private static readonly Regex Markup = new Regex(@"\]\([^)]*\)|<[^>]+>", RegexOptions.Compiled);

        private readonly Dictionary<string, IndexedWord> _words;
        private readonly string[] _vocabulary;
        private readonly IndexedDocument[] _documents;

        /// <summary>
        /// Average document length of every (kind, field) bucket, used by
        /// the BM25 normalisation
        /// </summary>
        private readonly double[] _averageLengths;

        /// <summary>
        /// Glossary side: every word form (basic term or one of its alternate
        /// forms) mapped to the other forms of the same entry - the companions
        /// a query can expand to
        /// </summary>
        private readonly Dictionary<string, string[]> _glossaryForms;

        #region Constructors

        private SearchIndex(int version,
            Dictionary<string, IndexedWord> words,
            IndexedDocument[] documents,
            double[] averageLengths,
            Dictionary<string, string[]> glossaryForms)
        {
            Version = version;
            _words = words;
            _documents = documents;
            _averageLengths = averageLengths;
            _glossaryForms = glossaryForms;
            // The vocabulary is sorted ordinally, which binary search in WordsStartingWith and the
            // comparer it uses depend on.
            _vocabulary = words.Keys.ToArray();
            Array.Sort(_vocabulary, StringComparer.Ordinal);
        }

        #region Building

        public static SearchIndex Build(Database database, int version)
        {
            // Documents are numbered in this order, terms first, then specs, then topics, and a
            // document number is its position in the documents array.
            IEnumerable<Content> contents = database.Terms.Cast<Content>()
                .Concat(database.Specs)
                .Concat(database.Topics);

            Dictionary<string, List<Frequency>> concordance =
                new Dictionary<string, List<Frequency>>(StringComparer.Ordinal);
            List<IndexedDocument> reported = new List<IndexedDocument>();

            // field lengths for BM25 normalisation: total and count per
            // (kind, field) for the average length
            int slots = SearchIndex.KindCount * SearchIndex.FieldCount;
            double[] lengthTotals = new double[slots];
            int[] lengthCounts = new int[slots];

            string[] texts = new string[SearchIndex.FieldCount];
            Dictionary<string, int> frequencies =
                new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (Content content in contents)
            {
                // Content of any other kind is skipped without taking a document number.
                if (!FieldTexts(content, texts, out ContentKind kind))
                    continue;

                // A document keeps its number even if all of its fields are empty, because it is
                // added to the list either way.
                int number = reported.Count;
                int[] lengths = new int[SearchIndex.FieldCount];
                for (int field = 0; field < SearchIndex.FieldCount; field++)
                {
                    string text = texts[field];
                    if (string.IsNullOrWhiteSpace(text))
                        continue;

                    // aggregate the frequencies of every word in the field so
                    // that a word repeated within the field is still one (word,
                    // document, field) frequency rather than several
                    frequencies.Clear();
                    foreach (string word in Words(text))
                    {
                        lengths[field]++;
                        frequencies.TryGetValue(word,
                            out int previous);
                        frequencies[word] = previous + 1;
                    }
                    // A field without any word does not count toward the average length of its
                    // kind and field bucket.
                    if (lengths[field] == 0)
                        continue;

                    int slot = Slot(kind, field);
                    lengthTotals[slot] += lengths[field];
                    lengthCounts[slot]++;

                    foreach (KeyValuePair<string, int> kv in frequencies)
                    {
                        if (!concordance.TryGetValue(kv.Key, out List<Frequency> occurrences))
                        {
                            occurrences = new List<Frequency>();
                            concordance.Add(kv.Key, occurrences);
                        }
                        // Each word's occurrences come in document order, grouped by document,
                        // which the document-frequency count below relies on.
                        occurrences.Add(new Frequency(number, (SearchField)field, kv.Value));
                    }
                }

                // the verbatim haystack only serves the exact phrase filter,
                // which matches literally: case folded
                string haystack = string.Join("\n", texts.Where(t => !string.IsNullOrWhiteSpace(t)))
                    .ToUpperInvariant();

                reported.Add(new IndexedDocument(content, kind, lengths, haystack));
            }

            double[] averageLengths = new double[SearchIndex.KindCount * SearchIndex.FieldCount];
            for (int slot = 0; slot < averageLengths.Length; slot++)
                averageLengths[slot] = lengthCounts[slot] == 0
                    ? 1 : lengthTotals[slot] / lengthCounts[slot];

            // concordance -> packed index: consecutive occurrences of the same
            // document count as one document frequency
            Dictionary<string, IndexedWord> words =
                new Dictionary<string, IndexedWord>(concordance.Count, StringComparer.Ordinal);
            foreach (KeyValuePair<string, List<Frequency>> kv in concordance)
            {
                Frequency[] occurrences = kv.Value.ToArray();
                int docs = 0;
                // Only a change of document counts, so a word found in the title and body of
                // document 4 and the body of document 7 has docs = 2.
                for (int i = 0; i < occurrences.Length; i++)
                    if (i == 0 || occurrences[i].Document != occurrences[i - 1].Document)
                        docs++;
                words.Add(kv.Key, new IndexedWord(occurrences, docs));
            }

            return new SearchIndex(version, words, reported.ToArray(), averageLengths,
                GlossaryForms(database));
        }

        /// <summary>
        /// Collects the forms of every glossary entry a query can expand to:
        /// each entry contributes its basic word and its alternate forms, so
        /// every form reaches the other forms of the same entry through
        /// query-side expansion
        /// </summary>
        private static Dictionary<string, string[]> GlossaryForms(Database database)
        {
            Dictionary<string, HashSet<string>> sets =
                new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);

            foreach (Term term in database.Terms)
            {
                // only entries with at least two distinct single-word forms
                // participate; phrase forms are skipped
                HashSet<string> entry = new HashSet<string>(StringComparer.Ordinal);
                // A form is only used if it breaks into exactly one word, so phrases and forms
                // such as "e-mail" that break into two are ignored.
                foreach (string form in new[] { term.Word }.Concat(
                    term.AlternateForms))
                {
                    string[] words = Words(form).ToArray();
                    if (words.Length == 1)
                        entry.Add(words[0]);
                }

                if (entry.Count < 2)
                    continue;

                foreach (string stem in entry)
                {
                    if (!sets.TryGetValue(stem, out HashSet<string> others))
                    {
                        others = new HashSet<string>(StringComparer.Ordinal);
                        sets.Add(stem, others);
                    }
                    // A word form found in several entries collects the companions from all of
                    // them, and never lists itself.
                    others.UnionWith(entry);
                    others.Remove(stem);
                }
            }

            Dictionary<string, string[]> sealed_ =
                new Dictionary<string, string[]>(sets.Count, StringComparer.Ordinal);
            foreach (KeyValuePair<string, HashSet<string>> kv in sets)
                sealed_.Add(kv.Key, kv.Value.ToArray());
            return sealed_;
        }

        /// <summary>
        /// Title, keyword and body texts of a content object. Topic bodies
        /// leave out the table rows that carry spec references
        /// </summary>
        private static bool FieldTexts(Content content, string[] texts, out ContentKind kind)
        {
            // The buffer is reused for every document, so it is cleared first; terms leave the
            // keyword slot null.
            Array.Clear(texts, 0, texts.Length);
            kind = ContentKind.Term;
            switch (content)
            {
                case Spec spec:
                    kind = ContentKind.Spec;
                    texts[0] = spec.Name;
                    texts[1] = Join(spec.Keywords);
                    texts[2] = spec.ContentSimple + "\n" + spec.ContentAdvanced;
                    return true;
                case Topic topic:
                    kind = ContentKind.Topic;
                    texts[0] = topic.Title;
                    texts[1] = Join(topic.Keywords);
                    texts[2] = WithoutReferenceRows(
                        topic.ContentSimple + "\n" +
                        topic.ContentAdvanced);
                    return true;
                case Term term:
                    kind = ContentKind.Term;
                    texts[0] = term.Word;
                    texts[2] = term.Definition;
                    return true;
            }
            return false;
        }

        private static string Join(Strings strings)
        {
            if (strings == null || strings.Count == 0)
                return null;
            return string.Join("\n", strings.Values);
        }

        /// <summary>
        /// Reference syntax stays out of the body text: a spec link reads
        /// "spec://...", i.e. its tokens would match every literal "spec"
        /// search. Hence a table row is stripped when it carries a spec link
        /// (plain or escaped); other lines stay searchable
        /// </summary>
        private static string WithoutReferenceRows(string text)
        {
            // This is a quick exit: text that never contains "spec" has nothing to strip.
            if (string.IsNullOrEmpty(text) ||
                text.IndexOf("spec", StringComparison.Ordinal) < 0)
                return text;

            StringBuilder builder = new StringBuilder(text.Length);
            foreach (string line in text.Split('\n'))
            {
                // Only table rows that hold a spec link are dropped; a spec link in ordinary prose
                // stays in the text.
                bool row = line.TrimStart().StartsWith("|", StringComparison.Ordinal);
                // spec link, plain or escaped
                bool reference = line.IndexOf("spec://", StringComparison.Ordinal) >= 0 ||
                    line.IndexOf("spec\\://", StringComparison.Ordinal) >= 0;
                row = row && reference;
                if (!row)
                    builder.Append(line).Append('\n');
            }
            // Every kept line gets a '\n', so the result always ends with a newline.
            return builder.ToString();
        }
        #endregion
        #endregion
        #region Lookup

        /// <summary>
        /// Monotonic version of the data the index was built from
        /// </summary>
        public int Version { get; }

        /// <summary>
        /// Number of indexed documents
        /// </summary>
        public int DocumentCount => _documents.Length;

        /// <summary>
        /// Indexed document of a position
        /// </summary>
        public IndexedDocument Document(int index) =>
            _documents[index];

        /// <summary>
        /// Average document length of a (kind, field) bucket, used by the
        /// BM25 normalisation
        /// </summary>
        public double AverageLength(ContentKind kind, SearchField field) =>
            _averageLengths[Slot(kind, (int)field)];

        /// <summary>
        /// Buckets are laid out kind by kind: slot = kind * 3 + field. With Spec at enum value 1,
        /// the body field 2 would be slot 5; this relies on the ContentKind values running from 0
        /// to 2.
        /// </summary>
        private static int Slot(ContentKind kind, int field) =>
            (int)kind * SearchIndex.FieldCount + field;

        /// <summary>
        /// Frequency record of a word; false if the word is not indexed
        /// </summary>
        public bool TryGetWord(string word, out IndexedWord entry) =>
            _words.TryGetValue(word, out entry);

        /// <summary>
        /// The indexed variants of a word: the word and its British spelling,
        /// their inflections and the other forms of every glossary entry
        /// naming one of them (query-side expansion only); the word itself is
        /// not returned
        /// </summary>
        public IEnumerable<string> Variants(string word)
        {
            // The word itself is marked as seen first, so it is never returned.
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal) { word };
            List<string> candidates = new List<string>();
            string other = WordForms.ToBritish(word);
            foreach (string form in new[] { word, other })
            {
                candidates.Add(form);
                candidates.AddRange(WordForms.Inflections(form));
                if (_glossaryForms.TryGetValue(form, out string[] others))
                    candidates.AddRange(others);
            }
            // Only candidates that are in the index are returned, and each only once.
            foreach (string candidate in candidates)
                if (seen.Add(candidate) && _words.ContainsKey(candidate))
                    yield return candidate;
        }

        /// <summary>
        /// Spelling suggestions for a word of at least four letters: the
        /// indexed words with the smallest edit distance to it (an adjacent
        /// transposition counts as one edit), allowing one edit for shorter
        /// words and two for words of eight or more letters. A word whose
        /// only match is itself yields no suggestions
        /// </summary>
        public string[] Corrections(string word)
        {
            // Words shorter than four letters always get no suggestions.
            if (string.IsNullOrEmpty(word) || word.Length < 4)
                return Array.Empty<string>();

            // the allowed distance shrinks to the best distance found so far
            int limit = word.Length >= 8 ? 2 : 1;
            List<string> suggestions = new List<string>();
            foreach (string indexed in _vocabulary)
            {
                if (Math.Abs(indexed.Length - word.Length) > limit)
                    continue;
                int distance = TypoDistance(word, indexed, limit);
                if (distance <= limit)
                {
                    // A closer match lowers the limit and drops the suggestions found so far, so
                    // only the nearest distance is kept. For example, with distances 2, 1, 1 only
                    // the last two words remain.
                    if (distance < limit)
                    {
                        limit = distance;
                        suggestions.Clear();
                    }
                    suggestions.Add(indexed);
                }
            }
            // the word itself is indexed: nothing to correct
            if (suggestions.Count == 1 && suggestions[0] == word)
                return Array.Empty<string>();
            return suggestions.ToArray();
        }

        /// <summary>
        /// Edit distance of word against indexed; an adjacent transposition
        /// counts a single edit; returns limit + 1 as soon as a
        /// dynamic-programming row exceeds the limit
        /// </summary>
        private static int TypoDistance(string word, string indexed, int limit)
        {
            int[] earlier = new int[indexed.Length + 1];
            int[] prior = new int[indexed.Length + 1];
            int[] row = new int[indexed.Length + 1];
            for (int j = 0; j <= indexed.Length; j++)
                prior[j] = j;
            for (int i = 1; i <= word.Length; i++)
            {
                row[0] = i;
                int rowMinimum = row[0];
                for (int j = 1; j <= indexed.Length; j++)
                {
                    int substitution = word[i - 1] == indexed[j - 1] ? 0 : 1;
                    // The three terms are deletion, insertion and substitution.
                    int value = Math.Min(Math.Min(prior[j] + 1, row[j - 1] + 1), prior[j - 1] + substitution);
                    // adjacent letters swapped: the whole thing is one edit away
                    if (i > 1 && j > 1 && word[i - 1] == indexed[j - 2] && word[i - 2] == indexed[j - 1])
                        value = Math.Min(value, earlier[j - 2] + 1);
                    row[j] = value;
                    rowMinimum = Math.Min(rowMinimum, value);
                }
                // Values never go down in later rows, so once a whole row is above the limit the
                // distance can only be greater.
                if (rowMinimum > limit)
                    return limit + 1;
                // roll the three rows along
                int[] recycled = earlier;
                earlier = prior;
                prior = row;
                row = recycled;
            }
            // After the last swap the final row is in prior.
            return prior[indexed.Length];
        }

        /// <summary>
        /// All indexed words starting with the prefix, in alphabetical order
        /// (binary search over the sorted vocabulary)
        /// </summary>
        public IEnumerable<string> WordsStartingWith(string prefix)
        {
            // When the prefix is not found, the complement gives the position where it would be
            // inserted, which is the first word that sorts after it.
            int index = Array.BinarySearch(_vocabulary, prefix, StringComparer.Ordinal);
            if (index < 0)
                index = ~index;

            for (; index < _vocabulary.Length; index++)
            {
                string word = _vocabulary[index];
                // Words sharing a prefix are next to each other in ordinal order, so the first
                // word that does not match ends the search.
                if (!word.StartsWith(prefix, StringComparison.Ordinal))
                    yield break;

                yield return word;
            }
        }
        #endregion
        #region Tokenizer

        /// <summary>
        /// Splits text into alphanumeric words, upper-cased with the
        /// invariant culture; markdown link targets and HTML tags are removed
        /// before the text is split.
        /// </summary>
        public static IEnumerable<string> Words(string text)
        {
            if (string.IsNullOrEmpty(text))
                yield break;

            // markup: markdown link targets and HTML tags are not searchable,
            // only the visible label of a link is
            if (text.IndexOf(']') >= 0 || text.IndexOf('<') >= 0)
                text = Markup.Replace(text, "] ");

            var builder = new StringBuilder();
            foreach (char carc in text)
            {
                // Letters are upper-cased with the invariant culture, and every other character
                // separates words. For example, "Re-use" gives RE and USE.
                if (char.IsLetterOrDigit(carc))
                    builder.Append(char.ToUpperInvariant(carc));
                else if (builder.Length > 0)
                {
                    yield return builder.ToString();
                    builder.Clear();
                }
            }
            if (builder.Length > 0)
                yield return builder.ToString();
        }
        #endregion
    }
}
