/*
 * Converts a legacy view parameter into a ViewParameter by reading its persistent data through
 * dynamic access. Migrate hands that data to ReadViews, which parses each branch path and builds
 * one twig per branch, calling ReadView for each item. ReadView turns an item into a ViewportInfo
 * pear tagged with its title and id. Any exception is logged, and the new parameter is still
 * returned without persistent data.
 */
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Types.Assistants;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Grasshopper2.Parameters.Standard
{
  public sealed class ViewParameterMigrator : IMigrateParameter
  {
    Guid IMigrateBase.Grasshopper1Id
    {
      get { return new Guid("7069208C-C471-4B82-BAE6-E938F16DACB0"); }
    }

    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
    {
      var proxy = new ViewParameter();
      try
      {
        dynamic structure = ReadViews(wrapper.UnderlyingObject.PersistentData);
        // A null tree means there were no paths or a path failed to parse, so the default data
        // stays and the flag is not set.
        if (structure != null)
        {
          proxy.PersistentData = structure;
          proxy.CustomValues.Set("DoNotMigratePersistent", true);
        }
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "ViewParameterMigrator.ReadViews()");
      }
      return proxy;
    }

    /// <summary>
    /// Read view structure from V1 to V2. These are <see cref="ViewportInfo"/> for now.
    /// </summary>
    static Tree<ViewportInfo> ReadViews(dynamic structure)
    {
      int pathCount = structure.PathCount;
      if (pathCount == 0) { return null; }

      var paths = new Path[pathCount];
      var twigs = new Twig<ViewportInfo>[pathCount];

      for (int i = 0; i < pathCount; i++)
      {
        dynamic parsed = Path.TryParse(structure.Paths[i].ToString());
        // One unparsable path discards the whole tree rather than keeping only some of the
        // branches.
        if (!parsed.Success) { return null; } // Abort

        paths[i] = parsed.Value;

        var pears = new List<Pear<ViewportInfo>>();
        foreach (dynamic item in structure.Branches[i])
        {
          // Null items stay as null entries so each branch keeps its item positions.
          pears.Add(item is null ? null : ReadView(item));
        }

        twigs[i] = Garden.TwigFromPears(pears);
      }

      // Sorting the paths also reorders the twigs in step, so each twig stays paired with its
      // path.
      Array.Sort(paths, twigs);
      return Garden.TreeFromTwigs(new Paths(paths), twigs);
    }

    static Pear<ViewportInfo> ReadView(dynamic view)
    {
      string title = view.Title;
      // If the field is missing or is not a Guid, the id is Guid.Empty.
      Guid id = IGH_Param.Field(view, "m_ref_guid") is Guid guid ? guid : Guid.Empty;

      ViewportInfo proxy = view.ToViewportInfo();

      if (proxy == null)
      {
        // When the conversion yields nothing, the view is looked up by id in the active Rhino
        // document.
        proxy = ViewportInfoTypeAssistant.Resolve(RhinoDoc.ActiveDoc, id);
      }
      if (proxy == null) { return null; } // Abort, no view available.

      var meta = MetaData.Empty;
      if (!string.IsNullOrWhiteSpace(title)) { meta = meta.Add(StandardNames.Rhino.Name, title); }
      if (id != Guid.Empty) { meta = meta.Add(StandardNames.Rhino.Id, id); }
      // Metadata is attached only if a title or an id was added to it.
      return Garden.Pear(proxy, meta.IsNullOrEmpty() ? null : meta);
    }
  }
}
