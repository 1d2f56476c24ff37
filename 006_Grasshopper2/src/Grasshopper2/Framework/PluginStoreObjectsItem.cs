/*
 * Summarises the objects one plugin contributes. It walks every registered object proxy and keeps
 * only those whose plugin id matches. Matching proxies are grouped under a "Chapter.Section" key,
 * and components, parameters and other objects are counted separately. Each group becomes a row
 * showing its object count, with one child per proxy showing its icon, name and id. The counts
 * form a sentence that PaintStateCell draws in the row's state cell.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Collections;
using Grasshopper2.Components;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Framework
{
  sealed class PluginStoreObjectsItem : PluginStoreStandardItem
  {
    public PluginStoreObjectsItem(Plugin plugin)
    : base(null, "Objects", null)
    {
      var others = 0;
      var components = 0;
      var parameters = 0;
      // A SortedList keeps the groups ordered by their key, so rows are added in that order.
      var byNomen = new SortedList<string, List<ObjectProxy>>();
      foreach (var proxy in ObjectProxies.Proxies)
      {
        if (proxy.Plugin.Id != plugin.Id)
          continue;

        // For example, a proxy with chapter "Maths" and section "Operators" falls into the group
        // "Maths.Operators".
        var key = proxy.Nomen.Chapter  + "." + proxy.Nomen.Section;
        if (byNomen.TryGetValue(key ,out var a))
          a.Add(proxy);
        else
          byNomen.Add(key , new List<ObjectProxy> { proxy });

        // The Component test comes first. A type that passes both tests is therefore counted only
        // as a component.
        if (proxy.Type.IsKindOf(typeof(Component)))
          components++;
        else if (proxy.Type.IsKindOf(typeof(IParameter)))
          parameters++;
        else
          others++;
      }

      var sentence = new Sentence();
      if (components == 0)
        sentence.Clause("no components");
      else if (components == 1)
        sentence.Clause("one component");
      else
        sentence.Clause(components.ToEnglishNumeral("-") + " components");

      if (parameters == 0)
        sentence.Clause("no parameters");
      else if (parameters == 1)
        sentence.Clause("one parameter");
      else
        sentence.Clause(parameters.ToEnglishNumeral("-") + " parameters");

      // Other objects are mentioned only when there are some, while components and parameters
      // always get a clause, even if that clause is "no components".
      if (others == 1)
        sentence.Clause("one other object");
      else if (others > 1)
        sentence.Clause(others.ToEnglishNumeral("-") + " other objects");

      // The description is built once in the constructor and reused on every paint. The copy
      // constructor copies it rather than rebuilding it.
      _description = Prose.ToSentenceCase(sentence.ToString().ToLowerInvariant());
      foreach (var n in byNomen)
      {
        var objects = new PluginStoreKeyValueItem(null, n.Key, $"{n.Value.Count} objects", true);
        foreach (var proxy in n.Value)
          objects.Children.Add(new PluginStoreKeyValueItem(proxy.Icon, proxy.Nomen.Name, proxy.Id.ToGrasshopperString(), true));

        Children.Add(objects);
      }
    }
    public override void PaintStateCell(CellPaintEventArgs e, Color background)
    {
      // Draws the description left-aligned and vertically centred, 2 units in from the cell's left
      // edge. The text colour comes from the background via Contrast(0.8f).
      e.Graphics.DrawAnchoredText(StandardFonts.Sans(FontSize.Normal), background.Contrast(0.8f), _description, TextAnchor.CentreLeft, e.ClipRectangle.MiddleLeft.Move(2, 0));
    }
    /// <summary>
    /// Creates a copy of this item.  This is used by the Plugin Store in order
    /// to avoid concurrent tree-structure modifications.
    /// </summary>
    public override PluginStoreAbstractItem AsIsolated()
    {
      return new PluginStoreObjectsItem(this);
    }
    public PluginStoreObjectsItem(PluginStoreObjectsItem source)
    : base(source)
    {
      // Copying the stored description avoids walking the proxies again.
      _description = source._description;
    }
    private readonly string _description;
  }
}
