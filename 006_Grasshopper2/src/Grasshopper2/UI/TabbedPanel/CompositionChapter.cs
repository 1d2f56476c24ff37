/*
 * Models one chapter: a named group of sections with an optional colour and a sort key. Remove and
 * Insert pass work down to the sections only when the chapter name matches, by wildcard for
 * removal and by ordinal equality for insertion. They then build a new chapter around the changed
 * sections. Sort either replaces the chapter's own key or passes down to the sections and
 * re-orders them.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.TabbedPanel
{
  public sealed class CompositionChapter
  {

    //
    // PUBLIC
    //

    public CompositionChapter
    (
      string name,
      Prose.Text sortKey,
      Color? colour,
      params CompositionSection[] sections
    )
    {
      Name = name;
      // A null sort key falls back to the name, so a chapter made from an item sorts by its
      // chapter name.
      SortKey = sortKey ?? name;
      Colour = colour;
      Sections = sections;
    }

    public static implicit operator CompositionChapter(CompositionItem item)
    {
      // The item is wrapped in a new section, which wraps it in a new slot, each through its own
      // implicit conversion.
      return new CompositionChapter(item.Nomen.Chapter, null, null, new CompositionSection[] { item });
    }

    public string Name { get; }

    public Color? Colour { get; }

    public CompositionChapter WithColour(Color? colour)
    {
      // Returns the same instance when the colour is already equal, which avoids building a new
      // chapter.
      if (Colour.Equals(colour))
        return this;
      return new CompositionChapter(Name, SortKey, colour, Sections);
    }

    /// <summary>
    /// True as soon as any slot in any section holds a visible item, and false for a chapter with
    /// no sections.
    /// </summary>
    internal bool AnyVisibleItems
    {
      get
      {
        foreach (CompositionSection section in Sections)
        {
          if (section.AnyVisibleItems)
            return true;
        }
        return false;
      }
    }

    public Prose.Text SortKey { get; }

    internal CompositionChapter Sort(Selector selector, string replacement)
    {
      if (!Name.WildcardMatch(selector.Chapter))
        return this;

      // A selector open on section and item targets the chapter itself, so the replacement becomes
      // this chapter's key.
      if (selector.AnySection && selector.AnyItem)
        return new CompositionChapter(Name, replacement, Colour, Sections);

      CompositionSection[] sections = new CompositionSection[Sections.Length];
      for (int c = 0; c < Sections.Length; c++)
        sections[c] = Sections[c].Sort(selector, replacement);

      // Re-sorting moves any section whose own key was replaced.
      Array.Sort(sections, (x, y) => x.SortKey.CompareTo(y.SortKey));
      return new CompositionChapter(Name, SortKey, Colour, sections);
    }

    public CompositionSection[] Sections { get; }

    public CompositionChapter Remove(Selector selector, List<CompositionItem> list)
    {
      if (Sections.Length == 0)
        return this;

      // If this chapter doesn't match, we're done here.
      if (!Name.WildcardMatch(selector.Chapter, StringComparison.Ordinal))
        return this;

      CompositionSection[] sections = Sections.Duplicate();
      for (int c = 0; c < sections.Length; c++)
        sections[c] = sections[c].Remove(selector, list);

      // Sections emptied by the removal come back null and are dropped. If none remain, null tells
      // the caller to drop this chapter too.
      sections = sections.RemoveAll(s => s is null);
      if (sections.Length == 0)
        return null;
      return new CompositionChapter(Name, SortKey, Colour, sections);
    }

    public CompositionChapter Insert(CompositionItem item)
    {
      // Callers must route the item to the chapter with the same name. A mismatch throws instead
      // of quietly misplacing it.
      if (!string.Equals(item.Nomen.Chapter, Name, StringComparison.Ordinal))
      {
        throw new ArgumentException
        (
          $"'{item.Nomen}' cannot be inserted into a chapter with name " +
          $"'{Name}'."
        );
      }

      for (int c = 0; c < Sections.Length; c++)
      {
        if (string.Equals
        (
          Sections[c].Name,
          item.Nomen.Section,
          StringComparison.Ordinal
        ))
        {
          CompositionSection[] sections = Sections.Duplicate();
          sections[c] = sections[c].Insert(item);
          return new CompositionChapter(Name, SortKey, Colour, sections);
        }
      }

      // The implicit conversion builds a one-slot section named after the item's section, which is
      // then placed by SortKey like chapters are.
      CompositionSection itemSection = item;
      for (int c = 0; c < Sections.Length; c++)
      {
        if (Sections[c].SortKey.CompareTo(itemSection.SortKey) >= 0)
        {
          CompositionSection[] sections = Sections.Insert(c, itemSection);
          return new CompositionChapter(Name, SortKey, Colour, sections);
        }
      }

      return new CompositionChapter(Name, SortKey, Colour, Sections.Append(itemSection));
    }
  }
}
