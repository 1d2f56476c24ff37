using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Eto.Drawing;

using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Expressions;
using Grasshopper2.Extensions;

using GrasshopperIO;

using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper2.Display
{
	/// <summary>
	/// Implements display rules as can be found in a list of strings.
	/// </summary>
	[IoId("00000000-08c9-4c81-9652-f4e3c90c6f06")]
	public sealed class DisplayRules : IEquatable<DisplayRules>, IStorable
	{
		/// <summary>
		/// Rules are kept in file order; every query walks them from the end, so a later line
		/// overrides an earlier one for the same object.
		/// </summary>
		private readonly DisplayRule[] _rules;

		/// <summary>
		/// Creates a new instance of <see cref="DisplayRules"/> with some initial
		/// rules. If no rules are given, the instance will be empty.
		/// </summary>
		public DisplayRules(params DisplayRule[] rules)
		{
			// The incoming array is duplicated so the caller cannot change the rules after the
			// flags below have been computed from them.
			_rules = rules?.Duplicate() ?? new DisplayRule[0];

			CitesOtherRules = false;
			ContainsShowRules = false;
			ContainsHideRules = false;
			ContainsTintRules = false;
			ContainsPointRules = false;
			ContainsCurveRules = false;
			// These flags let each query return early without scanning; Note rules set none of
			// them.
			for (int r = 0; r < _rules.Length; r++)
			{
				switch (_rules[r].Command)
				{
					case RuleCommand.Cite:
						CitesOtherRules = true;
						break;
					case RuleCommand.Show:
						ContainsShowRules = true;
						break;
					case RuleCommand.Hide:
						ContainsHideRules = true;
						break;
					case RuleCommand.Tint:
						ContainsTintRules = true;
						break;
					case RuleCommand.Fade:
						// As far as we know, there are no functional
						// difference between tinting and fading, and we don't
						// support transparency at the moment.
						ContainsTintRules = true;
						break;
					case RuleCommand.Wipe:
						// As far as we know, there are no functional
						// difference between tinting and wiping.
						ContainsTintRules = true;
						break;
					case RuleCommand.Wide:
						ContainsCurveRules = true;
						break;
					case RuleCommand.Dash:
						ContainsCurveRules = true;
						break;
					case RuleCommand.Icon:
						ContainsPointRules = true;
						break;
					case RuleCommand.Size:
						ContainsPointRules = true;
						break;
				}
			}
		}

		/// <summary>
		/// Instantiates a new instance of <see cref="DisplayRules"/> from a binary archive.
		/// </summary>
		public DisplayRules(IReader reader) : this(reader.StringArray("List").Convert(s => DisplayRule.Parse(s, out _))) { }
		/// <summary>
		/// Only the user text of each rule is stored, and reading re-parses it, so whatever Parse
		/// produces from that text is what comes back.
		/// </summary>
		void IStorable.Store(IWriter writer)
		{
			string[] userText = _rules.Convert(r => r.UserText);
			writer.StringArray("List", userText);
		}

		/// <summary>
		/// Parses a series of lines where each line is a single display rule.
		/// </summary>
		public static DisplayRules Parse(string text)
		{
			// Lines that fail to parse are dropped, so the resulting count can be lower than the
			// number of lines.
			string[] lines = text.SplitLines();

			var rules = new List<DisplayRule>(lines.Length);
			for (int i = 0; i < lines.Length; i++)
			{
				var r = DisplayRule.Parse(lines[i], out _);
				if (r is not null)
					rules.Add(r);
			}

			return new DisplayRules(rules.ToArray());
		}

		/// <summary>
		/// Empty display ruleset instance, cannot be changed.
		/// </summary>
		public static readonly DisplayRules Empty = new();

		/// <summary>
		/// If true, this instance is empty, which means it has no command rules.
		/// If the instance has comments, it is considered empty. 
		/// </summary>
		public bool IsEmpty => Count == 0;

		/// <summary>
		/// True if there are no rules, or if all rules are comments.
		/// </summary>
		public bool IsBlank
		{
			get
			{
				// A rules array can never be null once constructed, so the null part of this test
				// only matters for the empty case.
				if (_rules.IsNullOrEmpty()) return true;
				foreach (var r in _rules)
					if (r.Command != RuleCommand.Note)
						return false;
				return true;
			}
		}

		/// <summary>
		/// Gets the total number of rules, including comments. 
		/// </summary>
		public int Count => _rules.Length;

		/// <summary>
		/// Access rules by index. Comment rules (lines beginning in //) are also considered.
		/// </summary>
		public DisplayRule this[int index] => _rules[index];

		/// <summary>
		/// Return the full set of rules as a series of lines (seperated by
		/// <see cref="Environment.NewLine"/>).
		/// </summary>
		public override string ToString()
		{
			var b = new StringBuilder();
			if (!_rules.IsNullOrEmpty())
				for (int i = 0; i < _rules.Length; i++)
				{
					if (i > 0) b.AppendLine();
					b.Append(_rules[i].UserText);
				}
			return b.ToString();
		}

		/// <summary>
		/// The hash comes from the joined user text, which matches Equals as long as equal rule
		/// texts give equal flags.
		/// </summary>
		public override int GetHashCode() => ToString().GetHashCode();
		public override bool Equals(object? obj) => obj is DisplayRules xs && Equals(xs);
		public bool Equals(DisplayRules? other)
		{
			// A null rule set compares equal to any instance that has no rules, comments included.
			if (other is null) return IsEmpty;

			if (this.ContainsHideRules != other.ContainsHideRules)
				return false;
			if (this.ContainsShowRules != other.ContainsShowRules)
				return false;
			if (this.ContainsTintRules != other.ContainsTintRules)
				return false;
			if (this.CitesOtherRules != other.CitesOtherRules)
				return false;
			// The flag comparisons above are cheap early-outs; the per-line text comparison
			// decides the result.
			if (this._rules.Length != other._rules.Length)
				return false;
			for (int i = 0; i < _rules.Length; i++)
			{
				if (!string.Equals(this._rules[i].UserText, other._rules[i].UserText, StringComparison.InvariantCulture))
					return false;
			}

			return true;
		}
		/// <summary>
		/// Same as Equals but compares parsed rules instead of their text, so formatting
		/// differences may not count.
		/// </summary>
		public bool EqualsFunctional(DisplayRules? other)
		{
			if (other is null) return IsEmpty;

			if (this.ContainsHideRules != other.ContainsHideRules)
				return false;
			if (this.ContainsShowRules != other.ContainsShowRules)
				return false;
			if (this.ContainsTintRules != other.ContainsTintRules)
				return false;
			if (this.CitesOtherRules != other.CitesOtherRules)
				return false;
			if (this._rules.Length != other._rules.Length)
				return false;
			for (int i = 0; i < _rules.Length; i++)
			{
				if (!this._rules[i].Equals(other._rules[i]))
					return false;
			}

			return true;
		}

		/// <summary>
		/// True if this instance holds any HIDE rules, or false if all rules
		/// are comments or Cite commands.
		/// </summary>
		public bool ContainsHideRules { get; }
		/// <summary>
		/// True if this instance holds any SHOW rules, or false if all rules
		/// are comments or Cite commands.
		/// </summary>
		public bool ContainsShowRules { get; }
		/// <summary>
		/// True if this instance holds any TINT rules, or false if all rules
		/// are comments or Cite commands.
		/// </summary>
		public bool ContainsTintRules { get; }
		/// <summary>
		/// True if this instance holds any commands that alter points (such as
		/// icon or size), or false if all rules are comments, or relate only to
		/// microscope rendering.
		/// </summary>
		public bool ContainsPointRules { get; }
		/// <summary>
		/// True if this instance holds any commands that alter curves (such as
		/// Wide or Dash or Arrow), or false if all rules are comments, or
		/// relate only to microscope rendering.
		/// </summary>
		public bool ContainsCurveRules { get; }
		/// <summary>
		/// True if this instance requires a subsequent cite to be fully
		/// resolved. This implies this instance currently has dangling cite
		/// operations.
		/// </summary>
		public bool CitesOtherRules { get; }

		/// <summary>
		/// Returns this same instance when there is nothing to resolve; otherwise it builds a new
		/// set with the cites expanded and comments removed.
		/// </summary>
		public DisplayRules Compile(IDictionary<string, DisplayRules> pool)
		{
			if (!CitesOtherRules) return this;
			return Compile(pool, null, new string[0]);
		}

		DisplayRules Compile(IDictionary<string, DisplayRules> pool,
			IDictionary<string, DisplayRules>? standard, string[] filter)
		{
			var _rules = this._rules;
			// Walking backwards means that inserting the expanded rules at i never shifts the
			// indices that are still to be visited.
			for (int i = _rules.Length - 1; i >= 0; i--)
            {
				var cmd = _rules[i].Command;
				switch (cmd)
				{
					// Comments are removed while compiling, so a compiled set holds only command
					// lines, plus the notes inserted below.
					case RuleCommand.Note: _rules = _rules.RemoveAt(i); break;

					case RuleCommand.Cite:
						string name = _rules[i].Argument?.Code!;
						_rules = _rules.RemoveAt(i);
						if (IsAllowed(name))
						{
							if (pool.TryGetValue(name, out var set))
            				{
								// The cited name is added to the filter before recursing, so a
								// chain like A cites B cites A stops at the second A.
								set = set.Compile(pool, standard, filter.Append(name));
								_rules = _rules.Insert(i, set._rules);
							}
							else
							{
								// The standard rule files are read from disk only once per
								// compile, and only when some cite is missing from the pool.
								standard ??= GetStandardRules();
								if (standard.TryGetValue(name, out var std))
								{
									std = std.Compile(pool, standard, filter.Append(name));
									_rules = _rules.Insert(i, std._rules);
								}
								else
								{
									// An unresolved cite is replaced by a comment instead of
									// failing, so the rest of the set still compiles.
									var note = DisplayRule.Parse($"// Dangling Cite command for '{name}'.", out _)!;
									_rules = _rules.Insert(i, note);
								}
							}
						}
						else
						{
							var err = DisplayRule.Parse($"// Cyclical display rule citation detected centred on '{name}'.", out _)!;
							_rules = _rules.Insert(i, err);
						}

						break;
				}
			}

			return new DisplayRules(_rules);

			// Names are compared ignoring case, unlike the exact lookups in the pool and standard
			// dictionaries.
			bool IsAllowed(string n)
            {
				for (int i = 0; i < filter.Length; i++)
					if (string.Equals(n, filter[i], StringComparison.OrdinalIgnoreCase))
						return false;
				return true;
            }
		}

		internal static Dictionary<string, DisplayRules> GetStandardRules()
		{
			var rules = new Dictionary<string, DisplayRules>();
			try
			{
				// Each file is parsed on its own try, so one bad file is logged and skipped while
				// the others still load.
				foreach (string filePath in Directory.GetFiles(Folders.DisplayRulesFolder, "*.txt"))
				{
					try
					{
						var set = Parse(File.ReadAllText(filePath));
						// Sets that hold only comments are left out. Adding two files with the
						// same name would throw and be logged as well.
						if (!set.IsBlank)
							rules.Add(Path.GetFileNameWithoutExtension(filePath), set);
					}
					catch (Exception ex) { Logger.Add(ex, "DisplayRules.GetStandardRules()"); }
				}
			}
			catch (Exception ex) { Logger.Add(ex, "DisplayRules.GetStandardRules()"); }
			return rules;
		}

		internal static DisplayRules? GetStandardRules(string name)
        {
			try
			{
				foreach (string filePath in Directory.GetFiles(Folders.DisplayRulesFolder, "*.txt"))
				{
					// This lookup is case-sensitive, even though the cycle filter above ignores
					// case.
					if (string.Equals(name, Path.GetFileNameWithoutExtension(filePath), StringComparison.InvariantCulture))
					{
						var set = Parse(File.ReadAllText(filePath));
						if (!set.IsBlank) return set;
					}
				}
			}
			catch (Exception ex) { Logger.Add(ex, "DisplayRules.GetStandardRules(string name)"); }
			return null;
		}

		/// <summary>
		/// Checks if any relevant hide rules apply for the given object.
		/// </summary>
		/// <remarks>
		/// Hide rules are secondary to other visibility flags such as lock
		/// state and pseudo-visibility. This routine will only test the value
		/// of a relevant hide streak without inspecting the visibility state
		/// reported by the object itself.
		/// </remarks>
		public bool DoesHide(MetaData meta)
        {
			if (!ContainsHideRules) return false;

			// The last matching Hide or Show wins. For example, "hide all" followed by "show X"
			// shows X.
			for (int i = _rules.Length - 1; i >= 0; i--)
				switch (_rules[i].Command)
				{
					case RuleCommand.Hide:
						if (_rules[i].Filter.Applies(meta))
							return true;
						break;
					case RuleCommand.Show:
						if (_rules[i].Filter.Applies(meta))
							return false;
						break;
				}

			return false;
        }

		/// <summary>
		/// Checks if any relevant color rules apply for the given object.
		/// </summary>
		/// <remarks>Tint rules are considered relative to default object
		/// states such as selection states and layer colours.</remarks>
		public bool DoesTint(MetaData meta, out Color colour)
        {
			colour = default;

			if (!ContainsTintRules) return false;

			for (int i = _rules.Length - 1; i >= 0; i--)
            {
				var rule = _rules[i];
				// A matching Wipe that comes later than any Tint cancels it, and the object keeps
				// its default colour.
				if (rule.Command == RuleCommand.Wipe && rule.Filter.Applies(meta))
					return false;

				if (rule.Command == RuleCommand.Tint && rule.Filter.Applies(meta))
					switch (rule.Argument.Type)
					{
						// A Tint with no argument takes its colour from the meta entry named by
						// the filter; if that entry cannot be read, the search carries on with
						// earlier rules.
						case ArgumentType.None:
							var name = rule.Filter.MostRelevantMetaName;
							if (!string.IsNullOrEmpty(name) && meta.Resolve(name!, out colour))
								return true;
							break;
						case ArgumentType.Colour:
							colour = (Color)rule.Argument.Value!;
							return true;
						case ArgumentType.Gradient:
							if (meta.Resolve(rule.Filter.MostRelevantMetaName!, out double xx))
                            {
								colour = ((Grasshopper2.Types.Colour.Gradient)rule.Argument.Value!).ColourAt(xx);
								return true;
                            }
							break;
					}
            }

			return false;
        }

		/// <summary>
		/// Checks if any relevant icon rules apply for the given object.
		/// </summary>
		public bool DoesIcon(MetaData meta, out PointStyle style, out float angle)
		{
			// The value 1000 marks "no icon"; a matching Icon rule that carries this value or a
			// NaN angle returns false and stops the search.
			style = (PointStyle)1000;
			angle = 0.0f;
			if (!ContainsPointRules)
				return false;

			for (int i = _rules.Length - 1; i >= 0; i--)
			{
				if (_rules[i].Command == RuleCommand.Icon && _rules[i].Filter.Applies(meta))
				{
					var tuple = ((PointStyle, float))_rules[i].Argument.Value!;
					style = tuple.Item1;
					angle = tuple.Item2;
					return style != (PointStyle)1000 && !float.IsNaN(angle);
				}
			}
			return false;
		}

		public bool DoesSize(MetaData meta, out float size)
        {
			size = float.NaN;
			if (!ContainsPointRules) return false;

			for (int i = _rules.Length - 1; i >= 0; i--)
            {
				var rule = _rules[i];
				if (rule.Command == RuleCommand.Size && rule.Filter.Applies(meta))
					switch (rule.Argument.Type)
					{
						case ArgumentType.None:
							// Meta-driven sizes are clipped to 1..1000; a literal number that is
							// zero or below returns false and stops the search.
							if (MetaFloatValue(rule, meta, out size))
								return true;
							break;
						case ArgumentType.Number:
							size = (float)_rules[i].Argument.Value!;
							return size > 0.0f;
						case ArgumentType.Expression:
							if (MetaExpression(rule, meta, rule.Filter.MostRelevantMetaName!, out size))
								return true;
							break;
					}
            }

			return false;
        }

		static bool MetaFloatValue(DisplayRule rule, MetaData meta, out float result)
        {
			if (meta.Resolve(rule.Filter.MostRelevantMetaName!, out double x))
            {
				// For example, a meta value of 0.2 becomes 1 and a value of 5000 becomes 1000.
				result = (float)x.Clip(1, 1000);
				return true;
            }
			result = float.NaN;
			return false;
        }

		static bool MetaExpression(DisplayRule rule, MetaData meta, string x, out float result)
        {
			result = float.NaN;

			// Only double, float and int results are accepted; any other result type counts as a
			// failure.
			if (rule.Argument.Value is Expression expression && RuleFilter.ExpressionFilter.EvaluateExpression(expression, meta, x, out var y))
            {
				if (y is double yy) result = (float)yy;
				else if (y is float yf) result = yf;
				else if (y is int yi) result = yi;
				else return false;
				return true;
            }
			return false;
        }

		public bool DoesWide(MetaData meta, out float width)
        {
			width = float.NaN;
			if (!ContainsCurveRules) return false;

			for (int i = _rules.Length - 1; i >= 0; i--)
            {
				var rule = _rules[i];
				if (rule.Command == RuleCommand.Wide && rule.Filter.Applies(meta))
					switch (rule.Argument.Type)
					{
						case ArgumentType.None:
							if (MetaFloatValue(rule, meta, out width))
								return true;
							break;
						case ArgumentType.Number:
							width = (float)_rules[i].Argument.Value!;
							return width > 0.0f;
						case ArgumentType.Expression:
							if (MetaExpression(rule, meta, rule.Filter.MostRelevantMetaName!, out width))
								return true;
							break;
					}
            }

			return false;
        }

		public bool DoesDash(MetaData meta, out Dash8 pattern)
		{
			pattern = null!;
			if (!ContainsCurveRules) return false;

			for (int i = _rules.Length - 1; i >= 0; i--)
			{
				var rule = _rules[i];
				if (rule.Command == RuleCommand.Dash && rule.Filter.Applies(meta))
					switch (rule.Argument.Type)
					{
						case ArgumentType.Dashes:
							pattern = (Dash8)_rules[i].Argument.Value!;
							return true;
						case ArgumentType.Expression:
							// A dash length of 0.1 or less is rejected. A value of 3 gives three
							// units on and three units off.
							if (MetaExpression(rule, meta, rule.Filter.MostRelevantMetaName!, out float dash) && dash > 0.1f)
                            {
								pattern = new(dash, dash, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
								return true;
                            }
							// A matching Dash rule whose expression fails ends the search here;
							// earlier Dash rules are not tried.
							return false;
					}
			}

			return false;
		}
	}
}
