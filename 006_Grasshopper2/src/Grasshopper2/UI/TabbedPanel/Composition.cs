/*
 * Holds the tab panel layout as an immutable tree of chapters, sections, slots and items, and
 * every change returns a new Composition. Insert routes an item down the tree by chapter name,
 * section name and slot index. It creates any missing level in sorted position. Apply runs rules
 * in order, each on the result of the one before. Most rule kinds go through ApplyFunc, which
 * pulls the matching items out with Remove, changes them, and inserts them again so they land
 * where their new Nomen puts them. Tint and Sort work on chapters directly instead.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.UI.Icon;
using Rhino;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.TabbedPanel
{
  /// <summary>
  /// The top level of the tree. Insert places a new chapter by SortKey, but the constructor keeps
  /// whatever order it is given.
  /// </summary>
  public sealed class Composition
  {

    //
    // PUBLIC
    //

    public CompositionChapter[] Chapters { get; }


    public Composition(params CompositionChapter[] chapters)
    {
      // A null array becomes the shared empty array, so Chapters is never null for the loops
      // below.
      Chapters = chapters ?? _empty;
    }

    /// <summary>
    /// Toggling visibility lies outside these rules: items whose Nomen rank is Hidden start
    /// invisible but still take their place in the tree.
    /// </summary>
    public static Composition FromItems<T>
    (
      IEnumerable<T> values,
      Func<T, Nomen> toNomen,
      Func<T, IIcon> toIcon,
      Func<T, Guid> toId
    )
    {
      Composition c = new Composition();
      // Without an icon function the result is always empty, whatever values holds.
      if (toIcon is null)
        return c;

      foreach (T value in values)
      {
        Guid id = toId(value);
        Nomen v = toNomen(value);
        // Values with no Nomen or with an empty Guid are skipped rather than inserted.
        if (v is null || id == Guid.Empty)
          continue;
        // The icon call is wrapped in a lambda, so toIcon runs only when the item's Icon is first
        // read. Insert returns a new composition, so c must be reassigned each time. A slot throws
        // if it already holds an item that compares equal.
        c = c.Insert(new CompositionItem
        (
          v,
          () => toIcon(value),
          id,
          v.Rank != Rank.Hidden
        ));
      }

      return c;
    }

    /// <summary>
    /// Matched items are appended to list in tree order. A chapter left with no items comes back
    /// null and is dropped, so the result never holds empty chapters.
    /// </summary>
    public Composition Remove(Selector selector, List<CompositionItem> list)
    {
      if (Chapters.Length == 0)
        return this;

      CompositionChapter[] chapters = Chapters.Duplicate();
      for (int c = 0; c < chapters.Length; c++)
        chapters[c] = chapters[c].Remove(selector, list);

      chapters = chapters.RemoveAll(a => a is null);
      return new Composition(chapters);
    }

    /// <summary>
    /// The chapter name is matched with ordinal, case-sensitive comparison. If no chapter matches,
    /// the item becomes a one-item chapter through the implicit conversion, and its key defaults to
    /// the chapter name.
    /// </summary>
    public Composition Insert(CompositionItem item)
    {
      for (int c = 0; c < Chapters.Length; c++)
      {
        if (string.Equals
        (
          Chapters[c].Name,
          item.Nomen.Chapter,
          StringComparison.Ordinal
        ))
        {
          CompositionChapter[] chapters = Chapters.Duplicate();
          chapters[c] = chapters[c].Insert(item);
          return new Composition(chapters);
        }
      }

      CompositionChapter itemChapter = item;
      for (int c = 0; c < Chapters.Length; c++)
      {
        // The new chapter goes before the first chapter whose key is equal or greater. For
        // example, with keys "A" and "C", a new chapter "B" lands at index 1, and a new "A" lands
        // before the existing "A".
        if (Chapters[c].SortKey.CompareTo(itemChapter.SortKey) >= 0)
          return new Composition(Chapters.Insert(c, itemChapter));
      }

      return new Composition(Chapters.Append(itemChapter));
    }

    public Composition Apply
    (
      Rules rules,
      Func<string, Rules> citationResolver
    )
    {
      // Returning this on no rules lets callers compare by reference to see that nothing changed.
      if (rules.Count == 0)
        return this;

      Composition composition = this;
      var items = rules.All;

      foreach (var rule in items)
      {
        switch (rule.Kind)
        {
          case RuleKind.Hide:
            composition = composition.ApplyHide(rule);
            break;
          case RuleKind.Show:
            composition = composition.ApplyShow(rule);
            break;
          case RuleKind.Slot:
            composition = composition.ApplySlot(rule);
            break;
          case RuleKind.Rank:
            composition = composition.ApplyRank(rule);
            break;
          case RuleKind.Sort:
            composition = composition.ApplySort(rule);
            break;
          case RuleKind.Move:
            composition = composition.ApplyMove(rule);
            break;
          case RuleKind.Tint:
            composition = composition.ApplyTint(rule);
            break;
          case RuleKind.Cite:
            // Cite looks up another rule set by the argument and applies it here, passing the same
            // resolver on so nested citations work too. Without a resolver, Cite does nothing.
            if (citationResolver is not null)
            {
              Rules citation = citationResolver(rule.Argument);
              composition = composition.Apply(citation, citationResolver);
            }
            break;
          case RuleKind.Note:
            break;
          default:
            // Note rules are skipped, but any kind not listed here throws.
            throw new ArgumentException($"Unknown rule kind: {rule.Kind}");
        }
      }

      return composition;
    }


    //
    // INTERNAL
    //
    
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
      // An argument that does not parse as an integer leaves the composition unchanged.
      if (!Maths.Parse(rule.Argument, out int slot))
        return this;

      return ApplyFunc(rule.Selector, i => i.WithSlot(slot));
    }

    private Composition ApplyRank(Rule rule)
    {
      Rank rank = Rank.Normal;
      // Only the first character counts, in any case, so "Vital" and "v" both give Rank.Vital. Any
      // other letter leaves the composition unchanged.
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
      // The argument is read as a selector. Replace builds the new Nomen, and because ApplyFunc
      // inserts the items again, they move to the new chapter, section or slot.
      Selector replacement = Selector.TryParse(rule.Argument);
      if (replacement is null)
        return this;

      return ApplyFunc(rule.Selector, i => i.WithNomen(Selector.Replace(replacement, i.Nomen)));
    }

    private Composition ApplyTint(Rule rule)
    {
      // Colour belongs to chapters, so this bypasses ApplyFunc. Every chapter whose name matches
      // the chapter wildcard gets the colour. A colour that fails to parse leaves that chapter as
      // it was.
      CompositionChapter[] chapters = Chapters.Duplicate();

      for (int c = 0; c < chapters.Length; c++)
      {
        if (!chapters[c].Name.WildcardMatch(rule.Selector.Chapter))
          continue;
        var result = Interpret.Colour
        (
          Fragments.Create(rule.Argument, Fragmentation.Default),
          false
        );
        if (result.Success)
          chapters[c] = chapters[c].WithColour(result.Value.ToEto());
      }
      return new Composition(chapters);
    }

    private Composition ApplySort(Rule rule)
    {
      // Both an empty selector and a blank argument leave the composition unchanged.
      if (rule.Selector.Empty)
        return this;

      string replacement = rule.Argument;
      if (string.IsNullOrWhiteSpace(replacement))
        return this;

      CompositionChapter[] chapters = new CompositionChapter[Chapters.Length];
      for (int c = 0; c < Chapters.Length; c++)
        chapters[c] = Chapters[c].Sort(rule.Selector, replacement);

      // Re-sorting moves any chapter whose own key was replaced by the nested Sort calls.
      Array.Sort(chapters, (x, y) => x.SortKey.CompareTo(y.SortKey));
      return new Composition(chapters);
    }

    /// <summary>
    /// Works in three steps: remove the matches, run the modifier on each, and insert the results
    /// again.
    /// </summary>
    private Composition ApplyFunc
    (
      Selector selector,
      Func<CompositionItem, CompositionItem> modifier
    )
    {
      var list = new List<CompositionItem>();
      Composition composition = Remove(selector, list);
      if (list.Count == 0)
        return this;

      bool change = false;

      for (int c = 0; c < list.Count; c++)
      {
        CompositionItem item = modifier(list[c]);
        // The With methods return the same instance when nothing changes, so reference equality is
        // enough to spot a rule that had no effect. In that case the copy from Remove is thrown
        // away and this is returned.
        if (!ReferenceEquals(item, list[c]))
          change = true;

        list[c] = item;
      }

      if (!change)
        return this; // Didn't do anything.

      // Insert works out each position from the modified Nomen, not from where the item sat
      // before.
      foreach (CompositionItem item in list)
        composition = composition.Insert(item);

      return composition;
    }


    //
    // CONSTANTS
    //

    private static readonly CompositionChapter[] _empty = [];
  }
}
