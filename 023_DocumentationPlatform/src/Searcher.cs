/*
 * Parses a query string once into omitted words, quoted exact phrases and free words, then ranks
 * database content against the search index on each call to SearchDatabase. Each query token is
 * scored through Matches, which widens it to variants, prefix completions and spelling
 * corrections. WeightedFrequency and InverseDocumentFrequency then combine into a BM25-style sum
 * per document. After scoring, documents are dropped by the omit filter, the exact-phrase filter
 * and the kind flags. The rest are ranked first by a tier, taken from how the whole phrase matches
 * a name, title or word, and then by score. The scores, best and touched buffers are shared across
 * all ScoreWord calls of one search.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DocumentationPlatform
{
    /// <summary>Represents a search criterion.</summary>
    public sealed class Searcher
    {
        /// <summary>
        /// Tokens taken from words that start with a minus; null when the query has none, which
        /// lets Excluded skip filtering entirely.
        /// </summary>
        private readonly string[] _omits;
        /// <summary>
        /// Quoted phrases, upper-cased to match the upper-cased document text; null when there are
        /// none, so every document passes the phrase filter.
        /// </summary>
        private readonly string[] _exact;
        private readonly string[] _words;
        /// <summary>
        /// Position in _words of the last free-word token, the only token also matched as a prefix;
        /// it is -1 when every token comes from quoted phrases.
        /// </summary>
        private readonly int _prefixWord;
        /// <summary>
        /// The whole query, outer quotes removed, normalised by NormaliseName; it feeds the tier
        /// checks only, not scoring.
        /// </summary>
        private readonly string _phrase;

        /// <summary>Initialises a new instance of the <see cref="Searcher"/> class with the specified input.</summary>
        /// <param name="searchPhrase">The search phrase.</param>
        public Searcher(string searchPhrase)
        {
            searchPhrase = (searchPhrase ?? string.Empty).Trim();
            // For example, "colour wheel" becomes COLOUR WHEEL; minus words and inner quotes stay
            // in this string.
            _phrase = NormaliseName(searchPhrase.Trim('"'));
            var words = new List<string>();
            words.AddRange(searchPhrase.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

            var omits = new List<string>();
            // Walks backwards so that RemoveAt never shifts an item not yet visited; a lone "-" is
            // left as an ordinary word.
            for (int i = words.Count - 1; i >= 0; i--)
            {
                var word = words[i];

                if (word.Length > 1 && word.StartsWith("-"))
                {
                    omits.AddRange(SearchIndex.Words(word.Substring(1)));
                    words.RemoveAt(i);
                }
            }
            if (omits.Count > 0)
            {
                _omits = omits.ToArray();
            }

            var exact = new List<string>();
            for (int i = 0; i < words.Count; i++)
            {
                var word = words[i];

                if (word.Length > 1 && word.StartsWith("\""))
                {
                    if (word.EndsWith("\""))
                    {
                        // A quoted single word such as "x" becomes x, and a bare "" becomes an
                        // empty phrase.
                        exact.Add(word.Substring(1, word.Length - 2));
                        words.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        for (int j = i + 1; j < words.Count; j++)
                        {
                            var word2 = words[j];

                            // A new opening quote before any closing one abandons the current
                            // opener: i = j - 1 lets the loop's i++ resume at the new opener.
                            // Without any closing quote, the opener likewise stays as an ordinary
                            // word.
                            if (word2.StartsWith("\""))
                            {
                                i = j - 1;
                                break;
                            }

                            if (word2.EndsWith("\""))
                            {
                                // For example, the words "baz and qux" join to "baz qux" and then
                                // lose the outer quotes to give baz qux.
                                var phrase = string.Join(" ", words.GetRange(i, j - i + 1));
                                phrase = phrase.Substring(1, phrase.Length - 2);
                                exact.Add(phrase);
                                words.RemoveRange(i, j - i + 1);
                                // The matched words were removed, so stepping back makes the next
                                // pass look at whatever now sits at index i.
                                i--;
                                break;
                            }
                        }
                    }
                }
            }
            if (exact.Count > 0)
            {
                _exact = exact.Select(w => w.ToUpperInvariant()).ToArray();
            }

            var search = new List<string>();
            foreach (string word in words)
            {
                search.AddRange(SearchIndex.Words(word));
            }
            // For foo -bar "baz qux", search becomes FOO, BAZ, QUX with _prefixWord 0, so quoted
            // tokens still score but are never prefix-expanded.
            _prefixWord = search.Count - 1;
            foreach (string phrase in exact)
            {
                search.AddRange(SearchIndex.Words(phrase));
            }
            _words = search.ToArray();
        }

        // A match against a word in a shorter document is weighted higher than the same match in a longer one.
        private static readonly double[] FieldWeights = { 6.0, 3.0, 1.0 };
        /// <summary>
        /// Per field, how strongly a field's length relative to its average damps a match: 0 would
        /// ignore length, and 1 would scale fully with it.
        /// </summary>
        private static readonly double[] LengthPenalties = { 0.5, 0.5, 0.75 };
        private const double K1 = 1.2; // Limits how much multiple occurrences of the same word add
        private const double PrefixFactor = 0.6; // Multiplier for a matched word that is the longer word
        private const double VariantFactor = 0.9; // Multiplier for a word that is a variant spelling of the matched key
        private const double CorrectionFactor = 0.5; // Multiplier for a matched word that is a spelling correction

        /// <inheritdoc/>
        public override string ToString() => string.Join(" ", _words);

        /// <summary>Gets a collection containing all the content that match the search criteria.</summary>
        /// <returns>A collection containing all content matching the search criteria.</returns>
        /// <param name="database">The database to search.</param>
        /// <param name="includeTerms">
        /// Specifies whether instances of the <see cref="Term"/> class are included in the search.
        /// </param>
        /// <param name="includeSpecs">
        /// Specifies whether instances of the <see cref="Spec"/> class are included in the search.
        /// </param>
        /// <param name="includeTopics">
        /// Specifies whether instances of the <see cref="Topic"/> class are included in the search.
        /// </param>
        public IEnumerable<Content> SearchDatabase(Database database,
            bool includeTerms = true, bool includeSpecs = true, bool includeTopics = true)
        {
            // A query made only of minus words yields no tokens and so returns nothing, even
            // though it could otherwise have filtered.
            if (_words.Length == 0)
            {
                return new Content[0];
            }

            var index = database.GetSearchIndex();
            int docCount = index.DocumentCount;
            // Every search allocates these buffers, so ScoreWord may rely on best being all zero
            // at the start of each word.
            var scores = new double[docCount];   // accumulated score per document
            var best = new double[docCount];     // best field frequency during a word
            var touched = new List<int>();

            for (int i = 0; i < _words.Length; i++)
            {
                ScoreWord(index, _words[i], i == _prefixWord, scores, best, touched);
            }

            var phraseForms = PhraseForms(index);
            var omit = Excluded(index);

            var hits = new List<Hit>();
            for (int id = 0; id < docCount; id++)
            {
                if (omit != null && omit[id])
                {
                    continue;
                }
                var indexed = index.Document(id);
                var content = indexed.Content;
                if (content is Term && !includeTerms) continue;
                if (content is Spec && !includeSpecs) continue;
                if (content is Topic && !includeTopics) continue;
                if (!ContainsExactPhrases(indexed)) continue;

                int tier = Tier(content, phraseForms);
                // A document with a name or title tier is kept even when no query token scored in
                // it.
                if (scores[id] <= 0 && tier == TierNone) continue;
                hits.Add(new Hit(tier, scores[id], content));
            }

            // Tier dominates: any spec with an exact name match outranks every topic, whatever
            // their scores.
            return hits.OrderByDescending(h => h.Tier).ThenByDescending(h => h.Score).Select(h => h.Content).ToArray();
        }

        private static void ScoreWord(SearchIndex index, string word, bool isPrefix,
            double[] scores, double[] best, List<int> touched)
        {
            touched.Clear();
            foreach (var match in Matches(index, word, isPrefix))
            {
                if (!index.TryGetWord(match.Key, out var entry)) continue;
                double factor = match.Value;
                var postings = entry.Postings;
                // A word's postings for one document sit next to each other, one per field,
                // because the index is built document by document, so this inner loop sums one
                // document's fields.
                for (int index2 = 0; index2 < postings.Length;)
                {
                    int document = postings[index2].Document;
                    double fieldFrequency = 0;
                    while (index2 < postings.Length && postings[index2].Document == document)
                    {
                        fieldFrequency += WeightedFrequency(index, postings[index2]);
                        index2++;
                    }
                    fieldFrequency *= factor;
                    // A zero best marks the first time this document is reached for the current
                    // search word.
                    if (best[document] == 0) touched.Add(document);
                    // Across several matching forms, only the strongest counts, so a word and its
                    // variant in one document are not added together.
                    if (fieldFrequency > best[document]) best[document] = fieldFrequency;
                }
            }

            // The document frequency is the number of documents reached by any form; with 100
            // documents and 10 touched, idf = ln(1 + 90.5/10.5) ≈ 2.26.
            double idf = InverseDocumentFrequency(touched.Count, index.DocumentCount);
            foreach (int document in touched)
            {
                double f = best[document];
                // Saturation: with f = 3, 3/(1.2+3) ≈ 0.71, so a document's share never exceeds
                // idf. Resetting best prepares the buffer for the next word.
                scores[document] += idf * f / (K1 + f);
                best[document] = 0;
            }
        }

        // All words of the index a search word matches, paired with how much each match counts.
        private static Dictionary<string, double> Matches(SearchIndex index, string word, bool isPrefix)
        {
            var matches = new Dictionary<string, double>(StringComparer.Ordinal);
            void Keep(string match, double factor)
            {
                // When one index word is reached by several routes, such as exact and prefix, the
                // highest factor wins.
                if (!matches.TryGetValue(match, out double existing) || factor > existing)
                {
                    matches[match] = factor;
                }
            }

            Keep(word, 1);
            foreach (string variant in index.Variants(word))
            {
                Keep(variant, VariantFactor);
            }
            if (isPrefix)
            {
                foreach (string candidate in index.WordsStartingWith(word))
                {
                    // Only the word itself has the same length as its prefix match, so it keeps
                    // full weight.
                    Keep(candidate, candidate.Length == word.Length ? 1 : PrefixFactor);
                }
            }
            // Corrections are consulted only as a fallback, when neither the word, its variants
            // nor its completions exist in the index.
            if (!matches.Keys.Any(m => index.TryGetWord(m, out _)))
            {
                foreach (string correction in index.Corrections(word))
                {
                    Keep(correction, CorrectionFactor);
                }
            }

            return matches;
        }

        // What a posting is worth, weighted by which field it occurs in and damped by how long that field is.
        private static double WeightedFrequency(SearchIndex index, Frequency posting)
        {
            int field = (int)posting.Field;
            var holder = index.Document(posting.Document);
            int lengthOfField = holder.FieldLength(posting.Field);
            double averageLength = index.AverageLength(holder.Kind, posting.Field);
            // For a body of length 200 against an average of 100, penalty = 1 - 0.75 + 0.75 × 2 =
            // 1.75, so a valence of 3 is worth 3/1.75 ≈ 1.71.
            double penalty = 1 - LengthPenalties[field] + LengthPenalties[field] * lengthOfField / averageLength;
            return FieldWeights[field] * posting.Valence / penalty;
        }

        // One simplified IDF factor: a word in many documents counts less than one in few,
        // but always has a little weight even when it appears in all of them.
        private static double InverseDocumentFrequency(int documentFrequency, int documentCount) =>
            Math.Log(1 + (documentCount - documentFrequency + 0.5) / (documentFrequency + 0.5));

        private bool[]? Excluded(SearchIndex index)
        {
            if (_omits == null) return null;
            var omit = new bool[index.DocumentCount];
            foreach (string omitted in _omits)
            {
                // Each omitted token acts as a prefix, so -spec also drops documents containing
                // SPECS.
                foreach (string candidate in index.WordsStartingWith(omitted))
                {
                    if (!index.TryGetWord(candidate, out var entry)) continue;
                    foreach (var posting in entry.Postings)
                    {
                        omit[posting.Document] = true;
                    }
                }
            }
            return omit;
        }

        private bool ContainsExactPhrases(IndexedDocument document)
        {
            if (_exact == null) return true;
            foreach (string phrase in _exact)
            {
                // The match is an ordinal substring test, so CAT is found inside CATALOG. Fields
                // are joined by newlines, so a phrase cannot span two fields.
                if (document.Text.IndexOf(phrase, StringComparison.Ordinal) < 0) return false;
            }
            return true;
        }

        // Ranks a document by how its headline word matches the searched phrase.
        private int Tier(Content content, HashSet<string>[] phraseForms)
        {
            switch (content)
            {
                case Spec spec:
                    if (IsExactName(spec.Name, phraseForms)) return TierExactName;
                    if (IsNamePrefix(spec.Name)) return TierNamePrefix;
                    return TierNone;
                case Topic topic:
                    if (IsExactName(topic.Title, phraseForms)) return TierExactTitle;
                    if (IsNamePrefix(topic.Title)) return TierTitlePrefix;
                    return TierNone;
                case Term term:
                    if (IsExactName(term.Word, phraseForms)) return TierExactTitle;
                    if (IsNamePrefix(term.Word)) return TierTitlePrefix;
                    return TierNone;
            }
            return TierNone;
        }

        /// <summary>
        /// Spec names rank above topic and term titles, and an exact match ranks above a prefix of
        /// the same kind.
        /// </summary>
        private const int TierNone = 0, TierTitlePrefix = 1, TierExactTitle = 2, TierNamePrefix = 3, TierExactName = 4;

        private static string NormaliseName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return string.Empty;
            // Splitting with a null separator breaks on any whitespace and, with
            // RemoveEmptyEntries, collapses runs of it to single spaces.
            var parts = name.ToUpperInvariant().Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++) parts[i] = WordForms.ToBritish(parts[i]);
            return string.Join(" ", parts);
        }

        // The words of the searched phrase, each with the spellings it may be written as.
        private HashSet<string>[] PhraseForms(SearchIndex index)
        {
            if (_phrase.Length == 0) return new HashSet<string>[0];
            string[] parts = _phrase.Split(' ');
            var forms = new HashSet<string>[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                forms[i] = new HashSet<string>(StringComparer.Ordinal) { part };
                forms[i].UnionWith(index.Variants(part));
                bool last = i == parts.Length - 1;
                // Corrections are added only for an unindexed part with no variants. For the last
                // part, which may still be mid-typing, they are added only when nothing in the
                // index starts with it.
                if (!index.TryGetWord(part, out _) && forms[i].Count == 1 && (!last || !index.WordsStartingWith(part).Any()))
                {
                    forms[i].UnionWith(index.Corrections(part));
                }
            }
            return forms;
        }

        private static bool IsExactName(string name, HashSet<string>[] phraseForms)
        {
            if (phraseForms.Length == 0) return false;
            // The name must have exactly as many words as the phrase, and each word must be one of
            // the allowed forms at the same position.
            string[] parts = NormaliseName(name).Split(' ');
            if (parts.Length != phraseForms.Length) return false;
            for (int i = 0; i < parts.Length; i++)
            {
                if (!phraseForms[i].Contains(parts[i])) return false;
            }
            return true;
        }

        private bool IsNamePrefix(string name)
        {
            if (_phrase.Length == 0) return false;
            // A character-level prefix: the phrase SOL matches the name SOLVER, and a multi-word
            // phrase must match the start of the name as written.
            return NormaliseName(name).StartsWith(_phrase, StringComparison.Ordinal);
        }

        private readonly struct Hit
        {
            public Hit(int tier, double score, Content content)
            {
                Tier = tier;
                Score = score;
                Content = content;
            }

            public int Tier { get; }
            public double Score { get; }
            public Content Content { get; }
        }
    }
}
