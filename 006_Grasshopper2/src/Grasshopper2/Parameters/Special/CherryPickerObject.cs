/*
 * A tree parameter that filters the data tree passing through it using two text rules: one picks
 * twigs, the other picks items within each kept twig. Setting either rule marks the parsed
 * selectors dirty and schedules a delayed expire. Parsing happens lazily in EnsureRules, which
 * each status property and ProcessResult call first. The repair helpers wrap bare text in braces
 * or brackets so SiteRule can parse it. ApplyRule then rebuilds the tree from the matching twigs
 * and items, and data passes through unfiltered whenever either rule fails to parse.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Data.Rules;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Undo;
using Eto.Drawing;
using Rhino.DocObjects;

namespace Grasshopper2.Parameters.Special
{
    [IoId("e1f8978b-4188-4776-a6ad-b12d2e7c8ae1")]
    [Author("AlexK")]
    public sealed class CherryPickerObject : Parameter
    {
        #region fields

        /// <summary>
        /// Default twig rule; RepairTwigFilter turns "*" into the path filter "{*}".
        /// </summary>
        private string _twigRule = "*";
        /// <summary>
        /// Default item rule; RepairItemFilter turns "0" into "[0]", which EnsureRules parses as
        /// "{0}[0]".
        /// </summary>
        private string _itemRule = "0";

        private SiteRule? _twigSelector;
        private SiteRule? _itemSelector;
        private bool _twigSelectorIsPath;
        /// <summary>
        /// Starts true so the first EnsureRules call parses even when no setter ran, which covers
        /// the reader constructor assigning the rule fields directly.
        /// </summary>
        private bool _rulesDirty = true;
        /// <summary>
        /// Null after a successful parse; otherwise the parser's error text or a generic fallback.
        /// </summary>
        private string? _pathMessage;
        private string? _itemMessage;

        #endregion

        #region creator

        /// <summary>
        /// Seeds persistent data with a two-twig sample tree: five strings under Path.Zero and
        /// three colours under the incremented path.
        /// </summary>
        public CherryPickerObject() :
      base(new Nomen("Cherry Picker", "Pick twigs and items from the data tree flowing through this object.",
        "Params", "Util", 0, Rank.Obscure), Access.Tree)
        {
            Requirement = Requirement.MayBeMissing;
            var paths = Paths.Empty;
            paths = paths.Append(Path.Zero);
            paths = paths.Append(Path.Zero.Increment());
            var datas = new object[][]
            {
        new object[] { "apricot", "banana", "cherry", "kumquat", "lemon" },
        new object[] { Colour.FromEto(StandardColours.Mango), Colour.FromEto(StandardColours.Citrine), Colour.FromEto(StandardColours.Teal) }
            };
            PersistentDataWeak = Garden.TreeFromArrays(paths, datas);
        }

        public CherryPickerObject(IReader reader) :
      base(reader)
        {
            // Missing keys leave the defaults "*" and "0" in place.
            if (reader.HasItem("TwigRule"))
                _twigRule = reader.String("TwigRule");
            if (reader.HasItem("ItemRule"))
                _itemRule = reader.String("ItemRule");
        }

        public override void Store(IWriter writer)
        {
            writer.String("TwigRule", _twigRule);
            writer.String("ItemRule", _itemRule);
            base.Store(writer);
        }

        #endregion

        #region properties

        public override ITypeAssistant? TypeAssistantWeak => null;

        #endregion

        #region methods

        protected override IAttributes CreateAttributes() => new CherryPickerAttributes(this);

        public string TwigRule
        {
            get => _twigRule;
            set => SetRule(ref _twigRule, value);
        }

        public string ItemRule
        {
            get => _itemRule;
            set => SetRule(ref _itemRule, value);
        }

        /// <summary>
        /// Null becomes the empty string, which the repair helpers treat as "everything". An
        /// unchanged value returns early, so there is no reparse and no expire.
        /// </summary>
        private void SetRule(ref string field, string? value)
        {
            value = value ?? string.Empty;
            if (field == value)
                return;

            field = value;
            _rulesDirty = true;
            // With no document, only the dirty flag is set; parsing still happens on the next
            // EnsureRules.
            Document?.Solution.DelayedExpire(this);
        }

        /// <summary>True if the twig filter was detected to be a path filter (<c>{...}</c>).</summary>
        public bool TwigRuleIsPath { get { EnsureRules(); return _twigSelectorIsPath; } }

        /// <summary>Parser error for the twig filter, or null if parsed OK.</summary>
        public string? PathRuleMessage { get { EnsureRules(); return _pathMessage; } }

        /// <summary>Parser error for the item filter, or null if parsed OK.</summary>
        public string? ItemRuleMessage { get { EnsureRules(); return _itemMessage; } }

        /// <summary>True if both filters parsed cleanly.</summary>
        public bool RuleIsValid { get { EnsureRules(); return _twigSelector != null && _itemSelector != null; } }

        /// <summary>
        /// SiteRule is given both a path part and an item part. A twig path filter gets a "[0]"
        /// item part appended, while a twig index filter and the item filter get a "{0}" path
        /// prefix. For example, TwigRule "1" repairs to "{1}" and parses as "{1}[0]", and TwigRule
        /// "[2]" parses as "{0}[2]".
        /// </summary>
        private void EnsureRules()
        {
            if (!_rulesDirty)
                return;

            // Repair twig filter: if the user didn't include braces/brackets, sniff the
            // first/last non-whitespace character to decide which delimiters to add.
            var twigSrc = RepairTwigFilter(_twigRule, out _twigSelectorIsPath);
            var itemSrc = RepairItemFilter(_itemRule);

            _twigSelector = SiteRule.TryParse(_twigSelectorIsPath ? twigSrc + "[0]" : "{0}" + twigSrc, out var pathErr);
            _itemSelector = SiteRule.TryParse("{0}" + itemSrc, out var itemErr);
            // Falls back to a generic message when the parser returns null without error text.
            _pathMessage = _twigSelector == null ? (pathErr ?? "Invalid twig notation.") : null;
            _itemMessage = _itemSelector == null ? (itemErr ?? "Invalid item notation.") : null;
            // Cleared even when parsing failed, so a bad rule is not reparsed until a setter
            // changes it.
            _rulesDirty = false;
        }

        /// <summary>
        /// Normalises the twig filter into a SiteRule-parseable string. Empty input means "everything",
        /// which for twigs is the implicit path filter <c>{*}</c>.
        /// Inputs whose first non-whitespace char is '[' are treated as twig index filters.
        /// </summary>
        private static string RepairTwigFilter(string? filter, out bool isPathFilter)
        {
            // Whitespace-only input counts as empty.
            if (string.IsNullOrWhiteSpace(filter))
            {
                isPathFilter = true;
                return "{*}";
            }

            char LastNonWhitespace(string s)
            {
                for (var i = s.Length - 1; i >= 0; i--)
                    if (!char.IsWhiteSpace(s[i]))
                        return s[i];
                // '\0' is returned only for an all-whitespace string, which the check above
                // already excludes.
                return '\0';
            }

            char FirstNonWhitespace(string s)
            {
                for (var i = 0; i < s.Length; i++)
                    if (!char.IsWhiteSpace(s[i]))
                        return s[i];
                return '\0';
            }

            var firstChar = FirstNonWhitespace(filter);
            var lastChar = LastNonWhitespace(filter);

            // Already wrapped - infer the filter type from the brace pair.
            if (firstChar == '[')
            {
                isPathFilter = false;
                // Only the missing closing delimiter is added and surrounding whitespace is kept,
                // e.g. "[1" becomes "[1]".
                return lastChar == ']' ? filter : filter + "]";
            }
            if (firstChar == '{')
            {
                isPathFilter = true;
                return lastChar == '}' ? filter : filter + "}";
            }

            // Otherwise infer from the trailing delimiter (if any), then wrap accordingly.
            if (lastChar == ']')
            {
                isPathFilter = false;
                // A closing bracket with no opening one marks an index filter, e.g. "2]" becomes
                // "[2]".
                return "[" + filter;
            }
            if (lastChar == '}')
            {
                isPathFilter = true;
                return "{" + filter;
            }

            // A bare PathRule applies to twigs by default - wrap in braces.
            isPathFilter = true;
            // For example, "1" becomes "{1}" and is matched against paths.
            return "{" + filter + "}";
        }

        /// <summary>
        /// Normalises the item filter into a SiteRule-parseable string. Empty input means "everything",
        /// which for items is the implicit item filter <c>[*]</c>. An item filter without explicit
        /// brackets is wrapped in <c>[...]</c> so it is parsed as an item filter, not as a path filter.
        /// </summary>
        private static string RepairItemFilter(string? filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return "[*]";

            char FirstNonWhitespace(string s)
            {
                for (var i = 0; i < s.Length; i++)
                    if (!char.IsWhiteSpace(s[i]))
                        return s[i];
                return '\0';
            }
            char LastNonWhitespace(string s)
            {
                for (var i = s.Length - 1; i >= 0; i--)
                    if (!char.IsWhiteSpace(s[i]))
                        return s[i];
                return '\0';
            }

            var first = FirstNonWhitespace(filter);
            var last = LastNonWhitespace(filter);
            // Both ends are checked independently: "0" becomes "[0]", "[0" becomes "[0]", and "1]"
            // becomes "[1]".
            if (first != '[') filter = "[" + filter;
            if (last != ']') filter = filter + "]";
            return filter;
        }

        /// <summary>
        /// Runs the base processing first and filters its tree. When the rules are invalid or there
        /// is no tree, the base result is returned untouched.
        /// </summary>
        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            var baseResult = base.ProcessResult(solution, intermediateResult);
            EnsureRules();
            if (_twigSelector == null || _itemSelector == null)
                return baseResult;

            var tree = baseResult.Tree();
            if (tree == null)
                return baseResult;

            var filtered = ApplyRule(tree, _twigSelector, _itemSelector, _twigSelectorIsPath);
            // Replaces the base result with new solution data carrying the filtered tree under the
            // same solution id.
            return SolutionData.FromData(solution.Id, TimeSpan.Zero, filtered);
        }

        /// <summary>
        /// Walks twigs in order. A path filter tests each twig's path, while an index filter tests
        /// its position in the tree. Items are always tested by their index within the twig.
        /// </summary>
        private static ITree ApplyRule(ITree tree, SiteRule twigRule, SiteRule itemRule, bool twigIsPath)
        {
            var newPaths = new List<Path>();
            var newTwigs = new List<ITwig>();

            for (int twigIndex = 0; twigIndex < tree.PathCount; twigIndex++)
            {
                var path = tree.Paths[twigIndex];
                var twig = tree.Twigs[twigIndex];

                if (!(twigIsPath ? twigRule.IsMatch(path) : twigRule.IsMatch(twigIndex)))
                    continue;

                // Capacity is the full twig size, the most items that can be kept.
                var kept = new List<IPear>(twig.LeafCount);
                for (int pearIndex = 0; pearIndex < twig.LeafCount; pearIndex++)
                {
                    if (itemRule.IsMatch(pearIndex))
                        kept.Add(twig[pearIndex]);
                }

                // Twigs left with no matching items are dropped entirely. Kept twigs retain their
                // original paths rather than being renumbered.
                if (kept.Count == 0)
                    continue;

                newPaths.Add(path);
                newTwigs.Add(Garden.ITwigFromPears(kept));
            }

            // newPaths and newTwigs are filled together, so they stay parallel.
            return Garden.ITreeFromITwigs(new Paths(newPaths), newTwigs);
        }

        #endregion
    }
}
