using Eto.Drawing;
using Grasshopper.UI.Icon;
using System;
using System.Collections.Generic;
#if EMBEDDING_CODE_I
#else
using GH_IO.Serialization;
using System.Linq;
#endif

namespace Grasshopper.UI.TabbedPanel
{
    using Extensions;

    public sealed class Composition
    {
        public Composition(params CompositionChapter[] chapters)
        {
            Chapters = chapters ?? new CompositionChapter[0];
        }

        public static Composition FromItems<T>(IEnumerable<T> values, Func<T, Nomen> toNomen, Func<T, IIcon> toIcon, Func<T, Guid> toId)
        {
            var composition = new Composition();
            if (toIcon is null)
                return composition;

            foreach (var value in values)
            {
                var id = toId(value);
                var nomen = toNomen(value);
                if (nomen is null || id == Guid.Empty)
                    continue;

                composition = composition.Insert(new CompositionItem(nomen, () => toIcon(value), id, visible: nomen.Rank != Rank.Hidden));
            }

            return composition;
        }

        public CompositionChapter[] Chapters { get; }

        public Composition Remove(Selector selector, List<CompositionItem> list)
        {
            if (Chapters.Length == 0)
                return this;

            var duplicate = Chapters.Duplicate();
            for (var i = 0; i < duplicate.Length; i++)
                duplicate[i] = duplicate[i].Remove(selector, list);

            duplicate = duplicate.RemoveAll(a => a == null);

            return new Composition(duplicate);
        }

        public Composition Insert(CompositionItem item)
        {
            for (int i = 0; i < Chapters.Length; i++)
            {
                if (string.Equals(Chapters[i].Name, item.Nomen.Chapter, StringComparison.Ordinal))
                {
                    var duplicate = Chapters.Duplicate();
                    duplicate[i] = duplicate[i].Insert(item);
                    return new Composition(duplicate);
                }
            }

            // we need to insert a full chapter
            var chapter = (CompositionChapter)item;
            for (int i = 0; i < Chapters.Length; i++)
            {
                if (Chapters[i].SortKey.CompareTo(chapter.SortKey) >= 0)
                    return new Composition(Chapters.Insert(i, chapter));
            }

            return new Composition(Chapters.Append(chapter));
        }

        public Composition Apply(Rules rules, Func<string, Rules> citationResolver)
        {
            if (rules.Count == 0)
                return this;

            Composition result = this;
            foreach (var rule in rules.All)
            {
                switch (rule.Kind)
                {
                    case RuleKind.Hide:
                        result = result.ApplyHide(rule);
                        break;
                    case RuleKind.Show:
                        result = result.ApplyShow(rule);
                        break;
                    case RuleKind.Slot:
                        result = result.ApplySlot(rule);
                        break;
                    case RuleKind.Rank:
                        result = result.ApplyRank(rule);
                        break;
                    case RuleKind.Sort:
                        result = result.ApplySort(rule);
                        break;
                    case RuleKind.Move:
                        result = result.ApplyMove(rule);
                        break;
                    case RuleKind.Tint:
                        result = result.ApplyTint(rule);
                        break;
                    case RuleKind.Cite:
                        if (citationResolver != null)
                        {
                            var nested = citationResolver(rule.Argument);
                            result = result.Apply(nested, citationResolver);
                        }
                        break;
                    case RuleKind.Note:
                        break;
                    default:
                        throw new ArgumentException($"Unknown rule kind: {rule.Kind}");
                }
            }

            return result;
        }

        private Composition ApplyHide(Rule rule)
        {
            return ApplyFunc(rule.Selector, i => i.WithVisibility(false));
        }

        private Composition ApplyShow(Rule rule)
        {
            return ApplyFunc(rule.Selector, i => i.WithVisibility(true));
        }

        private Composition ApplySlot(Rule rule)
        {
            if (Maths.Parse(rule.Argument, out int argValue))
                return ApplyFunc(rule.Selector, i => i.WithSlot(argValue));
            return this;
        }

        private Composition ApplyRank(Rule rule)
        {
            Rank rank = Rank.Normal;
            switch (char.ToLowerInvariant(rule.Argument[0]))
            {
                case 'v':
                    rank = Rank.Vital;
                    break;
                case 'i':
                    rank = Rank.Important;
                    break;
                case 'n':
                    rank = Rank.Normal;
                    break;
                case 'o':
                    rank = Rank.Obscure;
                    break;
                case 'h':
                    rank = Rank.Hidden;
                    break;
                default:
                    return this;
            }

            return ApplyFunc(rule.Selector, i => i.WithRank(rank));
        }

        private Composition ApplyMove(Rule rule)
        {
            var selector = Selector.TryParse(rule.Argument);
            if (selector == null)
                return this;

            return ApplyFunc(rule.Selector, i => i.WithNomen(Selector.Replace(selector, i.Nomen)));
        }

        private Composition ApplyTint(Rule rule)
        {
            var chapters = Chapters.Duplicate();

            for (var i = 0; i < chapters.Length; i++)
            {
                if (chapters[i].Name.WildcardMatch(rule.Selector.Chapter) && Grasshopper.Types.Colour.ColourConversions.TryParseColour(rule.Argument, out var colour) != Grasshopper.Types.Colour.ColourConversions.ColourParseResult.Failure)
                    chapters[i] = chapters[i].WithColour(colour);
            }

            return new Composition(chapters);
        }

        private Composition ApplySort(Rule rule)
        {
            if (rule.Selector.Empty)
                return this;

            var value = rule.Argument;
            if (string.IsNullOrWhiteSpace(value))
                return this;

            var values = new CompositionChapter[Chapters.Length];
            for (int i = 0; i < Chapters.Length; i++)
                values[i] = Chapters[i].Sort(rule.Selector, value);

            Array.Sort(values, (x, y) => x.SortKey.CompareTo(y.SortKey));

            return new Composition(values);
        }

        private Composition ApplyFunc(Selector selector, Func<CompositionItem, CompositionItem> modifier)
        {
            var list = new List<CompositionItem>();
            var composition = Remove(selector, list);
            if (list.Count == 0)
                return this;

            bool any = false;
            for (int i = 0; i < list.Count; i++)
            {
                CompositionItem modification = modifier(list[i]);
                if (!ReferenceEquals(modification, list[i]))
                    any = true;

                list[i] = modification;
            }

            if (!any)
                return this;

            foreach (var item in list)
                composition = composition.Insert(item);

            return composition;
        }
    }
}
