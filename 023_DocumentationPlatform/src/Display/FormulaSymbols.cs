using System;
using System.Collections.Generic;

namespace DocumentationPlatform.Display
{
	/// <summary>
	/// Static tables and helpers for formula commands.
	/// </summary>
	internal static class FormulaSymbols
	{
		/// <summary>A command that maps to a literal glyph, plus how it must be typeset.</summary>
		internal struct Symbol
		{
			/// <summary>
			/// Text placed in the output, which may be several characters, as in "lim sup" or
			/// "arcsin".
			/// </summary>
			public readonly string Glyph;
			public readonly FormulaKind Kind;
			/// <summary>
			/// True only for the sums, products, big set operators and the limit-like words (lim,
			/// max, min, sup, inf and the lim sup/lim inf pair); the integral entries leave it
			/// false.
			/// </summary>
			public readonly bool Limits;

			/// <summary>
			/// limits defaults to false, so most table entries pass just the glyph and kind.
			/// </summary>
			public Symbol(string glyph, FormulaKind kind, bool limits = false)
			{
				Glyph = glyph;
				Kind = kind;
				Limits = limits;
			}
		}

		/// <summary>A diacritic command. <c>Glyph</c> is what is drawn, or <c>null</c>
		/// when the accent is a rule drawn by the layout (<c>\bar</c>, <c>\overline</c>, <c>\underline</c>).</summary>
		internal struct Accent
		{
			/// <summary>
			/// Null for bar, overline and underline, the three entries that also set Rule; every
			/// other accent supplies a printable character.
			/// </summary>
			public readonly string Glyph;
			/// <summary>
			/// Set for bar, overline, underline, widehat and widetilde; hat and tilde share glyphs
			/// with widehat and widetilde and differ from them only by this flag.
			/// </summary>
			public readonly bool Stretchy;
			/// <summary>
			/// Left at its default of true for all entries except overline and underline, which is
			/// the only field separating bar from overline.
			/// </summary>
			public readonly bool Tucked;
			/// <summary>
			/// Only underline sets this.
			/// </summary>
			public readonly bool Below;
			public readonly bool Rule;

			/// <summary>
			/// tucked defaults to true and below and rule to false, so most accents in the table
			/// give only a glyph and the stretchy flag.
			/// </summary>
			public Accent(string glyph, bool stretchy, bool tucked = true, bool below = false, bool rule = false)
			{
				Glyph = glyph;
				Stretchy = stretchy;
				Tucked = tucked;
				Below = below;
				Rule = rule;
			}
		}

		/// <summary>Commands that introduce literal text rather than mathematics (<c>\text</c>, <c>\operatorname</c>).</summary>
		private static readonly string[] _verbatim =
		{
			"text", "textrm", "textit", "textbf", "mathrm", "mathbf", "mathit", "mathsf", "mathtt", "operatorname", "mathbb"
		};

		/// <summary>Double-struck letters that the Unicode mathematical double-struck block does not cover.</summary>
		private static readonly Dictionary<char, string> _doubleStruck = new Dictionary<char, string>
		{
			{ 'C', "\u2102" }, { 'H', "\u210D" }, { 'N', "\u2115" }, { 'P', "\u2119" }, { 'Q', "\u211A" },
			{ 'R', "\u211D" }, { 'Z', "\u2124" }
		};

		/// <summary>Explicit math space widths, in ems.</summary>
		private static readonly Dictionary<string, string> _spaces = new Dictionary<string, string>
		{
			{ ",", "0.167em" }, { ":", "0.222em" }, { ";", "0.278em" }, { "!", "-0.167em" },
			{ " ", "0.25em" }, { "enspace", "0.5em" }, { "quad", "1em" }, { "qquad", "2em" }
		};

		/// <summary>Diacritic commands.</summary>
		private static readonly Dictionary<string, Accent> _accents = new Dictionary<string, Accent>
		{
			{ "hat", new Accent("^", false) }, { "bar", new Accent(null, true, true, false, true) },
			{ "vec", new Accent("\u2192", false) }, { "tilde", new Accent("~", false) },
			{ "dot", new Accent("\u02D9", false) }, { "ddot", new Accent("\u00A8", false) },
			{ "acute", new Accent("\u00B4", false) }, { "grave", new Accent("`", false) },
			{ "check", new Accent("\u02C7", false) }, { "breve", new Accent("\u02D8", false) },
			{ "widehat", new Accent("^", true) }, { "widetilde", new Accent("~", true) },
			{ "overline", new Accent(null, true, false, false, true) }, { "underline", new Accent(null, true, false, true, true) }
		};

		/// <summary>Delimiters used after <c>\left</c>/<c>\right</c>; the empty string is a null delimiter.</summary>
		private static readonly Dictionary<string, string> _delimiterChars = new Dictionary<string, string>
		{
			{ "(", "(" }, { ")", ")" }, { "[", "[" }, { "]", "]" }, { "|", "|" }, { "/", "/" }, { ".", "" }
		};

		/// <summary>
		/// Delimiters named by a backslash command. "|" here means the escaped bar and maps to a
		/// double bar, while the same key in the character table maps to a single bar. Braces
		/// appear only in this table, so a bare "{" looked up with macro false is not found.
		/// </summary>
		private static readonly Dictionary<string, string> _delimiterMacros = new Dictionary<string, string>
		{
			{ "{", "{" }, { "}", "}" }, { "|", "‖" }, { "lbrace", "{" }, { "rbrace", "}" }, { "lbrack", "[" }, { "rbrack", "]" },
			{ "vert", "|" }, { "Vert", "‖" }, { "langle", "⟨" }, { "rangle", "⟩" }, { "lceil", "⌈" }, { "rceil", "⌉" },
			{ "lfloor", "⌊" }, { "rfloor", "⌋" }, { "uparrow", "↑" }, { "downarrow", "↓" }, { "backslash", "\\" }
		};

		/// <summary>
		/// Greek letters and constants such as infty or hbar are Identifier; binary operators,
		/// relations, arrows, quantifiers, dots and big operators are Operator; named functions
		/// such as sin or log are Function. Several keys are aliases with the same glyph (le and
		/// leq, ne and neq, to and rightarrow, wedge and land). The escaped characters &amp;, %, #,
		/// $ and _ map to themselves.
		/// </summary>
		private static readonly Dictionary<string, Symbol> _symbols = new Dictionary<string, Symbol>
		{
			{ "alpha", new Symbol("α", FormulaKind.Identifier) },
			{ "beta", new Symbol("β", FormulaKind.Identifier) },
			{ "gamma", new Symbol("γ", FormulaKind.Identifier) },
			{ "delta", new Symbol("δ", FormulaKind.Identifier) },
			{ "epsilon", new Symbol("ϵ", FormulaKind.Identifier) },
			{ "varepsilon", new Symbol("ε", FormulaKind.Identifier) },
			{ "zeta", new Symbol("ζ", FormulaKind.Identifier) },
			{ "eta", new Symbol("η", FormulaKind.Identifier) },
			{ "theta", new Symbol("θ", FormulaKind.Identifier) },
			{ "vartheta", new Symbol("ϑ", FormulaKind.Identifier) },
			{ "iota", new Symbol("ι", FormulaKind.Identifier) },
			{ "kappa", new Symbol("κ", FormulaKind.Identifier) },
			{ "lambda", new Symbol("λ", FormulaKind.Identifier) },
			{ "mu", new Symbol("μ", FormulaKind.Identifier) },
			{ "nu", new Symbol("ν", FormulaKind.Identifier) },
			{ "xi", new Symbol("ξ", FormulaKind.Identifier) },
			{ "pi", new Symbol("π", FormulaKind.Identifier) },
			{ "varpi", new Symbol("ϖ", FormulaKind.Identifier) },
			{ "rho", new Symbol("ρ", FormulaKind.Identifier) },
			{ "varrho", new Symbol("ϱ", FormulaKind.Identifier) },
			{ "sigma", new Symbol("σ", FormulaKind.Identifier) },
			{ "varsigma", new Symbol("ς", FormulaKind.Identifier) },
			{ "tau", new Symbol("τ", FormulaKind.Identifier) },
			{ "upsilon", new Symbol("υ", FormulaKind.Identifier) },
			{ "phi", new Symbol("ϕ", FormulaKind.Identifier) },
			{ "varphi", new Symbol("φ", FormulaKind.Identifier) },
			{ "chi", new Symbol("χ", FormulaKind.Identifier) },
			{ "psi", new Symbol("ψ", FormulaKind.Identifier) },
			{ "omega", new Symbol("ω", FormulaKind.Identifier) },
			{ "Gamma", new Symbol("Γ", FormulaKind.Identifier) },
			{ "Delta", new Symbol("Δ", FormulaKind.Identifier) },
			{ "Theta", new Symbol("Θ", FormulaKind.Identifier) },
			{ "Lambda", new Symbol("Λ", FormulaKind.Identifier) },
			{ "Xi", new Symbol("Ξ", FormulaKind.Identifier) },
			{ "Pi", new Symbol("Π", FormulaKind.Identifier) },
			{ "Sigma", new Symbol("Σ", FormulaKind.Identifier) },
			{ "Upsilon", new Symbol("Υ", FormulaKind.Identifier) },
			{ "Phi", new Symbol("Φ", FormulaKind.Identifier) },
			{ "Psi", new Symbol("Ψ", FormulaKind.Identifier) },
			{ "Omega", new Symbol("Ω", FormulaKind.Identifier) },
			{ "times", new Symbol("×", FormulaKind.Operator) }, { "div", new Symbol("÷", FormulaKind.Operator) },
			{ "pm", new Symbol("±", FormulaKind.Operator) }, { "mp", new Symbol("∓", FormulaKind.Operator) },
			{ "cdot", new Symbol("⋅", FormulaKind.Operator) }, { "ast", new Symbol("∗", FormulaKind.Operator) },
			{ "star", new Symbol("⋆", FormulaKind.Operator) }, { "circ", new Symbol("∘", FormulaKind.Operator) },
			{ "bullet", new Symbol("∙", FormulaKind.Operator) }, { "oplus", new Symbol("⊕", FormulaKind.Operator) },
			{ "ominus", new Symbol("⊖", FormulaKind.Operator) }, { "otimes", new Symbol("⊗", FormulaKind.Operator) },
			{ "cup", new Symbol("∪", FormulaKind.Operator) }, { "cap", new Symbol("∩", FormulaKind.Operator) },
			{ "setminus", new Symbol("∖", FormulaKind.Operator) }, { "wedge", new Symbol("∧", FormulaKind.Operator) },
			{ "land", new Symbol("∧", FormulaKind.Operator) }, { "vee", new Symbol("∨", FormulaKind.Operator) },
			{ "lor", new Symbol("∨", FormulaKind.Operator) }, { "neg", new Symbol("¬", FormulaKind.Operator) },
			{ "lnot", new Symbol("¬", FormulaKind.Operator) }, { "le", new Symbol("≤", FormulaKind.Operator) },
			{ "leq", new Symbol("≤", FormulaKind.Operator) }, { "ge", new Symbol("≥", FormulaKind.Operator) },
			{ "geq", new Symbol("≥", FormulaKind.Operator) }, { "ne", new Symbol("≠", FormulaKind.Operator) },
			{ "neq", new Symbol("≠", FormulaKind.Operator) }, { "approx", new Symbol("≈", FormulaKind.Operator) },
			{ "equiv", new Symbol("≡", FormulaKind.Operator) }, { "cong", new Symbol("≅", FormulaKind.Operator) },
			{ "sim", new Symbol("∼", FormulaKind.Operator) }, { "simeq", new Symbol("≃", FormulaKind.Operator) },
			{ "propto", new Symbol("∝", FormulaKind.Operator) }, { "ll", new Symbol("≪", FormulaKind.Operator) },
			{ "gg", new Symbol("≫", FormulaKind.Operator) }, { "in", new Symbol("∈", FormulaKind.Operator) },
			{ "notin", new Symbol("∉", FormulaKind.Operator) }, { "ni", new Symbol("∋", FormulaKind.Operator) },
			{ "subset", new Symbol("⊂", FormulaKind.Operator) }, { "subseteq", new Symbol("⊆", FormulaKind.Operator) },
			{ "supset", new Symbol("⊃", FormulaKind.Operator) }, { "supseteq", new Symbol("⊇", FormulaKind.Operator) },
			{ "perp", new Symbol("⊥", FormulaKind.Operator) }, { "parallel", new Symbol("∥", FormulaKind.Operator) },
			{ "mid", new Symbol("∣", FormulaKind.Operator) }, { "nmid", new Symbol("∤", FormulaKind.Operator) },
			{ "&", new Symbol("&", FormulaKind.Operator) }, { "%", new Symbol("%", FormulaKind.Operator) },
			{ "#", new Symbol("#", FormulaKind.Operator) }, { "$", new Symbol("$", FormulaKind.Operator) },
			{ "_", new Symbol("_", FormulaKind.Operator) }, { "to", new Symbol("→", FormulaKind.Operator) },
			{ "rightarrow", new Symbol("→", FormulaKind.Operator) }, { "leftarrow", new Symbol("←", FormulaKind.Operator) },
			{ "gets", new Symbol("←", FormulaKind.Operator) }, { "leftrightarrow", new Symbol("↔", FormulaKind.Operator) },
			{ "Rightarrow", new Symbol("⇒", FormulaKind.Operator) }, { "Leftarrow", new Symbol("⇐", FormulaKind.Operator) },
			{ "Leftrightarrow", new Symbol("⇔", FormulaKind.Operator) }, { "mapsto", new Symbol("↦", FormulaKind.Operator) },
			{ "infty", new Symbol("∞", FormulaKind.Identifier) }, { "partial", new Symbol("∂", FormulaKind.Identifier) },
			{ "nabla", new Symbol("∇", FormulaKind.Identifier) }, { "emptyset", new Symbol("∅", FormulaKind.Identifier) },
			{ "varnothing", new Symbol("∅", FormulaKind.Identifier) }, { "forall", new Symbol("∀", FormulaKind.Operator) },
			{ "exists", new Symbol("∃", FormulaKind.Operator) }, { "angle", new Symbol("∠", FormulaKind.Identifier) },
			{ "degree", new Symbol("°", FormulaKind.Operator) }, { "prime", new Symbol("′", FormulaKind.Operator) },
			{ "ell", new Symbol("ℓ", FormulaKind.Identifier) }, { "Re", new Symbol("ℜ", FormulaKind.Identifier) },
			{ "Im", new Symbol("ℑ", FormulaKind.Identifier) }, { "aleph", new Symbol("ℵ", FormulaKind.Identifier) },
			{ "hbar", new Symbol("ℏ", FormulaKind.Identifier) }, { "dots", new Symbol("…", FormulaKind.Operator) },
			{ "ldots", new Symbol("…", FormulaKind.Operator) }, { "cdots", new Symbol("⋯", FormulaKind.Operator) },
			{ "vdots", new Symbol("⋮", FormulaKind.Operator) }, { "ddots", new Symbol("⋱", FormulaKind.Operator) },
			{ "sum", new Symbol("∑", FormulaKind.Operator, true) }, { "prod", new Symbol("∏", FormulaKind.Operator, true) },
			{ "coprod", new Symbol("∐", FormulaKind.Operator, true) }, { "bigcup", new Symbol("⋃", FormulaKind.Operator, true) },
			{ "bigcap", new Symbol("⋂", FormulaKind.Operator, true) }, { "bigoplus", new Symbol("⨁", FormulaKind.Operator, true) },
			{ "bigotimes", new Symbol("⨂", FormulaKind.Operator, true) }, { "lim", new Symbol("lim", FormulaKind.Operator, true) },
			{ "limsup", new Symbol("lim sup", FormulaKind.Operator, true) }, { "liminf", new Symbol("lim inf", FormulaKind.Operator, true) },
			{ "max", new Symbol("max", FormulaKind.Operator, true) }, { "min", new Symbol("min", FormulaKind.Operator, true) },
			{ "sup", new Symbol("sup", FormulaKind.Operator, true) }, { "inf", new Symbol("inf", FormulaKind.Operator, true) },
			{ "int", new Symbol("∫", FormulaKind.Operator) }, { "iint", new Symbol("∬", FormulaKind.Operator) },
			{ "iiint", new Symbol("∭", FormulaKind.Operator) }, { "oint", new Symbol("∮", FormulaKind.Operator) },
			{ "sin", new Symbol("sin", FormulaKind.Function) }, { "cos", new Symbol("cos", FormulaKind.Function) },
			{ "tan", new Symbol("tan", FormulaKind.Function) }, { "cot", new Symbol("cot", FormulaKind.Function) },
			{ "sec", new Symbol("sec", FormulaKind.Function) }, { "csc", new Symbol("csc", FormulaKind.Function) },
			{ "arcsin", new Symbol("arcsin", FormulaKind.Function) }, { "arccos", new Symbol("arccos", FormulaKind.Function) },
			{ "arctan", new Symbol("arctan", FormulaKind.Function) }, { "sinh", new Symbol("sinh", FormulaKind.Function) },
			{ "cosh", new Symbol("cosh", FormulaKind.Function) }, { "tanh", new Symbol("tanh", FormulaKind.Function) },
			{ "log", new Symbol("log", FormulaKind.Function) }, { "ln", new Symbol("ln", FormulaKind.Function) },
			{ "lg", new Symbol("lg", FormulaKind.Function) }, { "exp", new Symbol("exp", FormulaKind.Function) },
			{ "det", new Symbol("det", FormulaKind.Function) }, { "dim", new Symbol("dim", FormulaKind.Function) },
			{ "gcd", new Symbol("gcd", FormulaKind.Function) }, { "deg", new Symbol("deg", FormulaKind.Function) },
			{ "arg", new Symbol("arg", FormulaKind.Function) }, { "ker", new Symbol("ker", FormulaKind.Function) },
			{ "mod", new Symbol("mod", FormulaKind.Function) }
		};

		/// <summary>Whether the command names literal text rather than mathematics.</summary>
		public static bool IsVerbatimMacro(string name)
		{
			// Linear scan over eleven names using ordinal, case-sensitive string equality, so
			// "Text" returns false. A null name compares unequal to every entry and also yields
			// false.
			foreach (string verbatim in _verbatim)
			{
				if (name == verbatim)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Maps letters to blackboard bold. The seven letters the Unicode
		/// mathematical double-struck block omits (ℂ ℍ ℕ ℙ ℚ ℝ ℤ) use their dedicated codepoints.
		/// </summary>
		public static string ToDoubleStruck(string letters)
		{
			// Capacity is doubled because each mapped letter lies outside the Basic Multilingual
			// Plane and takes a surrogate pair of two UTF-16 chars. A null argument throws at
			// letters.Length.
			var builder = new System.Text.StringBuilder(letters.Length * 2);
			foreach (char c in letters)
			{
				string omitted;
				// The exception table must be checked before the range arithmetic, because those
				// seven capitals fall on reserved code points in the mathematical double-struck
				// block. For example, 'R' yields U+211D from the table, while 'B' yields 0x1D538 +
				// 1 = 0x1D539.
				if (_doubleStruck.TryGetValue(c, out omitted))
					builder.Append(omitted);
				else if (c >= 'A' && c <= 'Z')
					builder.Append(char.ConvertFromUtf32(0x1D538 + (c - 'A')));
				else if (c >= 'a' && c <= 'z')
					builder.Append(char.ConvertFromUtf32(0x1D552 + (c - 'a')));
				else
					builder.Append(c);
			}

			// Characters outside A–Z and a–z pass through unchanged, so "R2" becomes "ℝ2" and
			// lowercase 'z' maps to 0x1D552 + 25 = 0x1D56B.
			return builder.ToString();
		}

		/// <summary>
		/// Case-sensitive: "Gamma" and "gamma" are separate entries. An unknown name returns false
		/// with a default Symbol whose Glyph is null.
		/// </summary>
		public static bool TryGetSymbol(string name, out Symbol symbol)
		{
			return _symbols.TryGetValue(name, out symbol);
		}

		/// <summary>
		/// Widths are strings with an em unit, ready to pass on as-is. The " " key is the escaped
		/// space, and "!" is the only negative width, for example -0.167em.
		/// </summary>
		public static bool TryGetSpace(string name, out string width)
		{
			return _spaces.TryGetValue(name, out width);
		}

		/// <summary>
		/// An unknown name returns false with a default Accent, meaning a null glyph and all flags
		/// false. That looks like a rule-less accent with nothing to draw, so callers must check
		/// the return value.
		/// </summary>
		public static bool TryGetAccent(string name, out Accent accent)
		{
			return _accents.TryGetValue(name, out accent);
		}

		/// <summary>Returns the delimiter for <c>\left</c>/<c>\right</c>; empty string means null delimiter.</summary>
		public static bool TryGetDelimiter(string name, bool macro, out string glyph)
		{
			// macro picks the table. "|" gives "|" with macro false and "‖" with macro true. "."
			// gives the empty string, which marks a null delimiter rather than a failed lookup. A
			// miss returns false and leaves glyph null.
			return (macro ? _delimiterMacros : _delimiterChars).TryGetValue(name, out glyph);
		}
	}

	/// <summary>
	/// Carries a file path together with the image hot spots that handlers collect for it. The list
	/// only grows, and readers get a copy.
	/// </summary>
	public sealed class HotSpotsEventArgs : EventArgs
	{
		/// <summary>
		/// Created in the constructor and changed only by AddHotSpot. Nothing removes entries.
		/// </summary>
		private readonly List<ImageHotSpot> _list;

		/// <summary>
		/// The path is stored as given, without validation, and the hot spot list starts empty.
		/// </summary>
		public HotSpotsEventArgs(String filePath)
		{
			this.FilePath = filePath;
			_list = new List<ImageHotSpot>();
		}

		/// <summary>
		/// The private setter means only the constructor assigns the path.
		/// </summary>
		public String FilePath
		{
			get;
			private set;
		}

		public ImageHotSpot[] HotSpots
		{
			// Each read allocates a new array. Editing the returned array does not touch the list,
			// and hot spots added later do not appear in an array already returned.
			get { return _list.ToArray(); }
		}

		public int HotSpotCount
		{
			// Reads the list count directly, avoiding the copy that HotSpots makes.
			get { return _list.Count; }
		}

		public void AddHotSpot(ImageHotSpot spot)
		{
			// Null is silently ignored, so HotSpotCount counts only real spots. No duplicate check
			// is made, so the same instance added twice counts twice.
			if (spot != null)
				_list.Add(spot);
		}
	}
}
