/*
 * Sorts spec items into section nodes under one chapter node. Add looks up the object proxy for
 * the spec's id and hands the spec to the section whose text equals the proxy's section name,
 * creating that section if none matches. Remove asks each section in turn, stops at the first one
 * that removed something, and drops that section when its AllItems enumeration is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using DocumentationPlatform;
using Grasshopper.UI;
using Grasshopper.Framework;

namespace Grasshopper.Documentation
{
  internal sealed class SpecChapterItem : TocItem
  {
    #region Fields
    readonly List<SpecSectionItem> _nodes = new List<SpecSectionItem>();
    #endregion

    #region Constructors
    public SpecChapterItem(Nomen nomen) : base(1, 20, nomen.Chapter, OpenColor.Cyan8, null)
    {
      // Chapters start collapsed; only the top item is created expanded.
      Expanded = false;
    }
    #endregion

    #region Properties
    protected override IEnumerable<TocItem> ChildItems => _nodes;
    #endregion

    #region Methods
    public override TocItem Add(Content content)
    {
      if (content is Spec spec)
      {
        var proxy = ObjectProxies.FindById(spec.Id);
        // Specs without a registered proxy get no node, and the caller receives null.
        if (proxy is null) return null;

        foreach (var node in _nodes)
        {
          // The comparison is ordinal and case-sensitive, so "Curve" and "curve" would be two
          // sections.
          if (string.Equals(node.Text, proxy.Nomen.Section, StringComparison.InvariantCulture))
            return node.Add(content);
        }

        // A new section is attached only after it has accepted the content, so a failed add never
        // leaves an empty section in the list.
        var section = new SpecSectionItem(proxy.Nomen);
        var item    = section.Add(content);
        if (item is not null)
        {
          _nodes.Add(section);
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
          // Clearing out an empty section here keeps the chapter's child list free of sections
          // with nothing left to show.
          if (_nodes[i].AllItems.Count() == 0) _nodes.RemoveAt(i);
          return removed;
        }
      }

      return null;
    }
    #endregion
  }
}
