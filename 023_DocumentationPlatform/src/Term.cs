using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using DocumentationPlatform.Display;

namespace DocumentationPlatform
{
	public sealed class Term : Content
	{
		/// <summary>File extension for term files.</summary>
		public const string Extension = ".term";

		/// <summary>Human-readable name for the content type.</summary>
		public const string FileType = "Glossary Term";

		private WordClass[] _classes;

		/// <summary>
		/// How many definitions were merged into this term, for example two for
		/// <c>run#sport.term</c> and <c>run#operation.term</c>.
		/// </summary>
		public int DefinitionCount { get; private set; } = 1;

		/// <summary>Main constructor for the Term class.</summary>
		/// <param name="word">How to search the glossary for this item; not null or empty.</param>
		/// <param name="plural">Overriden plural, if empty then the automatic way.</param>
		/// <param name="definition">Meaning, can be multiline, not null or empty.</param>
		/// <param name="wordClass">Whether it is a Verb, Noun, etc.</param>
		/// <param name="pronunciation">In IPA if needed.</param>
		/// <param name="internals">
		/// Internal webpages that reference this term, the relative URL path is stored not the
		/// HTML content.
		/// </param>
		/// <param name="externals">
		/// External webpages that reference this term, the absolute URL path is stored not the
		/// HTML content.
		/// </param>
		/// <param name="author">Principal person(s) who worked on this document.</param>
		/// <param name="notes">Private notes, not null.</param>
		/// <param name="autoLink">
		/// Whether automatic processing should insert links towards this term.
		/// </param>
		/// <param name="state">Mature section.</param>
		public Term(string word, string definition, string plural = null, WordClass wordClass = WordClass.Unspecified,
				string pronunciation = null, Strings internals = null, Strings externals = null, string author = null,
				string notes = null, bool autoLink = true, ProcessState state = ProcessState.Write)
				: base(notes, author, state, internals, externals) {
			// The word is the identity and file name, so unlike the definition it has no
			// placeholder to fall back on.
			if(String.IsNullOrWhiteSpace(word)) throw new ArgumentException("Word must be a genuine string.");
			// An empty definition is replaced so every term can still render and be summarised.
			if(String.IsNullOrWhiteSpace(definition))
				definition = DefinitionPlaceholder; // Required value so changed to default if empty
			if(String.IsNullOrWhiteSpace(pronunciation)) pronunciation = String.Empty;
			// Whitespace-only plural becomes empty, which AlternateForms reads as "use the
			// automatic forms".
			if(String.IsNullOrWhiteSpace(plural)) plural = String.Empty; // Could type "none" or "0", but not required, we combine plural & wordClass
			definition = definition.Trim();
			// Collapses runs of blank lines to a single blank line, repeating until nothing
			// shrinks, since one Replace pass turns five newlines into three rather than two.
			string triple = Environment.NewLine + Environment.NewLine + Environment.NewLine,
				   doublet = Environment.NewLine + Environment.NewLine;
			for(;;) {
				string shortened = definition.Replace(triple, doublet);
				// Equal length means Replace found nothing, which is the loop's only exit.
				if(shortened.Length == definition.Length) break;
				else definition = shortened;
			}
			// Only the first separator splits, so "run#a#b" gives Word "run" and Kind "#a#b".
			int index = word.IndexOf(KindSeparator);
			if(index >= 0) {
				Word = word.Substring(0, index);
				// Kind keeps its leading separator, so SuggestedFilePath can concatenate Word +
				// Kind directly.
				Kind = word.Substring(index);
			} else {
				Word = word;
				Kind = null;
			}
			Plural = plural;
			Class = wordClass;
			IPA = pronunciation;
			Definition = definition;
			AutoLink = autoLink;
		}

		// Boundaries between arbitrary names
		private const string LinkSeparator = "|";
		/// <summary>Boundary between name and arbitrary field.</summary>
		public const string KindSeparator = "#";
		/// <summary>Separates multiple plurals.</summary>
		private const char FormSeparator = ',';
		/// <summary>Zero plural digit.</summary>
		private const string ZeroPluralDigit = "0";
		/// <summary>Zero plural word.</summary>
		private const string ZeroPluralWord = "none";

		/// <summary>Placeholder for the word in the body template.</summary>
		public const string HtmlWordKey = "{{{word}}}";
		/// <summary>Placeholder for the plural in the body template.</summary>
		public const string HtmlPluralKey = "{{{plural}}}";
		/// <summary>Placeholder for the word classes in the body template.</summary>
		public const string HtmlClassesKey = "{{{classes}}}";
		/// <summary>Placeholder for the pronunciation in the body template.</summary>
		public const string HtmlPronunciationKey = "{{{ipa}}}";
		/// <summary>Placeholder for the definition in the body template.</summary>
		public const string HtmlDefinitionKey = "{{{definition}}}";

		/// <summary>Write the forms out for display to the user.</summary>
		/// <returns>Nicely comma-separated list else <see cref="ZeroPluralWord"/>. Not null.</returns>
		private static string JoinForms(List<string> forms) => forms.Count == 0 ? ZeroPluralWord : String.Join(", ", forms);

		/// <summary>One or more terms with identical word that are combined.</summary>
		/// <remarks>
		/// Usually there's just one term, but it's possible to have two or more in the glossary
		/// with the same word, for example when each has a disambiguation name after a hash symbol,
		/// so 'run#sport' versus 'run#operation' or 'mass' versus 'mass#physics' or
		/// 'present#nomination' versus 'present#prize' or 'second#measurement' versus 'second#time'.
		/// </remarks>
		/// <param name="terms">Two or more terms sharing their identity word.</param>
		/// <returns>A new <see cref="Term"/> with the merged definitions etc.</returns>
		public static Term Merge(params Term[] terms) {
			// Sort out parameters
			if(terms.Length == 0) throw new ArgumentNullException(nameof(terms));
			// A single term is returned as is, not copied, so its FilePath and DefinitionCount
			// stay intact.
			if(terms.Length == 1) return terms[0];

			// Amalgamate terms
			HashSet<string>   internals = new HashSet<string>(),
							  externals = new HashSet<string>(),
							  authors = new HashSet<string>();
			StringBuilder combined = new StringBuilder();
			string IPA = String.Empty;
			List<string> plurals = new List<string>();
			// Case-insensitive set, so "Runs" and "runs" from two terms count as one form.
			HashSet<string> set = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
			// Starts from the first term's class and falls back to Unspecified as soon as any term
			// disagrees.
			WordClass wordClass = terms[0].Class;
			List<WordClass> classes = new List<WordClass>();
			int definitions = 1;
			bool autolink = false;
			// Tracks the least progressed ordinary state, so the merge is only as mature as its
			// weakest definition.
			ProcessState? mature = null; // Processing for doings with definition 1, it must be finished for definition N to be finished
			// Tracks an anomalous state; the first one seen is kept unless a later term is
			// Rewrite, which always wins.
			ProcessState? imperfection = null; // Fewer definitions must dominate, but Rewrite within fewer must also dominate
			foreach(Term term in terms) {
				// Misc. amalgamation except state which is done specially
				if(String.IsNullOrWhiteSpace(IPA)) IPA = term.IPA; // Use the first non-empty IPA from the terms
				// Forms are taken after each term's own zero-plural and duplicate filtering,
				// keeping first-seen order.
				foreach(string form in term.AlternateForms) if(set.Add(form)) plurals.Add(form); // Only unique plurals are used
				if(term.Class != wordClass) wordClass = WordClass.Unspecified; // Cannot be sure we have correct grammar otherwise
				foreach(WordClass c in term.Classes) if(!classes.Contains(c)) classes.Add(c); // Hybrids
				if(!String.IsNullOrWhiteSpace(term.Author)) authors.Add(term.Author);

				// Definition
				if(combined.Length > 0) combined.AppendLine("***");
				// Numbers each definition, e.g. "(1) ...***(2) ...", and the "***" line is what
				// TermExtract treats as a paragraph break.
				combined.Append($"({definitions++}) "); // 1-based numbered list
				combined.AppendLine(term.Definition);

				// Sets where encountered
				foreach(string were in term.Internal.Values) internals.Add(were);
				foreach(string were in term.External.Values) externals.Add(were);
				// Linking is enabled if any one term allows it.
				autolink |= term.AutoLink; // Just one needs to be true to run the processing

				// State is fussy
				if(ProcessStates.IsAnomalous(term.State)) {
					// Anomalous states never feed the maturity minimum, so they cannot hold back
					// or advance normal progress.
					if(!imperfection.HasValue || term.State == ProcessState.Rewrite) imperfection = term.State;
				} else if(!mature.HasValue || ProcessStates.Progress(term.State) < ProcessStates.Progress(mature.Value)) {
					mature = term.State; // Since not anomalous, if null or earlier, MUST overwrite
				}
			}

			// Misc.
			ProcessState state = mature ?? ProcessState.Finished;
			// An anomaly only shows when every ordinary definition is finished, otherwise the
			// earliest ordinary state is reported.
			if(state == ProcessState.Finished && imperfection.HasValue) state = imperfection.Value;
			// The joined plural is re-split by AlternateForms on commas; an empty list becomes
			// "none", marking the merge as having no forms.
			return new Term(terms[0].Word, combined.ToString(), JoinForms(plurals), wordClass, IPA,
					internals.ToArray(), externals.ToArray(), String.Join(", ", authors), autoLink: autolink,
					state: state) { Classes = Sorted(classes), DefinitionCount = terms.Length };
		}

		/// <summary>Sort word classes in the same order as the enum definition.</summary>
		/// <param name="classes">Altered to become sorted.</param>
		/// <returns><paramref name="classes"/>, for convenience.</returns>
		private static WordClass[] Sorted(List<WordClass> classes) { classes.Sort(); return classes.ToArray(); }

		/// <summary>Primary link and identity of the term, usually lower case single-worded.</summary>
		public string Word { get; }

		/// <summary>A hash-prefixed string concatenated to <see cref="Word"/> make it unique.</summary>
		/// <remarks>
		/// Some words differ in ways that cannot be represented by a 'semantic template'. In
		/// particular, a Word may have synonyms in some language but one variant is considered
		/// unrelated and distinctive.
		/// 
		/// These ought to be linked to by their distinctive Word, so a user clicking on luster (with
		/// <see cref="Kind"/> = null) will link to the generalised meaning and a user clicking on
		/// lustre (with <see cref="Kind"/> = #Australian) will link to that specific russet related
		/// meaning related meaning.
		/// 
		/// Unlike <see cref="File.KindSeparator"/> this can be in the middle of text, so it's only a
		/// specific primary character.
		/// </remarks>
		public string Kind { get; }

		/// <summary>Optional overriden plural word.</summary>
		public string Plural { get; }

		/// <summary>What class of word it is, becomes headword in dictionary style.</summary>
		public WordClass Class { get; }

		/// <summary>
		/// Hybrid classes, the primary classification is in <see cref="Class"/> so
		/// <see cref="Term.Classes"/> must be an array of at least two classifications.
		/// Read-only, if not set then <see cref="Class" /> is copied into this array as it's the
		/// only one.
		/// </summary>
		public WordClass[] Classes {
			// Without hybrids, an Unspecified class gives an empty array so no heading label is
			// produced.
			get => _classes != null ? _classes : Class == WordClass.Unspecified ? new WordClass[] { } : new WordClass[] { Class };
			private set => _classes = value;
		}

		/// <summary>
		/// Alternate forms are the Plural or the automatic plural for noun, verb past participles
		/// for verb and present participles otherwise the original word.
		/// 
		/// This can contain duplicates, set or array would be overkill and take more time.
		/// 
		/// Automatic rule 6 means no change to adjectives.
		/// </summary>
		public string[] AlternateForms {
			// A zero-plural marker anywhere as the whole Plural suppresses both explicit and
			// automatic forms.
			get {
				// "none" means zero plurals known making this noun uncountable, false positives cause wrong processing not crashes
				if(IsZeroPlural(Plural)) return new string[] { };
				List<string> forms = new List<string>();

				void AddForm(string form) {
					if(String.IsNullOrWhiteSpace(form)) return;
					form = form.Trim();
					if(IsZeroPlural(form)) return; // Developer does not get to call this a form, it's for zero plurals only
					// A form equal to the word ignoring case is not a real alternate form, e.g.
					// "Sheep" for "sheep".
					if(String.Equals(form, Word, StringComparison.InvariantCultureIgnoreCase)) return; // Word variants with differing letter case do not count as different forms
					foreach(string already in forms) if(String.Equals(already, form, StringComparison.InvariantCultureIgnoreCase)) return; // Ignore duplicates
					forms.Add(form);
				}

				// Explicit form overrides word class
				if(String.IsNullOrWhiteSpace(Plural))
					foreach(string form in AutomaticForms(Word, Class)) AddForm(form);
				else
					foreach(string form in Plural.Split(FormSeparator)) AddForm(form);

				// With an explicit Plural the automatic rules are never consulted, even for
				// entries the list filtered out.
				return forms.ToArray();
			}
		}

		/// <summary>Meaning, can be multiline with Markdown.</summary>
		public string Definition { get; }

		public const string DefinitionPlaceholder = "Nobody has written a definition for this term yet.";

		/// <summary>International phonetic alphabet description.</summary>
		public string IPA { get; }

		public bool AutoLink { get; }

		/// <summary>Suffix for verbs, plural for nouns or original for any other type.</summary>
		/// <param name="word">Not null.</param>
		/// <param name="wordClass">What type of word it is.</param>
		/// <returns>
		/// The provided form if an automatic rule cannot define the result. In the event of multi-word
		/// phrases it is necessary to use a manual override both for plural and past participle.
		/// </returns>
		public static string[] AutomaticForms(string word, WordClass wordClass) {
			// Guards the English helpers against empty input; the result is then an empty array.
			if(String.IsNullOrWhiteSpace(word)) return new string[] { };
			switch(wordClass) {
			case WordClass.Verb: return English.Conjugate(word);
			case WordClass.Adjective: return new string[] { English.Adverbialise(word) };
			// Every class other than verb and adjective, including Unspecified, is pluralised.
			default: return new string[] { English.Pluralise(word) }; // Nouns are fair to try, other classes still have plurals
			}
		}

		/// <summary>
		/// Make a copy of this term with extra information. These new term objects are used for
		/// linking to while the original still controls the 'Save To Disk' destinations.
		/// </summary>
		public Term Modify(string word, string plural, string definition, string pronunciation)
				=> new Term(word, definition: definition, plural: plural, wordClass: Class, pronunciation: pronunciation, internals: Internal,
						externals: External, author: Author, notes: Notes, autoLink: AutoLink, state: State);

		/// <summary>Does this string specify a no-plurals rule implicitly?</summary>
		/// <param name="text">Not null.</param>
		private static bool IsZeroPlural(string text) {
			// Null or blank is "no override", not "zero plurals", so automatic forms still apply.
			if(String.IsNullOrWhiteSpace(text)) return false;
			text = text.Trim();
			// The digit must match exactly; the word "none" matches in any letter case.
			if(String.Equals(text, ZeroPluralDigit, StringComparison.InvariantCulture)) return true;
			if(String.Equals(text, ZeroPluralWord, StringComparison.InvariantCultureIgnoreCase)) return true;
			return false;
		}

		/// <summary>Where this term would be saved within a directory.</summary>
		/// <param name="directory">Directory path, a trailing separator is added if missing.</param>
		/// <returns>Full path made of the word, kind and extension.</returns>
		public string SuggestedFilePath(string directory) {
			directory = directory.Trim();
			// Indexing the last character assumes a non-blank directory; an empty string throws
			// here.
			if(directory[directory.Length - 1] != System.IO.Path.DirectorySeparatorChar) directory += System.IO.Path.DirectorySeparatorChar.ToString();
			return directory + Word + Kind + Extension;
		}

		/// <summary>Write the term file to disk, creating the directory if needed.</summary>
		/// <param name="directory">Destination directory.</param>
		public void SaveToFile(string directory) {
			if(!System.IO.Directory.Exists(directory)) System.IO.Directory.CreateDirectory(directory);
			string[] keys = new string[] { "Word", "Plural", "Class", "Definition", "IPA", "Internal", "External", "Author", "Notes", "AutoLink", "State" };
			string[] values = new string[keys.Length];
			// The word is written only for readers of the file; LoadFromFile takes the word from
			// the file name.
			values[0] = Word + Kind + " (ignored, the filename is the actual word)";
			values[1] = Plural;
			// Unspecified is stored blank so ReadClass maps it back to Unspecified.
			values[2] = Class == WordClass.Unspecified ? String.Empty : Class.ToString();
			values[3] = Definition;
			values[4] = IPA;
			// Links are joined with "|" and read back by splitting on the same separator.
			values[5] = String.Join(LinkSeparator, Internal.Values);
			values[6] = String.Join(LinkSeparator, External.Values);
			values[7] = Author;
			values[8] = Notes;
			values[9] = AutoLink.ToString();
			values[10] = State.ToString();
			KeyedFile file = new KeyedFile(keys, values);
			file.SaveToFile(SuggestedFilePath(directory));
			// A path is only assigned when none is set, so a term loaded from elsewhere keeps its
			// original path.
			if(String.IsNullOrEmpty(FilePath)) FilePath = SuggestedFilePath(directory);
		}

		/// <summary>Read the term file from disk.</summary>
		/// <param name="path">Absolute file path.</param>
		/// <returns>Instance of <see cref="Term"/> on success, or null on failure.</returns>
		public static Term LoadFromFile(string path) {
			KeyedFile file = KeyedFile.LoadFromFile(path);
			// The file name without extension still includes any "#kind" suffix, which the
			// constructor splits off.
			return new Term(word: System.IO.Path.GetFileNameWithoutExtension(path),
							definition: file["Definition"] ?? "To-do: write definition",
							plural: file["Plural"],
							wordClass: ReadClass(file),
							pronunciation: file["IPA"],
							internals: file["Internal", LinkSeparator],
							externals: file["External", LinkSeparator],
							author: file["Author"],
							notes: file["Notes"],
							autoLink: ReadAutoLink(file),
							state: ParseProcessState(file["State"])) { FilePath = path };
		}

		/// <summary>
		/// Read the <see cref="WordClass"/> from the file, failure falls back to unspecified.
		/// </summary>
		/// <param name="file">KeyedFile of this document.</param>
		/// <returns>Does not throw.</returns>
		private static WordClass ReadClass(KeyedFile file) {
			try {
				string value = file["Class"]?.Trim();
				if(String.IsNullOrWhiteSpace(value)) return WordClass.Unspecified;
				// IsDefined rejects numeric strings such as "42" that TryParse accepts without a
				// matching member.
				if(Enum.TryParse<WordClass>(value, true, out WordClass parsed) && Enum.IsDefined(typeof(WordClass), parsed)) return parsed;
			} catch { }
			return WordClass.Unspecified;
		}

		/// <summary>
		/// Read the <see cref="AutoLink"/> from the file, failure falls back to true which is expected.
		/// </summary>
		/// <param name="file">KeyedFile of this document.</param>
		/// <returns>Does not throw.</returns>
		private static bool ReadAutoLink(KeyedFile file) {
			try {
				// Spaces are removed so values like " True " or "Tr ue" still parse.
				string text = file["AutoLink"]?.Replace(" ", String.Empty);
				if(Boolean.TryParse(text, out bool result)) return result;
			} catch { }
			// A missing or unreadable value means linking is on.
			return true;
		}

		/// <summary>Template for the body of the term page.</summary>
		/// <remarks>
		/// Contains placeholder keys for the word, its classes, the pronunciation, the definition,
		/// and the internals & externals.
		/// </remarks>
		protected override string BodyTemplate {
			get {
				// The template only holds placeholders; InjectHtml swaps them for real content per
				// page.
				HtmlBuilder html = new HtmlBuilder(false);
				using(html.SingleSpan("div", ("class", "word"))) {
					html.Append(HtmlWordKey);
					html.Append(HtmlClassesKey);
				}
				using(html.SingleSpan("div", ("class", "word-pronunciation"))) html.Append(HtmlPronunciationKey);
				using(html.MultiSpan("div", ("class", "word-meaning"))) {
					html.Append(HtmlDefinitionKey);
				}
				// These two keys are not replaced in InjectHtml, so they are left for the base
				// class.
				using(html.SingleSpan("div", ("class", "internals"))) html.Append("{{{internals}}}");
				using(html.SingleSpan("div", ("class", "externals"))) html.Append("{{{externals}}}");
				return html.ToString();
			}
		}

		/// <summary>Abbreviated word-class labels for the term heading, e.g. "n. v.".</summary>
		private string ClassesHtml() {
			// Hybrids list every reading separated by spaces.
			WordClass[] classes = Classes;
			// No classes produces no span at all rather than an empty span.
			if(classes.Length == 0) return String.Empty;
			string[] labels = new string[classes.Length];
			for(int i = 0; i < classes.Length; i++) labels[i] = Abbreviate(classes[i]);
			HtmlBuilder html = new HtmlBuilder(false);
			using(html.SingleSpan("span", ("class", "word-classes"))) html.Append(String.Join(" ", labels));
			return html.ToString();
		}

		/// <summary>Short dictionary label for a word class, empty when it has none.</summary>
		private static string Abbreviate(WordClass wordClass) {
			switch(wordClass) {
				// Classes with no label give an empty string, which can leave extra spaces between
				// labels.
				case WordClass.Noun:		return "n.";
				case WordClass.Verb:		return "v.";
				case WordClass.Adjective:	return "adj.";
				default:					return String.Empty;
			}
		}

		/// <summary>Replace keys for word, classes, pronunciation & definition.</summary>
		/// <param name="html">Template incoming.</param>
		/// <returns>HTML for whole page.</returns>
		protected override string InjectHtml(Database database, string html) {
			// The definition is rendered as Markdown before being inserted, with Word passed
			// alongside it.
			string meaning = database.ContentToHtml(Definition, Word);

			// Replace keys with HTML
			html = html.Replace(HtmlWordKey, Word);
			html = html.Replace(HtmlClassesKey, ClassesHtml());
			html = html.Replace(HtmlPronunciationKey, IPA ?? String.Empty);
			html = html.Replace(HtmlDefinitionKey, meaning);
			return html;
		}
	}

	/// <summary>Extracts the opening summary of a term's definition.</summary>
	/// <remarks>
	/// The summary is used for the entry's bullets, the page description and the search snippet alike.
	/// </remarks>
	internal static class TermExtract
	{
		/// <summary>A free-flowing lead to two clauses or a short paragraph.</summary>
		private const int Budget = 350;

		/// <summary>Slack allowed when extending a line or ending a sentence.</summary>
		private const int BudgetSentence = 40;
		/// <summary>Ditto for paragraphs.</summary>
		private const int BudgetParagraph = 40;

		/// <summary>Marks a partial definition; see <see cref="Term"/> "Merge()".</summary>
		private const string PartialBreak = "***";

		/// <summary>Tokens that open and close fenced blocks.</summary>
		private const string CodeFence = "```", FormulaFence = "$$", PresetCode = "presets for ";


		/// <summary>Characters that open markup which must not be cut through.</summary>
		private const string _openers = "[`$*(";

		/// <summary>The opening of a definition: whole paragraphs to a sentence-complete budget.</summary>
		/// <param name="definition">The definition; may be multi-paragraph.</param>
		/// <param name="truncated">True when the summary is the lead and the definition continues.</param>
		/// <returns>The summary, or the empty string for an empty definition. Not null.</returns>
		public static string Summarise(string definition, out bool truncated) {
			truncated = false;
			if(String.IsNullOrWhiteSpace(definition)) return String.Empty;
			string[] paragraphs = ReadParagraphs(definition);
			if(paragraphs.Length == 0) return String.Empty;
			string whole = Join(paragraphs);
			// Text within the budget plus sentence slack (350 + 40 = 390 characters) is returned
			// whole and not marked truncated.
			if(whole.Length <= Budget + BudgetSentence) return whole;

			// Whole paragraphs up to the budget, continuing into whole sentences of the next paragraph.
			// Markup is kept only whole, so the result can go back through the renderer.
			List<string> summary = new List<string>(paragraphs.Length);
			int remaining = Budget;
			foreach(string paragraph in paragraphs) {
				bool havePrior = summary.Count > 0;
				// Once fewer than 40 characters remain, no further paragraph is started.
				if(havePrior && remaining < BudgetParagraph) break;
				// Fenced blocks are kept whole even past the budget, since cutting them would
				// break the rendering.
				if(paragraph.StartsWith(CodeFence, StringComparison.Ordinal)
						|| paragraph.StartsWith(FormulaFence, StringComparison.Ordinal)
						|| paragraph.Length <= remaining + BudgetParagraph) {
					summary.Add(paragraph);
					// Two extra characters account for the blank-line separator that Join adds.
					remaining -= paragraph.Length + 2;
				} else {
					string clauses = ReadSentences(paragraph, remaining + BudgetParagraph);
					if(String.IsNullOrWhiteSpace(clauses)) {
						// Returning empty here tells callers to fall back to Lead rather than cut
						// an opener mid-sentence.
						if(!havePrior) break; // An over-long opener with no clause: lead instead, like any other openerless definition
						summary.Add(paragraph); // Over-long remainder with no clause break: whole remainder
					} else {
						// An opening under 40 characters is too thin to stand as a summary.
						if(!havePrior && clauses.Length < BudgetParagraph) break; // Clauses too short to be a satisfactory opener: lead
						summary.Add(clauses); // Continues paragraph, stops at the budget
					}
					break;
				}
			}
			if(summary.Count == 0) return String.Empty;
			string lead = Join(summary.ToArray());
			// If under 40 characters would be dropped, the whole text is shown instead.
			if(whole.Length - lead.Length < BudgetParagraph) return whole; // Ignored too little
			truncated = lead.Length < whole.Length;
			return truncated ? Ellipsis(lead) : lead;
		}

		/// <summary>Markdown images.</summary>
		private static readonly Regex _images = new Regex(@"!\[[^\]]*\]\([^)]*\)", RegexOptions.Compiled);

		/// <summary>Markdown links that are not images, capturing the link text.</summary>
		private static readonly Regex _links = new Regex(@"(?<!!)\[([^\]]*)\]\([^)]*\)", RegexOptions.Compiled);

		/// <summary>The plain opening of a text: no markup, to a budget.</summary>
		/// <remarks>
		/// For excerpts and for text written by others, which the renderer must not choke on. Bullets and
		/// blockquotes are de-marked rather than omitted.
		/// </remarks>
		public static string Lead(string text, int budget) {
			if(String.IsNullOrWhiteSpace(text)) return String.Empty;

			// Main difficulty: unclosed fence continues to end of page
			StringBuilder sb = new StringBuilder();
			bool fence = false, formula = false;
			foreach(string raw in text.Split('\n')) {
				string line = raw.Trim();
				// An unclosed code fence hides everything after it.
				if(line.StartsWith(CodeFence, StringComparison.Ordinal)) { fence = !fence; continue; }
				if(fence) continue;
				if(formula) { if(line.EndsWith(FormulaFence, StringComparison.Ordinal)) formula = false; continue; }
				// A line like "$$x$$" opens and closes at once; a bare "$$" (shorter than four
				// characters) only opens.
				if(line.StartsWith(FormulaFence, StringComparison.Ordinal)) { formula = line.Length < 4 || !line.EndsWith(FormulaFence, StringComparison.Ordinal); continue; }
				// Headings, table rows and merge separators add nothing to a plain excerpt.
				if(line.Length == 0 || line[0] == '#' || line[0] == '|' || String.Equals(line, PartialBreak, StringComparison.Ordinal)) continue;
				if(line.StartsWith(PresetCode, StringComparison.OrdinalIgnoreCase)) continue; // "presets for bacteria" opens many terms
				line = _images.Replace(line, String.Empty); // Pictures add nothing to an excerpt
				line = _links.Replace(line, "$1"); // Keep only the link text
				line = _blockMarkers.Replace(line, String.Empty).Trim(); // Stripped afterwards so "> $$a$$" is still recognised
				if(line.Length == 0) continue;
				if(sb.Length > 0) sb.Append(' ');
				sb.Append(line);
				// Stops collecting once past the budget, so long texts are not fully processed.
				if(sb.Length > budget + BudgetSentence) break;
			}
			string summary = sb.ToString();
			if(summary.Length <= budget + BudgetSentence) return summary;

			// Cut at whitespace within the budget, should not break a link
			bool[] splits = MarkSplits(summary);
			// Walks back from the budget to the last whitespace outside any protected markup.
			for(int i = budget; i > 0; i--) if(Char.IsWhiteSpace(summary[i]) && !splits[i])
				return Ellipsis(summary.Substring(0, i).TrimEnd(',', ';', ':'));
			// No usable break point means the overlong text comes back uncut.
			return summary;
		}

		/// <summary>Blockquote, bullet and numbered-list markers at the head of a line.</summary>
		private static readonly Regex _blockMarkers = new Regex(@"^(?:[-*+]\s+|\d+[.)]\s+|>\s*)+", RegexOptions.Compiled);

		/// <summary>Split a definition into paragraphs, keeping every fenced block whole.</summary>
		private static string[] ReadParagraphs(string definition) {
			List<string> paragraphs = new List<string>();
			StringBuilder paragraph = new StringBuilder();
			string fence = null;
			foreach(string raw in definition.Split('\n')) {
				// Handles both "\n" and "\r\n" line endings.
				string line = raw.TrimEnd('\r');
				string bare = line.Trim();
				if(fence == null) {
					string token = bare.StartsWith(CodeFence, StringComparison.Ordinal) ? CodeFence :
								   String.Equals(bare, FormulaFence, StringComparison.Ordinal) ? FormulaFence : null;
					if(token != null) { Flush(); Append(line, true); fence = token; continue; }
				} else {
					Append(line, true);
					if(fence == CodeFence && bare.StartsWith(CodeFence, StringComparison.Ordinal)
							|| fence == FormulaFence && bare.EndsWith(FormulaFence, StringComparison.Ordinal)) { Flush(); fence = null; }
					continue;
				}

				// Both a blank line and the merge separator "***" end a paragraph.
				if(String.Equals(bare, PartialBreak, StringComparison.Ordinal) || bare.Length == 0) Flush();
				else Append(bare, false);
			}
			Flush();
			return paragraphs.ToArray();

			// Local functions

			// Fenced blocks are kept verbatim; other paragraphs lose their images and tables are dropped.
			void Flush() {
				string text = paragraph.ToString().Trim();
				paragraph.Length = 0;
				if(text.Length == 0) return;
				if(!text.StartsWith(CodeFence, StringComparison.Ordinal) && !text.StartsWith(FormulaFence, StringComparison.Ordinal)) {
					text = _images.Replace(text, String.Empty).Trim();
					if(text.Length == 0) return;
					// Tables are dropped from summaries entirely.
					if(text[0] == '|') return;
				}
				paragraphs.Add(text);
			}

			void Append(string line, bool verbatim) {
				// Fenced lines keep their line breaks; prose lines are joined with spaces.
				if(paragraph.Length > 0) paragraph.Append(verbatim ? "\n" : " ");
				paragraph.Append(line);
			}
		}

		/// <summary>A budget's worth of whole sentences from one paragraph that overruns it.</summary>
		private static string ReadSentences(string paragraph, int availableBudget) {
			bool[] splits = MarkSplits(paragraph);
			int furthest = -1;
			for(int i = 0; i < paragraph.Length; i++) {
				if(!IsSentenceEnd(paragraph, i)) continue;
				int end = i + 1;
				// Only sentence ends within the budget count, and the scan stops at the first one
				// beyond it.
				if(end > availableBudget) break;
				// A sentence end inside protected markup is skipped, keeping the last safe one.
				if(!splits[end]) furthest = end;
			}
			return furthest < 0 ? null : paragraph.Substring(0, furthest).TrimEnd();
		}

		/// <summary>Does the sentence stop at this point?</summary>
		/// <remarks>
		/// A sentence end is a stop followed by whitespace and then the end of the text, an upper-case
		/// letter, a digit or the opening of markup.
		/// </remarks>
		private static bool IsSentenceEnd(string text, int index) {
			char c = text[index];
			if(c != '.' && c != '!' && c != '?') return false;
			int next = index + 1;
			// A stop must be followed by whitespace or the end, so "3.5" or a URL is not a
			// sentence end.
			if(next < text.Length && !Char.IsWhiteSpace(text[next])) return false; // e.g. "e.g.x", and a stop inside a URL or a decimal number
			while(next < text.Length && Char.IsWhiteSpace(text[next])) next++;
			if(next >= text.Length) return true;
			char follow = text[next];
			if(Char.IsUpper(follow)) return true;
			if(Char.IsDigit(follow)) return true;
			return _openers.IndexOf(follow) >= 0; // " (This takes..." and "…end. [A link"
		}

		/// <summary>Mark every position at which text must not be split mid-way through something.</summary>
		/// <remarks>
		/// A link definition contains whitespace, and so does <c>$microbe$ ($microbes$)</c>, so a break
		/// at any space is not safe.
		/// </remarks>
		private static bool[] MarkSplits(string text) {
			// One longer than the text so a cut at the very end can be looked up.
			bool[] splits = new bool[text.Length + 1];
			// Marks positions after the opener up to and including the closer; the opener itself
			// stays splittable.
			void Protect(int from, int upto) { for(int j = from + 1; j <= upto && j < splits.Length; j++) splits[j] = true; }
			for(int i = 0; i < text.Length; i++) {
				char c = text[i];
				if(c == '`') {
					int length = 1;
					while(i + length < text.Length && text[i + length] == '`') length++;
					// Three or more backticks only form a block fence at the start of the text or
					// a line.
					bool block = length >= 3 && (i == 0 || text[i - 1] == '\n');
					string token = block ? CodeFence : new string('`', length);
					int close = text.IndexOf(token, i + length, StringComparison.Ordinal);
					if(close < 0 && !block) continue; // An unclosed inline code span cannot cut anything through
					// An unclosed block fence protects everything to the end of the text.
					int last = close < 0 ? text.Length - 1 : close + token.Length - 1;
					Protect(i, last);
					i = last;
				} else if(c == '$' && (i == 0 || text[i - 1] != '\\')) {
					if(!Database.TryReadFormula(text, i, out int close)) continue;
					Protect(i, close);
					i = close;
				} else if(c == '[' || c == '!' && i + 1 < text.Length && text[i + 1] == '[') {
					int close = text.IndexOf(']', i);
					if(close < 0) continue;
					int last = close;
					if(close + 1 < text.Length && text[close + 1] == '(') {
						int paren = text.IndexOf(')', close + 1);
						if(paren >= 0) last = paren;
					}
					Protect(i, last);
					i = last;
				}
			}
			return splits;
		}

		/// <summary>Mark a cut text with an ellipsis, replacing a final full stop.</summary>
		private static string Ellipsis(string text) {
			text = text.TrimEnd();
			// Replaces a final full stop so the result does not end in ".…".
			if(text.EndsWith(".", StringComparison.Ordinal)) text = text.Substring(0, text.Length - 1);
			return text + "…";
		}

		/// <summary>Rejoin paragraphs as blank-line separated, ready to be re-split unchanged.</summary>
		private static string Join(string[] paragraphs) {
			StringBuilder sb = new StringBuilder();
			foreach(string part in paragraphs) { if(sb.Length > 0) sb.Append("\n\n"); sb.Append(part); }
			return sb.ToString();
		}
	}
}
