using System;
using System.IO;

namespace DocumentationPlatform
{
	/// <summary>The set (either 1 or 2+ times) that a word is defined in glossary files.</summary>
	public sealed class TermUnion : IComparable<TermUnion>, IEquatable<TermUnion>
	{
		/// <summary>
		/// The single term or the cached merge of the terms; null when the merge must be regenerated.
		/// </summary>
		private Term _union;

		private Term[] _terms;

		/// <summary>Creates a term union from a single term.</summary>
		public TermUnion(Term initial) {
			// A single term is cached as its own merge; _terms stays null until a second term
			// arrives.
			_union = initial ?? throw new ArgumentNullException(nameof(initial));
			Word = initial.Word;
			// Starts from the first term's preference; Add can only turn linking on, never off.
			Link = initial.AutoLink; // Do not link towards this term if it is user preference not to!
		}

		/// <summary>Creates a term union from one or more terms.</summary>
		public TermUnion(params Term[] terms) : this(terms[0]) {
			// Term amongst others, merging their details as they are processed
			for(int i = 1; i < terms.Length; i++) Add(terms[i]);
		}

		/// <summary>The word that this is an union of terms for. Field is considered immutable.</summary>
		public string Word { get; }

		/// <summary>True if the document contains visual links towards this term union.</summary>
		public bool Link { get; private set; }

		/// <summary>Gets the single term or merged term specified in the constructor.</summary>
		public Term Merged {
			get {
				lock(this) {
					if(_union == null) {
						// _union is only null after Add, which always fills _terms, so _terms is
						// set here.
						if(_terms.Length == 0) return null;
						// Merging happens lazily under the lock, so concurrent readers share one
						// merged term.
						_union = Term.Merge(_terms);
					}
					return _union;
				}
			}
		}

		/// <summary>How many disambiguated terms? At least one.</summary>
		public int Count => _terms == null ? 1 : _terms.Length;

		/// <summary>Get a constituent term, zero based index.</summary>
		/// <remarks>Read-only.</remarks>
		public Term this[int index] => _terms == null ? index == 0 ? _union : throw new IndexOutOfRangeException() : _terms[index];

		/// <summary>Inserts a partial term into this amalgamation instance.</summary>
		/// <remarks>
		/// The merged term is regenerated on next access. Terms are kept sorted by file name, and
		/// terms with no file path are inserted last.
		/// </remarks>
		/// <param name="partial">Not null.</param>
		public void Add(Term partial) {
			if(partial == null) throw new ArgumentNullException(nameof(partial));
			if(!String.Equals(Word, partial.Word, StringComparison.InvariantCultureIgnoreCase)) throw new ArgumentException("A term union is only valid for terms with the same word.");

			// Insert term in sorted order by file name
			lock(this) {
				// The first term moves into the array on the first Add so it takes part in
				// sorting.
				if(_terms == null) _terms = new Term[] { _union }; // Lock for threadsafety

				// Insertion sort, good enough because most files are already sorted
				int insert = _terms.Length;
				while(insert > 0 && CompareFiles(_terms[insert - 1], partial) > 0) --insert;
				Term[] terms = new Term[_terms.Length + 1];
				Array.Copy(_terms, 0, terms, 0, insert);
				terms[insert] = partial;
				// A new array is built each time so a previously returned array is never changed.
				Array.Copy(_terms, insert, terms, insert + 1, _terms.Length - insert); // Copy upwards from insert point
				_terms = terms;

				// Invalidate the merge cache
				_union = null;

				// Link?
				if(partial.AutoLink) Link = true; // Only one term needs to allow linking
			}
		}

		/// <summary>
		/// Unsaved terms sort after saved ones; saved terms sort by file name, then full path,
		/// ignoring case.
		/// </summary>
		private static int CompareFiles(Term a, Term b) {
			// By the file name, then by the full path
			string pathA = a.FilePath, pathB = b.FilePath;
			if(String.IsNullOrEmpty(pathA)) return String.IsNullOrEmpty(pathB) ? 0 : 1; // Seen but not saved/loaded goes last
			if(String.IsNullOrEmpty(pathB)) return -1;
			// File name first, so terms from different directories still group like "run#a.term"
			// before "run#b.term".
			int direction = String.Compare(Path.GetFileName(pathA), Path.GetFileName(pathB), StringComparison.OrdinalIgnoreCase);
			if(direction == 0) direction = String.Compare(pathA, pathB, StringComparison.OrdinalIgnoreCase); // Secondary
			return direction;
		}

		/// <summary>Hash code for this instance is the case-insensitive hash code of <see cref="Word"/>.</summary>
		public override int GetHashCode() => StringComparer.InvariantCultureIgnoreCase.GetHashCode(Word);

		/// <summary>
		/// Compare to a different glossary union term by comparing only the words with a case-insensitive comparison.
		/// </summary>
		public int CompareTo(TermUnion other) => String.Compare(Word, other.Word, StringComparison.InvariantCultureIgnoreCase);

		/// <summary>Is this equal to a generic object? Only works if the type is <see cref="TermUnion"/>.</summary>
		public override bool Equals(object obj) => obj is TermUnion union && Equals(union);

		/// <summary>Is this equal to another union? True if both words match ignoring case.</summary>
		public bool Equals(TermUnion other)
			=> String.Equals(Word, other.Word, StringComparison.InvariantCultureIgnoreCase);
	}
}
