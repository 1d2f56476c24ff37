/*
 * Holds the spec leaves of one section. Add finds the proxy for the spec's id and gives the spec
 * to the leaf that already has that proxy id, so a repeated spec replaces content instead of
 * adding a duplicate. Otherwise it creates a new leaf and re-sorts the list. Remove compares a
 * content identifier against each leaf's content and removes the first match.
 */
using System.Collections.Generic;
using Eto.Drawing;
using DocumentationPlatform;
using Grasshopper.UI;
using Grasshopper.Framework;

namespace Grasshopper.Documentation
{
  internal sealed class SpecSectionItem : TocItem
  {
    #region Fields
    readonly List<SpecItem> _nodes = new List<SpecItem>();
    #endregion

    #region Constructors
    public SpecSectionItem(Nomen nomen) : base(2, 20, nomen.Section, OpenColor.Cyan7, null)
    {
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
        // Without a proxy there is no name, icon or rank for the leaf, so nothing is added.
        if (proxy is null) return null;

        foreach (var node in _nodes)
        {
          if (node.Proxy.Id == spec.Id)
            return node.Add(content);
        }

        var item = new SpecItem(proxy, spec);
        _nodes.Add(item);
        // The list is re-sorted after every insert, so it stays in the order given by the base
        // Sort comparison.
        _nodes.Sort((a, b) => Sort(a, b));
        return item;
      }

      return null;
    }

    public override TocItem Remove(ContentIdentifier id)
    {
      for (var i = 0; i < _nodes.Count; ++i)
      {
        // Matching goes through the leaf's current Content, so an id still finds a leaf whose
        // content was replaced by a newer spec.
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
