namespace DocumentationPlatform
{
    // The weighted count of a word in a single field of a document.
    internal readonly struct Frequency
    {
        /// <summary>
        /// Valence holds the raw frequency passed in, and WeightedFrequency multiplies it by the
        /// field weight.
        /// </summary>
        public Frequency(int document, SearchField field, int frequency)
        {
            Document = document;
            Field = field;
            Valence = frequency;
        }

        public int Document { get; }
        public SearchField Field { get; }
        public int Valence { get; }
    }

    // A word of the index and the postings that contain it.
    internal readonly struct IndexedWord
    {
        public IndexedWord(Frequency[] postings, int documentFrequency)
        {
            Postings = postings;
            DocumentFrequency = documentFrequency;
        }

        public Frequency[] Postings { get; }
        public int DocumentFrequency { get; }
    }

    // A document in the index.
    internal readonly struct IndexedDocument
    {
        private readonly int[] _fieldLengths;

        public IndexedDocument(Content content, ContentKind kind, int[] fieldLengths, string text)
        {
            Content = content;
            Kind = kind;
            _fieldLengths = fieldLengths;
            Text = text;
        }

        public Content Content { get; }
        public ContentKind Kind { get; }
        public string Text { get; }   // the upper-cased search text as a whole, used for exact phrases

        /// <summary>
        /// The array is indexed by the enum value of the field. Scoring divides by the average
        /// length, so each field kind needs a non-zero average.
        /// </summary>
        public int FieldLength(SearchField field) => _fieldLengths[(int)field];
    }
}
