/*
 * One letter group in the glossary. Add gives a term to the existing leaf with the same word,
 * which replaces that leaf's content; otherwise it inserts a new leaf and re-sorts. Remove takes
 * out the first leaf whose content matches the identifier.
 */
using System.Collections.Generic;

using Eto.Drawing;

using Grasshopper.Extensions;

using DocumentationPlatform;

namespace Grasshopper.Documentation
{
  internal sealed class TermGroupItem : TocItem
  {
    #region Fields
    readonly List<TermItem> _nodes = new List<TermItem>();
    #endregion

    #region Constructors
    public TermGroupItem(string group) : base(1, 20, group, OpenColor.Yellow8, null)
    {
      // Letter groups start collapsed.
      Expanded = false;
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
        foreach (var node in _nodes)
        {
          // String == is ordinal and case-sensitive, so "Mesh" and "mesh" become separate leaves.
          if (node.Text == term.Word) return node.Add(content);
        }

        var item = new TermItem(term);
        _nodes.Add(item);
        // Re-sorting after each insert keeps the leaves in the order of the base Sort comparison.
        _nodes.Sort((a, b) => Sort(a, b));
        return item;
      }

      return null;
    }

    public override TocItem Remove(ContentIdentifier id)
    {
      for (var i = 0; i < _nodes.Count; ++i)
      {
        // Matching uses the leaf's current content, so a replaced term is still found.
        if (id.Matches(_nodes[i].Content))
        {
          var removed = _nodes[i];
          _nodes.RemoveAt(i);
          return removed;
        }
      }

      return null;
    }
    #endregion
  }
}
