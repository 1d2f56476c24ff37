/*
 * Third tier of the specification tree. It holds SpecItem leaves for one Nomen section, adds one
 * leaf per spec id and keeps the leaves ordered by SortLikeDropdown.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Framework;
using Grasshopper2.UI;

using DocumentationPlatform;


namespace Grasshopper2.Documentation
{
  internal sealed class SpecSectionItem : TocItem
  {
    private readonly List<SpecItem> _nodes = new();

    //Sort by slot, then descending rank, then sort key.
    private static int SortLikeDropdown(SpecItem a, SpecItem b)
    {
      Nomen a_nomen = a.Proxy.Nomen;
      Nomen b_nomen = b.Proxy.Nomen;
      var value = a_nomen.Slot.CompareTo(b_nomen.Slot);
      if (value != 0)
        return value;

      // The operands are swapped, so a higher numeric rank sorts first within the same slot.
      value = ((int) b_nomen.Rank).CompareTo((int) a_nomen.Rank);
      if (value != 0)
        return value;

      value = string.CompareOrdinal(a_nomen.SortKey, b_nomen.SortKey);
      if (value != 0)
        return value;

      // Full ties fall back to the inherited TocItem ordering.
      return Sort(a, b);
    }

    public SpecSectionItem(Nomen nomen) : base(2, 20, nomen.Section, OpenColor.Cyan6, null)
    {
      Expanded = false;
    }

    protected override IEnumerable<TocItem> ChildItems => _nodes;

    public override TocItem Add(Content content)
    {
      if (content is not Spec spec)
        return null;

      ObjectProxy proxy = ObjectProxies.FindById(spec.Id);
      if (proxy == null)
        return null;

      foreach (SpecItem item in _nodes)
      {
        // A spec that is already present updates its existing leaf instead of adding a duplicate.
        if (item.Proxy.Id == spec.Id)
          return item.Add(content);
      }

      SpecItem child = new SpecItem(proxy, spec);
      _nodes.Add(child);
      // The whole list is re-sorted after each insertion, so the order holds whatever order specs
      // arrive in.
      _nodes.Sort(SortLikeDropdown);
      return child;
    }

    public override TocItem Remove(ContentId id)
    {
      for (int i = 0; i < _nodes.Count; i++)
      {
        // Leaves are matched by their stored Content; the removed leaf itself is returned so that
        // parents can detect success.
        if (id.Matches(_nodes[i].Content))
        {
          SpecItem child = _nodes[i];
          _nodes.RemoveAt(i);
          return child;
        }
      }

      return null;
    }
  }
}
