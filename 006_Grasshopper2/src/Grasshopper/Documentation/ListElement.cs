/*
 * Row models for a documentation list with three trees: specifications, glossary and topics. A
 * signed depth passed to the base constructor sets both indentation and whether a row can be
 * expanded. Bounds is assigned from outside, and the expand, content and select boxes are derived
 * from it. Two static GUID sets tag rows as interesting or important by ContentId, and all rows
 * share them. StoreTags and RecallTags save and load these sets as one-GUID-per-line files in the
 * settings folder and swallow any I/O failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;

namespace Grasshopper.Documentation
{
  internal abstract class ListElement
  {
    internal const int ThinItem = 20;
    internal const int TallItem = 28;

    /// <summary>
    /// The sign of depth carries meaning: 0 or positive gives an expandable header, negative gives
    /// a selectable leaf. For example, -3 gives Depth 3 with Expandable false.
    /// </summary>
    protected ListElement(int depth, int height, string text, Color colour, IIcon icon)
    {
      Depth = Math.Abs(depth);
      Expandable = depth >= 0;
      Icon = icon;
      Text = text ?? string.Empty;
      Height = height;
      Colour = colour;
      Visible = true;
      // Id is random for each instance. Tagging uses ContentId instead.
      Id = Guid.NewGuid();
    }

    public Guid Id { get; }

    public int Depth { get; }
    public int Height { get; }
    public bool Expandable { get; }
    public bool Selectable => !Expandable;

    public string Text { get; }
    public IIcon Icon { get; }
    public Color Colour { get; }

    /// <summary>
    /// Guid.Empty means the row has no content id, and the tag helpers ignore such rows.
    /// </summary>
    internal virtual Guid ContentId => Guid.Empty;

    /// <summary>
    /// Width of the left expand column grows 5 per level: depth 0 gives 10, depth 1 gives 15 and
    /// depth 3 gives 25.
    /// </summary>
    private float ExpandWidth => 10 + Depth * 10 / 2;
    public RectangleF Bounds { get; set; }

    internal RectangleF ExpandBox
    {
      get
      {
        var box = Bounds;
        box.Width = ExpandWidth;
        return box;
      }
    }

    /// <summary>
    /// Derived from Bounds through AdjustSides using the expand column width and ThinItem, the same
    /// widths that ExpandBox and SelectBox occupy.
    /// </summary>
    internal RectangleF ContentBox => Bounds.AdjustSides(-ExpandWidth, 0, -ThinItem, 0);

    /// <summary>
    /// A 12-wide box that starts ThinItem from the right edge. For example, Bounds X 0 and Width
    /// 200 give X 180 to 192.
    /// </summary>
    internal RectangleF SelectBox
    {
      get
      {
        var box = Bounds;
        box.X = box.Right - ThinItem;
        box.Width = 12;
        return box;
      }
    }


    public bool Visible { get; set; }
    public bool Selected { get; set; }
    public bool Expanded { get; set; }

    /// <summary>
    /// Membership is looked up in the static sets, so every element with the same ContentId shares
    /// the same tags.
    /// </summary>
    internal static bool IsInteresting(ListElement element)
    {
      var id = element.ContentId;
      return id != Guid.Empty && _interesting.Contains(id);
    }

    internal static bool IsImportant(ListElement element)
    {
      var id = element.ContentId;
      return id != Guid.Empty && _important.Contains(id);
    }

    internal static void MakeInteresting(ListElement element)
    {
      var id = element.ContentId;
      if (id == Guid.Empty) return;
      _interesting.Add(id);
    }

    internal static void MakeImportant(ListElement element)
    {
      var id = element.ContentId;
      if (id == Guid.Empty) return;
      _important.Add(id);
    }

    internal static void MakeBoring(ListElement element)
    {
      var id = element.ContentId;
      if (id == Guid.Empty) return;
      _interesting.Remove(id);
    }

    internal static void MakeTrivial(ListElement element)
    {
      var id = element.ContentId;
      if (id == Guid.Empty) return;
      _important.Remove(id);
    }

    /// <summary>
    /// Both files live in a "Documentation" subfolder of the settings folder. Any exception,
    /// including a path failure, is swallowed.
    /// </summary>
    internal static void StoreTags()
    {
      try
      {
        var root = Path.Combine(Folders.SettingsFolder, "Documentation");
        StoreTags(_important, Path.Combine(root, "important.txt"));
        StoreTags(_interesting, Path.Combine(root, "interesting.txt"));
      }
      catch
      {
        // Quiet exception. We don't want to turn storing tags into a major thing.
      }
    }

    private static void StoreTags(HashSet<Guid> ids, string file)
    {
      try
      {
        // An empty set deletes its file instead of writing an empty one.
        if (ids.Count == 0)
          File.Delete(file);
        else
          File.WriteAllText(file, string.Join(Environment.NewLine, ids));
      }
      catch
      {
        // Quiet exception. We don't want to turn storing tags into a major thing.
      }
    }

    internal static void RecallTags()
    {
      try
      {
        var root = Path.Combine(Folders.SettingsFolder, "Documentation");
        RecallTags(_important, Path.Combine(root, "important.txt"));
        RecallTags(_interesting, Path.Combine(root, "interesting.txt"));
      }
      catch
      {
        // Quiet exception. We don't want to turn storing tags into a major thing.
      }
    }

    private static void RecallTags(HashSet<Guid> ids, string file)
    {
      // The set is cleared first, so a missing or unreadable file leaves no tags from an earlier
      // load.
      ids.Clear();

      try
      {
        var lines = File.ReadAllLines(file);
        ids.UnionWith(lines.Convert(l => Guid.Parse(l)));
      }
      catch
      {
        // Quiet exception. We don't want to turn recalling tags into a major thing.
      }
    }

    /// <summary>
    /// Static sets shared by all elements and filled by RecallTags. Access is not locked.
    /// </summary>
    private static readonly HashSet<Guid> _interesting = new HashSet<Guid>();
    private static readonly HashSet<Guid> _important = new HashSet<Guid>();
  }

  internal sealed class SpecTopElement : ListElement
  {
    public SpecTopElement() : base(0, TallItem, "Specifications", OpenColor.Cyan9, null)
    {
      Expanded = true;
    }
  }

  internal sealed class SpecChapterElement : ListElement
  {
    public SpecChapterElement(UI.Nomen nomen) : base(1, ThinItem, nomen.Chapter, OpenColor.Cyan8, null)
    {
      Expanded = false;
    }
  }

  internal sealed class SpecSectionElement : ListElement
  {
    public SpecSectionElement(UI.Nomen nomen) : base(2, ThinItem, nomen.Section, OpenColor.Cyan7, null)
    {
      Expanded = false;
    }
  }

  internal sealed class SpecElement : ListElement
  {
    /// <summary>
    /// Vital and Important share a colour, and any other rank value falls back to red.
    /// </summary>
    private static Color RankToColour(UI.Rank rank)
    {
      switch (rank)
      {
        case UI.Rank.Hidden:
          return OpenColor.Gray4;
        case UI.Rank.Obscure:
          return OpenColor.Cyan4;
        case UI.Rank.Normal:
          return OpenColor.Cyan5;
        case UI.Rank.Vital:
        case UI.Rank.Important:
          return OpenColor.Cyan6;
        default:
          return OpenColor.Red8;
      }
    }

    /// <summary>
    /// Depth -3 makes specification rows non-expandable leaves, and their ContentId is the proxy's
    /// id.
    /// </summary>
    public SpecElement(Framework.ObjectProxy proxy, DocumentationPlatform.Spec spec) : base(-3, TallItem, proxy.Nomen.Name, RankToColour(proxy.Nomen.Rank), proxy.Icon)
    {
      Proxy = proxy;
      Spec = spec;
    }

    public Framework.ObjectProxy Proxy { get; }
    public DocumentationPlatform.Spec Spec { get; }
    internal override Guid ContentId => Proxy.Id;
  }

  internal sealed class GlossaryTopElement : ListElement
  {
    public GlossaryTopElement() : base(0, TallItem, "Glossary", OpenColor.Yellow9, null)
    {
      Expanded = true;
    }
  }

  internal sealed class GlossaryGroupElement : ListElement
  {
    public GlossaryGroupElement(string group) : base(1, ThinItem, group, OpenColor.Yellow8, null)
    {
      Expanded = false;
    }
  }

  internal sealed class TermElement : ListElement
  {
    public TermElement(DocumentationPlatform.Term term) : base(-2, ThinItem, term.Word, OpenColor.Yellow6, null)
    {
      Term = term;
      // Term rows start hidden, unlike every other row type.
      Visible = false;

      // ContentId takes the first 10 bytes of the word's hash and the first 6 of the file path's
      // hash ("_" when the path is null). It is built from content instead of at random like Id,
      // so it is the value that tags attach to.
      _ = Maths.Hash(term.Word, out byte[] id1);
      _ = Maths.Hash(term.FilePath ?? "_", out byte[] id2);
      byte[] id = new byte[16];

      Array.Copy(id1, 0, id, 0, 10);
      Array.Copy(id2, 0, id, 10, 6);
      ContentId = new Guid(id);
    }

    private static string ShortName(string word)
    {
      if (word.Length <= 3) return word;
      return word.Substring(0, 3) + "…";
    }

    public DocumentationPlatform.Term Term { get; }
    internal override Guid ContentId { get; }
  }

  internal sealed class TopicTopElement : ListElement
  {
    public TopicTopElement() : base(0, TallItem, "Topics", OpenColor.Pink9, null)
    {
    }
  }

  internal sealed class TopicGroupElement : ListElement
  {
    public TopicGroupElement(string group) : base(1, ThinItem, group, OpenColor.Pink7, null)
    {
    }
  }

  internal sealed class TopicElement : ListElement
  {
    public TopicElement(DocumentationPlatform.Topic topic) : base(-2, ThinItem, topic.Title, OpenColor.Pink5, null)
    {
      Topic = topic;

      // Same id scheme as TermElement, using the title in place of the word.
      _ = Maths.Hash(topic.Title, out byte[] id1);
      _ = Maths.Hash(topic.FilePath ?? "_", out byte[] id2);
      byte[] id = new byte[16];

      Array.Copy(id1, 0, id, 0, 10);
      Array.Copy(id2, 0, id, 10, 6);
      ContentId = new Guid(id);
    }

    public DocumentationPlatform.Topic Topic { get; }
    internal override Guid ContentId { get; }
  }
}
