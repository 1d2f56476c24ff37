/*
 * Root of the specification tree, titled Specifications and expanded from the start. It places
 * each Spec under a SpecChapterItem keyed by its proxy's Nomen chapter, creates chapters lazily
 * and removes any chapter that becomes empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DocumentationPlatform;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Framework;
using Grasshopper2.UI;


namespace Grasshopper2.Documentation
{
  internal sealed class SpecTopItem : TocItem
  {
    private readonly List<SpecChapterItem> _nodes = new();

    public SpecTopItem() : base(0, 28, "Specifications", OpenColor.Cyan9, null)
    {
      Expanded = true;
    }

    protected override IEnumerable<TocItem> ChildItems => _nodes;

    public override TocItem Add(Content content)
    {
      if (content is not Spec spec)
        return null;

      ObjectProxy proxy = ObjectProxies.FindById(spec.Id);
      if (proxy == null)
        return null;

      //Find existing chapter or create a new one.
      foreach (SpecChapterItem chapter in _nodes)
      {
        // Chapter names are compared with the invariant culture and are case-sensitive, so a
        // chapter name that differs only in case gets its own chapter.
        if (string.Equals(chapter.Text, proxy.Nomen.Chapter, StringComparison.InvariantCulture))
          return chapter.Add(content);
      }

      SpecChapterItem newChapter = new SpecChapterItem(proxy.Nomen);
      TocItem item = newChapter.Add(content);
      if (item != null)
      {
        _nodes.Add(newChapter);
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
          // Removal walks the chapters in order and stops at the first one that reports the id
          // removed.
          if (_nodes[i].AllItems.Count() == 0)
            _nodes.RemoveAt(i);

          return stem;
        }
      }

      return null;
    }
  }
}
