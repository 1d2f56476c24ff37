using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Eto.Drawing;

using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;

namespace Grasshopper.Preview
{
    public sealed class PreviewRules : IEquatable<PreviewRules>
    {
        #region [Static]

        /// <summary>Initialises an empty collection of rules.</summary>
        public static readonly PreviewRules Empty = new PreviewRules();

        /// <summary>
        /// Lines that fail to parse or are comments are dropped quietly; parse errors are
        /// discarded.
        /// </summary>
        public static PreviewRules Parse(string text)
        {
            var notations = text.SplitLines();

            var rules = new List<PreviewRule>(notations.Length);

            foreach (var notation in notations)
            {
                string msg;

                var rule = PreviewRule.Parse(notation, out msg);

                if (rule != null)
                    rules.Add(rule);
            }

            return new PreviewRules(rules.ToArray());
        }

        /// <summary>Concatenates two collections of preview rules.</summary>
        public static PreviewRules operator + (PreviewRules a, PreviewRules b)
        {
            if (a == null)
            {
                if (b == null) return Empty;
                return b;
            }

            if (b == null) return a;

            // The constructor copies the concatenated array, so the result shares no array with
            // the operands.
            return new PreviewRules(a._rules.Append(b._rules));
        }

        #endregion

        readonly PreviewRule[] _rules;

        #region [Constructor(s)]

        /// <summary>Initialises an instance of the PreviewRules class.
        /// <paramref name="rules" /> The set of preview rules to operate on.</summary>
        public PreviewRules(params PreviewRule[] rules)
        {
            // Assign the rules.
            this._rules = ((rules != null) ? rules.Duplicate() : null) ?? new PreviewRule[0];

            // Examine constituent rules for what filtrations these rules (could) make.
            this.CitesOtherRules = false;

            this.ContainsShowRules = false;
            this.ContainsHideRules = false;
            this.ContainsTintRules = false;

            // These flags allow Hides, Tints and Expand to return early without scanning the
            // rules.
            for (int i = 0; i < this._rules.Length; i++)
                switch (this._rules[i].Rule)
                {
                    case RuleInstruction.Cite:
                        this.CitesOtherRules = true;
                        break;
                    case RuleInstruction.Show:
                        this.ContainsShowRules = true;
                        break;
                    case RuleInstruction.Hide:
                        this.ContainsHideRules = true;
                        break;
                    case RuleInstruction.Tint:
                        this.ContainsTintRules = true;
                        break;
                    // Fade and Wipe also set the tint flag; Tints itself acts only on Tint and
                    // Wipe.
                    case Preview.RuleInstruction.Fade:
                        this.ContainsTintRules = true;
                        break;
                    case Preview.RuleInstruction.Wipe:
                        this.ContainsTintRules = true;
                        break;
                }
        }

        #endregion

        #region [Properties]

        /// <summary>Gets whether this collection contains no rules.</summary>
        public bool IsEmpty => this.Count == 0;

        /// <summary>Counts the number of rules in this collection.</summary>
        public int Count => this._rules.Length;

        /// <summary>Accesses an element of this set of rules.</summary>
        public PreviewRule this[int index] => this._rules[index];

        #endregion

        #region [Functionality]

        public override string ToString()
        {
            var builder = new StringBuilder();

            if (!this._rules.IsNullOrEmpty())
                foreach (var rule in this._rules)
                    builder.AppendLine(rule.ToString());

            return builder.ToString();
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var rules = obj as PreviewRules;

            return rules != null && this.Equals(rules);
        }

        public bool Equals(PreviewRules other)
        {
            // Cannot equal a null set.
            if (other == null) return this.IsEmpty;

            // Must have the same complement of available rule types.
            if (this.ContainsHideRules != other.ContainsHideRules)
                return false;
            if (this.ContainsShowRules != other.ContainsShowRules)
                return false;
            if (this.ContainsTintRules != other.ContainsTintRules)
                return false;
            if (this.CitesOtherRules != other.CitesOtherRules)
                return false;

            // Must contain the same rules.
            if (this._rules.Length != other._rules.Length)
                return false;

            for (int i = 0; i < this._rules.Length; i++)
                if (!this._rules[i].Equals(other._rules[i]))
                    return false;

            return true;
        }

        #region [Expansion]

        /// <summary>Gets whether -immediate- 'hide' rules are available in this collection.</summary>
        public bool ContainsHideRules { get; }

        /// <summary>Gets whether -immediate- 'show' rules are available in this collection.</summary>
        public bool ContainsShowRules { get; }

        /// <summary>Gets whether -immediate- colour-overriding rules are available in this collection.</summary>
        public bool ContainsTintRules { get; }

        /// <summary>Gets whether 'cite' rules are available in this collection.</summary>
        public bool CitesOtherRules { get; }

        /// <summary>Resolves any 'cite' rules in this collection which refer to other
        /// named sets of rules. <paramref name="pool">The pool of
        /// rules which can be met to resolve these citations.</paramref></summary>
        public PreviewRules Expand(IDictionary<string, string> pool)
        {
            // Without cite rules the same instance comes back, unexpanded and not copied.
            if (!this.CitesOtherRules) return this;

            return this.Expand(pool, new string[0]);
        }

        /// <summary>Resolves any 'cite' rules in this collection which refer to other
        /// named sets of rules. <paramref name="pool">The pool of
        /// rules which can be met to resolve these citations.</paramref>
        /// <paramref name="filter">Filter of names of sub-sets of rules which have already resolved (to
        /// prevent potential cyclical references).</paramref></summary>
        PreviewRules Expand(IDictionary<string, string> pool, string[] filter)
        {
            // RemoveAt and Insert are assigned back to rules, which assumes they return new arrays
            // so _rules is left unchanged.
            var rules = this._rules;

            // Locate 'Cite' instructions. Begin from the end to simplify
            // array updating in-place.
            for (int i = rules.Length - 1; i >= 0; i--)
            {
                // Only cite rules indicate overall rule citations.
                // Ideally, cite rules should occur at the start of the rules collection.
                if (rules[i].Rule != RuleInstruction.Cite) continue;

                // The name of the pool of rules at the citation's position.
                string rulesName = rules[i].Filter.ToString().Trim();

                // Erase it in place.
                rules = rules.RemoveAt(i);

                // Check that we haven't already cited this.
                bool IsAvailable(string n)
                {
                    for (int j = 0; j < filter.Length; j++)
                        if (string.Equals(n, filter[j], StringComparison.OrdinalIgnoreCase)) return false;

                    return true;
                }

                // The filter holds names from the current citation chain only, so citing one set
                // twice in parallel branches is allowed, but A citing B citing A throws.
                if (!IsAvailable(rulesName))
                    throw new Exception("Cyclical display rule citation detected centred on '" + rulesName + "'.");

                // Check if these rules exist in the pool.
                string notations;
                // A name missing from the pool just drops the cite rule.
                if (!pool.TryGetValue(rulesName, out notations)) continue;

                var pulledRules = PreviewRules.Parse(notations);

                // Cite rules may well contain citations also; check for this
                // recursively.
                pulledRules = pulledRules.Expand(pool, filter.Append(rulesName));

                // Insert the cited rules in place.
                rules = rules.Insert(i, pulledRules._rules);
            }

            return new PreviewRules(rules);
        }

        #endregion

        public bool Hides(MetaData meta)
        {
            // If this collection does not contain hide rules (therefore implicitly no show
            // rules) it cannot impact visibility.
            if (!this.ContainsHideRules) return false;

            // Examine the rules in reverse.
            for (int i = this._rules.Length - 1; i >= 0; i--)
            {
                var rule = this._rules[i];

                switch (rule.Rule)
                {
                    case RuleInstruction.Hide:
                        if (rule.Filter.Applies(meta)) return true;
                        break;

                    case RuleInstruction.Show:
                        if (rule.Filter.Applies(meta)) return false;
                        break;
                }
            }

            return false;
        }

        public bool Tints(MetaData meta, out Color colour)
        {
            colour = default(Color);

            if (!this.ContainsTintRules)
                return false;

            // Examine the rules in reverse.
            for (int i = this._rules.Length - 1; i >= 0; i--)
            {
                var rule = this._rules[i];

                // Wipe takes precedence automatically.
                if (rule.Rule == RuleInstruction.Wipe && rule.Filter.Applies(meta))
                    return false;

                if (rule.Rule != RuleInstruction.Tint) continue;
                if (!rule.Filter.Applies(meta)) continue;

                switch (rule.Argument.Kind)
                {
                    case ArgumentKind.None:
                        // If a tint instruction is not accompanied by any specific colour, attempt to resolve
                        // a colour from the meta data named by the filter.
                        var metaName = rule.Filter.IsolateMetaName;

                        // A bare tint with no resolvable meta name does not match, and the scan
                        // goes on to earlier rules.
                        if (!string.IsNullOrEmpty(metaName))
                        {
                            if (meta.Resolve(metaName, out colour))
                                return true;
                        }
                        break;

                    case ArgumentKind.Colour:
                        colour = rule.Argument.Colour;
                        return true;

                    case ArgumentKind.Gradient:
                        double n;

                        // A gradient is sampled at the numeric meta value named by the filter; if
                        // it does not resolve, earlier rules are tried.
                        if (meta.Resolve(rule.Filter.IsolateMetaName, out n))
                        {
                            colour = rule.Argument.Gradient.ColourAt(n);
                            return true;
                        }
                        break;
                }
            }

            return false;
        }

        #endregion
    }
}
