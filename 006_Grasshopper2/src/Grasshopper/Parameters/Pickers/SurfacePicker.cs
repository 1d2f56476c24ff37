/*
 * Lets the user pick surface-like Rhino objects and keeps a duplicated copy of each one's
 * geometry, paired by index with metadata holding the source object id. Get runs the prompt,
 * converts each selection to a SubD, Brep or Surface, and drops anything it cannot convert. ToTree
 * then packs the gathered pairs into a single-branch tree. Dispose turns off and clears the
 * display, then redraws the active document.
 */
using System;
using System.Collections.Generic;
using Rhino.Collections;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Grasshopper;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;


namespace Grasshopper.Parameters.Pickers
{
  public sealed class SurfacePicker : IDisposable
  {
    private readonly CustomDisplay _display;
    /// <summary>
    /// Must stay the same length as _metas, since ToTree pairs the two lists by index.
    /// </summary>
    private readonly List<object> _items = new List<object>();
    private readonly List<MetaData> _metas = new List<MetaData>();


    public SurfacePicker(bool allowMultiple)
    {
      AllowMultiple = allowMultiple;
      ConvertExtrusions = true;
      _display = new CustomDisplay(AllowMultiple)
      {
      };
    }

    /// <summary>
    /// Redrawing after clearing the display removes any preview it left in the viewports.
    /// </summary>
    public void Dispose()
    {
      _display.Enabled = false;
      _display.Clear();
      _display.Dispose();

      var active_document = RhinoDoc.ActiveDoc;
      active_document.Redraw(true, true, true, false);
    }

    public string DefaultPrompt
    {
      get
      {
        if (AllowMultiple)
          return "pick one or more surfaces to reference.";
        else
          return "pick a surface to reference.";
      }
    }

    public string Prompt { get; set; }

    public bool AllowMultiple { get; }
    public bool ConvertExtrusions { get; set; }

    public bool Get()
    {
      // The loop repeats only for results other than Nothing, Object or Cancel, because each of
      // those returns.
      while (true)
      {
        var get = new GetObject();
        var prompt = Prompt ?? DefaultPrompt;
        if (AllowMultiple && _items.Count > 0)
          prompt += " Or press Enter to accept the current surfaces.";
        get.SetCommandPrompt(prompt);
        get.AcceptNothing(true);
        get.EnablePreSelect(true, true);
        get.SubObjectSelect = false;
        get.GeometryFilter = ObjectType.Surface | ObjectType.Brep | ObjectType.Extrusion | ObjectType.SubD;

        // GetMultiple(1, 0) needs at least one object and sets no upper limit.
        var rc = AllowMultiple ? get.GetMultiple(1, 0) : get.Get();
        // Enter with no selection counts as success only if earlier passes already gathered items.
        if (rc == GetResult.Nothing)
          return _items.Count > 0;
        if (rc == GetResult.Object)
        {
          foreach (var ob_ref in get.Objects())
          {
            // The metadata is added before the geometry is checked, so a failed conversion must
            // remove it again to keep both lists aligned.
            _metas.Add(MetaData.Empty.AddRhinoId(ob_ref.ObjectId));
            var geometry = ob_ref.Geometry();
            var subd = geometry as SubD;
            if (subd is not null)
            {
              _items.Add(subd.Duplicate() as SubD);
              continue;
            }

            var brep = geometry as Brep;
            if (brep is not null)
            {
              _items.Add(brep.DuplicateBrep());
              continue;
            }

            var extrusion = geometry as Extrusion;
            if (extrusion is not null)
            {
              // An uncapped extrusion with one profile is kept as a plain surface; any other
              // extrusion becomes a Brep.
              if (extrusion.CapCount == 0 && extrusion.ProfileCount == 1)
                _items.Add(extrusion.Duplicate() as Surface);
              else
                _items.Add(extrusion.ToBrep());
              continue;
            }

            var surface = geometry as Surface;
            if (surface is not null)
            {
              _items.Add(surface.Duplicate() as Surface);
              continue;
            }

            // Last resort for geometry that matches none of the types above; if conversion yields
            // null, the object is skipped.
            brep = Brep.TryConvertBrep(geometry);
            if (brep is not null)
            {
              _items.Add(brep);
              continue;
            }

            // Removes the metadata added for this object, since no geometry was stored for it.
            _metas.RemoveAt(_metas.Count - 1);
          }

          // Returns after the first successful pick, even if every object in it was skipped,
          // giving false in that case.
          return _items.Count > 0;
        }


        // Cancel aborts the picker.
        if (rc == GetResult.Cancel)
          return false;

        if (!AllowMultiple && _items.Count > 0)
          return true;
      }
    }

    public Tree<object> ToTree()
    {
      // Builds one pear per stored item, for example three picked surfaces give three pears, each
      // with its own object id.
      var pears = new Pear<object>[_items.Count];
      for (var i = 0; i < _items.Count; i++)
        pears[i] = new Pear<object>(_items[i], _metas[i]);

      // All pears go into a single twig under Paths.Zero.
      return Garden.TreeFromTwigs(Paths.Zero, new[] {Garden.TwigFromPears(pears)});
    }
  }
}
