/*
 * Immutable label for an item: name, info text, chapter, section, slot, rank and an optional sort
 * key. Both constructors build the composed string and the hash once, and ToString, GetHashCode
 * and Equals reuse them. Text converts to a Nomen implicitly, and the With methods return modified
 * copies. Store and the IReader constructor round-trip the fields. Categorise groups any items by
 * their Nomen into chapter and section buckets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;
using Grasshopper.Extensions;

namespace Grasshopper.UI
{
  [IoId("00000000-0e65-44e3-a44e-f81c20ec53b1")]
  public sealed class Nomen : IStorable, IEquatable<Nomen>, IComparable<Nomen>
  {
    /// <summary>
    /// Explicit sort key, or null. SortKey falls back to Name when this is null, and Store writes
    /// it only when it is non-empty.
    /// </summary>
    private string _key;
    private readonly string _composed;
    /// <summary>
    /// Composed hash XOR Info hash XOR Slot. Equals uses it as a cheap reject before comparing any
    /// strings.
    /// </summary>
    private readonly int _hash;

    public static Nomen Empty
    {
      get { return new Nomen(string.Empty, info: string.Empty, chapter: string.Empty, section: string.Empty, slot: 0, rank: Rank.Normal, sortKey: null); }
    }

    public Nomen
    (
      string name, 
      string info, 
      string chapter = null, 
      string section = null, 
      int slot = 0, 
      Rank rank = Rank.Normal, 
      string sortKey = null
    )
    {
      // Empty or whitespace text becomes an empty string. Straight quotes become apostrophes and
      // dots become middle dots, so the dots Compose adds are the only dots coming from name,
      // chapter and section. The char array is allocated only at the first replacement: "A.B"
      // becomes "A·B", while "AB" is returned unchanged.
      Func<string, string> Clean = (text) =>
      {
        if (string.IsNullOrWhiteSpace(text))
          return string.Empty;

        char[] chars = null;
        for (int i = 0; i < text.Length; i++)
        {
          if (text[i] == '"')
          {
            if (chars == null)
              chars = text.ToCharArray();
            chars[i] = '\'';
          }
          else if (text[i] == '.')
          {
            if (chars == null)
              chars = text.ToCharArray();
            chars[i] = '·'; //Middle-dot
          }
        }

        if (chars != null)
          text = new string(chars);

        return text;
      };

      name = Clean(name);
      chapter = Clean(chapter);
      section = Clean(section);

      info = info ?? string.Empty;

      Name = name;
      Info = info;
      _key = sortKey;

      Chapter = chapter;
      Section = section;
      Slot = slot.Clip(0, int.MaxValue);
      Rank = rank;

      _composed = Compose(Name, SortKey, Chapter, Section, Rank);
      _hash = _composed.GetHashCode()
        ^ Info.GetHashCode()
        ^ Slot;
    }

    /// <summary>
    /// Joins chapter, section and name with dots, adds the sort name in «» only when it differs
    /// ordinally from the name, then appends a rank symbol. For example, name "Add", chapter
    /// "Maths", section "Ops", rank Normal gives "Maths.Ops.Add₃", and sort name "Plus" gives
    /// "Maths.Ops.Add«Plus»₃". A rank outside the five listed throws.
    /// </summary>
    public static string Compose(string name, string sortName, string chapter, string section, Rank rank)
    {
      string rankSym;
      switch (rank)
      {
        case Rank.Hidden:
          rankSym = "ₓ";
          break;
        case Rank.Obscure:
          rankSym = "₄";
          break;
        case Rank.Normal:
          rankSym = "₃"; 
          break;
        case Rank.Important:
          rankSym = "₂";
          break;
        case Rank.Vital:
          rankSym = "₁";
          break;
        default:
          throw new ArgumentOutOfRangeException("rank");
      }

      string sort = string.Empty;
      if(!string.Equals(name, sortName, StringComparison.Ordinal))
        sort = "«" + sortName + "»";

      return chapter + "." + section + "." + name + sort + rankSym;
    }

    /// <summary>
    /// Text after the first "//" becomes info. A two-part dot split gives chapter and name, and a
    /// three-part split gives chapter, section and name, untrimmed. For example, "Maths.Ops.Add //
    /// sums" yields Maths, Ops, Add and "sums". With four or more parts the whole text stays the
    /// name, and its dots become middle dots.
    /// </summary>
    public static implicit operator Nomen(string text)
    {
      if (string.IsNullOrWhiteSpace(text))
        return new Nomen(name: null, info: null);

      //Check for info / additional info
      string str = text;
      string info = null;
      if (str.Contains("//"))
      {
        // Empty entries are dropped, so "//note" leaves "note" as split[0]: it becomes the name,
        // with no info.
        string[] split = str.Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
        str = split[0].Trim();
        if (split.Length > 1)
          info = split[1].Trim();
      }

      //Extract name
      string chapter = null, section = null;
      if (str.Contains("."))
      {
        string[] split = str.Split('.');
        if (split.Length == 2)
        {
          chapter = split[0];
          str = split[1];
        }
        else if (split.Length == 3)
        {
          chapter = split[0];
          section = split[1];
          str = split[2];
        }
      }

      return new Nomen(str, info, chapter, section);
    }

    public string Name { get; }
    public string Info { get; }
    public string SortKey { get { return _key ?? Name; } }
    public string Chapter { get; }
    public string Section { get; }
    public int Slot { get; }
    public Rank Rank { get; }
    
    public Nomen WithName(string name)
    {
      // Passes the raw _key, so a Nomen without an explicit key keeps sorting by the new name.
      return new Nomen(name, Info, Chapter, Section, Slot, Rank, _key);
    }

    public Nomen WithSortKey(string key)
    {
      // A null key is replaced by Name, so _key is non-null afterwards and Store will write it.
      return new Nomen(Name, Info, Chapter, Section, Slot, Rank, key ?? Name);
    }

    public Nomen WithInfo(string info)
    {
      return new Nomen(Name, info, Chapter, Section, Slot, Rank, SortKey);
    }

    public Nomen WithRank(Rank rank)
    {
      return new Nomen(Name, Info, Chapter, Section, Slot, rank, SortKey);
    }

    public Nomen WithChapter(string chapter)
    {
      return new Nomen(Name, Info, chapter, Section, Slot, Rank, SortKey);
    }

    public Nomen WithSection(string section)
    {
      return new Nomen(Name, Info, Chapter, section, Slot, Rank, SortKey);
    }

    public Nomen WithSlot(int slot)
    {
      return new Nomen(Name, Info, Chapter, Section, slot, Rank, SortKey);
    }

    public Nomen WithPosition(string chapter, string section, int slot)
    {
      return new Nomen(Name, Info, chapter, section, slot, Rank, SortKey);
    }

    public override string ToString()
    {
      return _composed;
    }

    public override int GetHashCode()
    {
      return _hash;
    }

    public override bool Equals(object obj)
    {
      return this.Equals(obj as Nomen);
    }

    /// <summary>
    /// Equal when Slot, Info and the composed string match ordinally. A key equal to Name composes
    /// the same as no key, so those two count as equal.
    /// </summary>
    public bool Equals(Nomen other)
    {
      if (other == null)
        return false;

      if (ReferenceEquals(this, other))
        return true;

      if (_hash != other._hash)
        return false;

      if (this.Slot != other.Slot)
        return false;

      if (!string.Equals(this.Info, other.Info, StringComparison.Ordinal))
        return false;

      return _composed.Equals(other._composed, StringComparison.Ordinal);
    }

    /// <summary>
    /// Compares chapter, section, slot, rank, sort key, name and info in turn, all ordinal, so
    /// placement outranks naming. A null other gives -1, putting non-null instances first.
    /// </summary>
    public int CompareTo(Nomen other)
    {
      if (other == null)
        return -1;

      int compare = string.Compare(this.Chapter, other.Chapter, StringComparison.Ordinal);
      if (compare != 0)
        return compare;

      compare = string.Compare(this.Section, other.Section, StringComparison.Ordinal);
      if (compare != 0)
        return compare;

      compare = this.Slot.CompareTo(other.Slot);
      if (compare != 0)
        return compare;

      compare = this.Rank.CompareTo(other.Rank);
      if (compare != 0)
        return compare;

      compare = string.Compare(this.SortKey, other.SortKey, StringComparison.Ordinal);
      if (compare != 0)
        return compare;

      compare = string.Compare(this.Name, other.Name, StringComparison.Ordinal);
      if (compare != 0)
        return compare;

      compare = string.Compare(this.Info, other.Info, StringComparison.Ordinal);
      if (compare != 0)
        return compare;

      return 0;
    }

    /// <summary>
    /// SortKey is written only for a non-empty explicit key. When it is absent, the reader
    /// constructor leaves _key null.
    /// </summary>
    public void Store(IWriter writer)
    {
      writer.String((Name)"Name", Name);
      writer.String((Name)"Info", Info);
      writer.String((Name)"Section", Section);
      writer.String((Name)"Chapter", Chapter);
      writer.Integer32((Name)"Slot", Slot);
      writer.Integer32((Name)"Rank", (int)Rank);

      if(!string.IsNullOrEmpty(_key))
        writer.String((Name)"SortKey", SortKey);
    }

    /// <summary>
    /// Values read here skip cleaning; _composed and _hash are built from them as in the main
    /// constructor.
    /// </summary>
    public Nomen(IReader reader)
    {
      Name = reader.String((Name)"Name");
      Info = reader.String((Name)"Info");
      Section = reader.String((Name)"Section");
      Chapter = reader.String((Name)"Chapter");
      Slot = reader.Integer32((Name)"Slot");
      Rank = (Rank)reader.Integer32((Name)"Rank");

      _key = null;
      if (reader.HasItem((Name)"SortKey"))
        _key = reader.String((Name)"SortKey");

      _composed = Compose(Name, SortKey, Chapter, Section, Rank);
      _hash = _composed.GetHashCode()
        ^ Info.GetHashCode()
        ^ Slot;
    }

    /// <summary>
    /// Keeps chapters and sections in first-appearance order and items in input order. Names match
    /// under the given comparison, case-insensitive ordinal by default, so "Maths" and "maths"
    /// share one chapter named after the first. For example, chapters A, B, A give two chapters,
    /// with A holding items one and three.
    /// </summary>
    public static NomenChapter<T>[] Categorise<T>(IEnumerable<T> items, Func<T, Nomen> extractNomen, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
    {
      var container = new List<NomenChapter<T>>();
      foreach (T item in items)
      {
        Nomen nomen = extractNomen(item);
        for (int i = container.Count - 1; i >= 0; i--)
        {
          if (container[i].Name.Equals(nomen.Chapter, comparison))
          {
            container[i].Insert(item, nomen, comparison);
            // Marks the item as placed, so no new chapter is opened below.
            nomen = null;
            break;
          }
        }

        if (nomen != null)
        {
          container.Add(new NomenChapter<T>(nomen.Chapter));
          container.Last().Insert(item, nomen, comparison);
        }
      }

      return container.ToArray();
    }
  }
}
