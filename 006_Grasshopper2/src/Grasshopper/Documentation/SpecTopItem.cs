/*
 * Root "Specifications" node, which sorts specs into chapter nodes by the chapter name of each
 * spec's object proxy. Add routes a spec to the chapter whose text matches, or creates, fills and
 * sorts in a new chapter. Remove tries each chapter until one reports a removal, then discards
 * that chapter if its AllItems is empty. Specs whose id has no proxy are rejected with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using DocumentationPlatform;
using Grasshopper.Framework;

namespace Grasshopper.Documentation
{
  internal sealed class SpecTopItem : TocItem
  {
    #region Fields
    readonly List<SpecChapterItem> _nodes = new List<SpecChapterItem>();
    #endregion

    #region Constructors
    public SpecTopItem() : base(0, 28, "Specifications", OpenColor.Cyan9, null)
    {
      // The root starts expanded so its chapters are visible at once.
      Expanded = true;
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
        if (proxy is null) return null;

        foreach (var node in _nodes)
        {
          // Ordinal, case-sensitive match of the chapter label against the proxy's chapter name.
          if (string.Equals(node.Text, proxy.Nomen.Chapter, StringComparison.InvariantCulture))
            return node.Add(content);
        }

        var chapter = new SpecChapterItem(proxy.Nomen);
        var item    = chapter.Add(content);
        if (item is not null)
        {
          // Only a chapter that accepted the spec is kept, which prevents empty chapters.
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
        // The first chapter that returns a removed item ends the search, so one id removes at most
        // one leaf.
        var removed = _nodes[i].Remove(id);
        if (removed is not null)
        {
          if (_nodes[i].AllItems.Count() == 0) _nodes.RemoveAt(i);
          return removed;
        }
      }

      return null;
    }
    #endregion
  }
}
