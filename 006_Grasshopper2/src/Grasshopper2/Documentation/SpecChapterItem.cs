/*
 * Second tier of the specification tree. It groups Spec content into SpecSectionItem children by
 * the section name in the object proxy's Nomen, creates sections on demand and drops them once
 * they are emptied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Framework;
using Grasshopper2.UI;

using DocumentationPlatform;


namespace Grasshopper2.Documentation
{
  internal sealed class SpecChapterItem : TocItem
  {
    private readonly List<SpecSectionItem> _nodes = new();

    public SpecChapterItem(Nomen nomen) : base(1, 20, nomen.Chapter, OpenColor.Cyan9, null)
    {
      Expanded = false;
    }

    protected override IEnumerable<TocItem> ChildItems => _nodes;

    public override TocItem Add(Content content)
    {
      if (content is not Spec spec)
        return null;

      // A spec with no registered object proxy has no Nomen to place it by, so it is not added.
      ObjectProxy proxy = ObjectProxies.FindById(spec.Id);
      if (proxy == null)
        return null;

      //Find existing section or create a new one.
      foreach (SpecSectionItem section in _nodes)
      {
        if (string.Equals(section.Text, proxy.Nomen.Section, StringComparison.InvariantCulture))
          return section.Add(content);
      }

      // The new section is kept only if it accepted the spec; the list is then re-sorted with the
      // inherited comparison.
      SpecSectionItem newSection = new SpecSectionItem(proxy.Nomen);
      TocItem item = newSection.Add(content);
      if (item != null)
      {
        _nodes.Add(newSection);
        _nodes.Sort(Sort);
        return item;
      }

      return null;
    }

    public override TocItem Remove(ContentId id)
    {
      for (int i = 0; i < _nodes.Count; i++)
      {
        TocItem stem = _nodes[i].Remove(id);
        if (stem != null)
        {
          // A section left with no items is removed, and the item found below is still returned to
          // the caller.
          if (_nodes[i].AllItems.Count() == 0)
            _nodes.RemoveAt(i);

          return stem;
        }
      }

      return null;
    }
  }
}
