/*
 * Builds an "Objects" row listing each registered object proxy whose plug-in id matches the given
 * plug-in. Proxies are grouped into child rows by "Chapter.Section" and counted as components,
 * parameters or other objects. These counts become a one-sentence description, which this row
 * paints in its state column in place of buttons.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Components;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI;
using System.Collections.Generic;

namespace Grasshopper.Framework
{
  internal sealed class PluginStoreObjectsItem : PluginStoreStandardItem
  {
    #region fields

    private readonly string _description;

    #endregion

    public PluginStoreObjectsItem(Plugin plugin) : base(null, "Objects", null)
    {
      int systems = 0;
      int parameters = 0;
      int components = 0;

      // The SortedList keeps the section rows in key order, whatever order the proxies arrive in.
      var sections = new SortedList<string, List<ObjectProxy>>();

      foreach (var proxy in ObjectProxies.Proxies)
      {
        if (proxy.Plugin.Id != plugin.Id)
          continue;

        string hint = $"{proxy.Nomen.Chapter}.{proxy.Nomen.Section}";

        if(sections.TryGetValue(hint, out var list))
          list.Add(proxy);
        else
          sections.Add(hint, new() { proxy });

        // Component is tested first, so a type that is both a component and a parameter counts
        // only as a component.
        if (proxy.Type.IsKindOf(typeof(Component)))
          components++;
        else if (proxy.Type.IsKindOf(typeof(IParameter)))
          parameters++;
        else
          systems++;
      }

      var sentence = new SentenceFormatter();

      if (components == 0)
        sentence.AddClause("no components");
      else if (components == 1)
        sentence.AddClause("one component");
      else
        sentence.AddClause($"{components.ToEnglishNumeral()} components");

      if (parameters == 0)
        sentence.AddClause("no parameters");
      else if (parameters == 1)
        sentence.AddClause("one parameter");
      else
        sentence.AddClause($"{parameters.ToEnglishNumeral()} parameters");

      // Other objects get a clause only when there is at least one, while components and
      // parameters always get one. With 1 component, 0 parameters and 0 others, the clauses are
      // "one component" and "no parameters".
      if (systems == 1)
        sentence.AddClause($"one other object");
      else if (systems > 1)
        sentence.AddClause($"{systems.ToEnglishNumeral()} other objects");

      _description = sentence.ToString().ToLowerInvariant().ToSentenceCase();

      foreach(var section in sections)
      {
        // Each section row shows its proxy count and has one monospaced child per proxy, keyed by
        // the proxy's name with its id as the value.
        var collapse = new PluginStoreKeyValueItem(null, section.Key, $"{section.Value.Count} objects", true);

        foreach (var proxy in section.Value)
          collapse.Children.Add(new PluginStoreKeyValueItem(proxy.Icon, proxy.Nomen.Name, proxy.Id.ToGrasshopperString(), true));

        this.Children.Add(collapse);
      }
    }

    public PluginStoreObjectsItem(PluginStoreObjectsItem source) : base(source)
    {
      _description = source._description;
    }

    public override void PaintStateCell(CellPaintEventArgs e, Color background)
    {
      e.Graphics.DrawAnchoredText(
        StandardFonts.Sans(),
        background.Contrast(0.8f),
        _description,
        TextAnchor.CentreLeft,
        e.ClipRectangle.MiddleLeft.Move(2));
    }

    public override PluginStoreAbstractItem AsIsolated()
    {
      return new PluginStoreObjectsItem(this);
    }
  }
}
