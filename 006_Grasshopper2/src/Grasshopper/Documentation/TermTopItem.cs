/*
 * Root "Glossary" node, which buckets terms by the first character of their word through AaBb. Add
 * routes a term to the group with the matching label or creates and sorts in a new group. Remove
 * asks each group in turn and drops the group that removed the item once it has nothing left
 * besides itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper.Extensions;

using DocumentationPlatform;

namespace Grasshopper.Documentation
{
  internal sealed class TermTopItem : TocItem
  {
    #region Fields
    readonly List<TermGroupItem> _nodes = new List<TermGroupItem>();
    #endregion

    #region Constructors
    public TermTopItem() : base(0, 28, "Glossary", OpenColor.Yellow9, null)
    {
      Expanded = true;
    }
    #endregion

    #region Properties
    protected override IEnumerable<TocItem> ChildItems => _nodes;
    #endregion

    #region Methods
    public override TocItem Add(Content content)
    {
      if (content is Term term)
      {
        var bucket = AaBb(term);

        foreach (var node in _nodes)
        {
          if (string.Equals(node.Text, bucket, StringComparison.InvariantCulture)) return node.Add(content);
        }

        var chapter = new TermGroupItem(bucket);
        var item = chapter.Add(content);
        if (item is not null)
        {
          _nodes.Add(chapter);
          _nodes.Sort((a, b) => Sort(a, b));
          return item;
        }
      }

      return null;
    }

    public override TocItem Remove(ContentIdentifier id)
    {
      for (var i = 0; i < _nodes.Count; ++i)
      {
        var removed = _nodes[i].Remove(id);
        if (removed is not null)
        {
          var group = _nodes[i];
          // Only the group itself may remain in its AllItems; anything else means it still holds
          // terms.
          if (!group.AllItems.Any(x => !ReferenceEquals(x, group))) _nodes.RemoveAt(i);
          return removed;
        }
      }

      return null;
    }
    #endregion

    #region Grouping
    /// <summary>
    /// "spline" gives "Ss" and "Arc" gives "Aa", so both cases of a letter share one group. A word
    /// starting with a non-letter, such as "3D", goes to "#?". The word must be non-empty, because
    /// indexing an empty string throws IndexOutOfRangeException.
    /// </summary>
    public static string AaBb(Term term)
    {
      var a = term.Word[0];
      if (char.IsLetter(a)) return $"{char.ToUpperInvariant(a)}{char.ToLowerInvariant(a)}";
      return "#?";
    }
    #endregion
  }
}
