using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using Rhino.FileIO;
using Rhino.DocObjects;
using Rhino.Geometry;
using static Grasshopper2.Data.Garden;

namespace Grasshopper2.Components.Standard
{
  /// <summary>
  /// This is a component with a well-known ID so that various documents and definitions can count on
  /// it always being there.
  /// </summary>
  [IoId("00000000-f378-4138-b329-16501c7117d3")]
  [Author("ObleDor")]
  public sealed class Read3dmFile : ModularComponent
  {
    #region Constructors

    /// <inheritdoc />
    public Read3dmFile() : base(new Nomen("Read 3dm File", "Load the contents of a Rhino 3dm file.", "Params", "Util", 5, Rank.Normal)) { }

    /// <inheritdoc />
    public Read3dmFile(GrasshopperIO.IReader reader) : base(reader) { }

    #endregion


    #region Parameters

    /// <inheritdoc />
    protected override void AddInputs(ModularInputAdder inputs)
    {
      var path = inputs.RegularAdder.AddText("File Path", "Fl", "Absolute path to the file.", requirement: Requirement.MustExist);
      path.Flavour = TextFlavour.OpenFile;
      path.FileExtensions = new string[] { "Rhino 3D Files|.3dm", "Any Files|.*" };
    }

    /// <inheritdoc />
    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      outputs.AddGeneric("Shapes", "Sh", "Geometry contained in the file.", "Shapes", OpenColor.Yellow5, Access.Twig);
      outputs.AddGeneric("Layers", "Ly", "Layers contained in the file.", "Shapes", OpenColor.Yellow6, Access.Twig);
      outputs.AddHiddenView("Named Views", "Vw", "All named views in the document. The name is embedded in the view meta data.", "Space", OpenColor.Red4, Access.Twig);
      outputs.AddHiddenPlane("Named C-Planes", "Cp", "All named construction planes in the document. The name is embedded in the view meta data.", "Space", OpenColor.Red5, Access.Twig);
      outputs.AddHiddenText("Notes", "Nt", "Document text notes.", "Text", OpenColor.Grape2, Access.Item);
      outputs.AddHiddenText("User Keys", "Ks", "User string keys at the document level.", "Text", OpenColor.Grape3, Access.Twig);
      outputs.AddHiddenText("User Strings", "Us", "User string values at the document level.", "Text", OpenColor.Grape4, Access.Twig);
      outputs.AddHiddenInteger("Version", "Vr", "3dm file version of document.", "Text", OpenColor.Grape5, Access.Item);

      // Icons are keyed by output position, so these indices must follow the order of the Add
      // calls above; inserting an output shifts every icon after it.
      outputs[0].CustomValues.Set(__Icon, "3dmShapes");
      outputs[1].CustomValues.Set(__Icon, "3dmLayers");
      outputs[2].CustomValues.Set(__Icon, "3dmViews");
      outputs[3].CustomValues.Set(__Icon, "3dmCPlanes");
      outputs[4].CustomValues.Set(__Icon, "3dmNotes");
      outputs[5].CustomValues.Set(__Icon, "3dmUserKeys");
      outputs[6].CustomValues.Set(__Icon, "3dmUserValues");
      outputs[7].CustomValues.Set(__Icon, "3dmVersion");
    }

    #endregion


    #region Processing

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      // Get the incoming file path.
      access.GetItem(0, out string filePath);
      // A missing or unreachable file stops the solution here with an error, so File3dm.Read is
      // never handed a path that does not exist.
      if (!ValidatePath(access, filePath)) return;

      // Read the .3dm file from that path.
      File3dm? file = File3dm.Read(filePath);
      // File3dm.Read returns null rather than throwing when the file is not a readable 3dm
      // archive.
      if (file is null)
      {
        access.AddError("Invalid File", "3DM file could not be read.");
        return;
      }

      // Only harvest the things people are looking at.
      int i = 0;
      if (ModularOutputs.IsVisible(i)) HarvestShapes(file, access, i);
      ++i;
      if (ModularOutputs.IsVisible(i)) HarvestLayers(file, access, i);
      ++i;
      if (ModularOutputs.IsVisible(i)) HarvestNamedViews(file, access, i);
      ++i;
      if (ModularOutputs.IsVisible(i)) HarvestNamedCPlanes(file, access, i);
      ++i;
      if (ModularOutputs.IsVisible(i)) HarvestNotes(file, access, i);
      ++i;
      if (ModularOutputs.IsVisible(i)) HarvestUserKeys(file, access, i);
      ++i;
      if (ModularOutputs.IsVisible(i)) HarvestUserStrings(file, access, i);
      ++i;
      if (ModularOutputs.IsVisible(i)) HarvestVersion(file, access, i);
    }

    // Simple check on file existence.
    private bool ValidatePath(IDataAccess access, string? filePath)
    {
      if (!File.Exists(filePath))
      {
        access.AddError("Missing File", "The indicated file does not exist, or the OS thinks Grasshopper isn't allowed to ask about it.");
        return false;
      }
      return true;
    }

    // Gather all the geometry in the physical model.
    private void HarvestShapes(File3dm file, IDataAccess access, int outputIndex)
    {
      // Only the geometry types tested below are collected; any other object type, and any hatch
      // whose region cannot be built, is dropped without a message.
      var pears = new List<IPear>();

      foreach (var obj in file.Objects)
      {
        // Pack in metadata about the original.
        var meta = MetaData.Empty;
        // The object id is kept so downstream components can trace a shape back to its source
        // object.
        meta = meta.Add(StandardNames.Rhino.IdOrigin, obj.Id);
        // Note that Document also has an Index-to-Layer approach.
        meta = meta.Add(StandardNames.Rhino.Layer, file.AllLayers.FindIndex(obj.Attributes.LayerIndex).Name);
        if (obj.HasName) meta = meta.Add(StandardNames.Rhino.Name, obj.Name);
        if (obj.Attributes.ColorSource == ObjectColorSource.ColorFromObject)
        {
          // Colour is stored only when the object sets its own colour; by-layer or by-parent
          // colours leave both keys absent.
          meta = meta.Add(StandardNames.Display.Colour, Colour.FromGdi(obj.Attributes.ObjectColor));
          meta = meta.Add(StandardNames.Rhino.Colour, Colour.FromGdi(obj.Attributes.ObjectColor));
        }

        // Type though is just a matter of the geometry.
        // Other paths rely on being able to test for the separate concepts (e.g. Documents), but that check
        // first is not viable here.
        if (obj.Geometry is Point pt)
        {
          pears.Add(Pear(pt.Location, meta));
          continue;
        }
        if (obj.Geometry is TextDot dot)
        {
          if (!string.IsNullOrWhiteSpace(dot.FontFace)) meta = meta.Add(StandardNames.Display.Font, dot.FontFace);
          meta = meta.Add(StandardNames.Display.FontSize, dot.FontHeight);
          pears.Add(Pear(dot, meta));
          continue;
        }
        // The order of these tests matters: Extrusion and Surface both come before Brep, so an
        // extrusion is converted to a Brep while other surfaces stay as surfaces.
        if (obj.Geometry is Curve crv)
        {
          pears.Add(Pear(crv, meta));
          continue;
        }
        if (obj.Geometry is Extrusion @ext)
        {
          // Extrusions are always converted, so they reach the output as Breps rather than as
          // extrusions.
          pears.Add(Pear(@ext.ToBrep(), meta));
          continue;
        }
        if (obj.Geometry is Surface @srf)
        {
          pears.Add(Pear(@srf, meta));
          continue;
        }
        if (obj.Geometry is Brep @brep)
        {
          pears.Add(Pear(@brep, meta));
          continue;
        }
        if (obj.Geometry is SubD @subD)
        {
          pears.Add(Pear(@subD, meta));
          continue;
        }
        if (obj.Geometry is Mesh @mesh)
        {
          pears.Add(Pear(@mesh, meta));
          continue;
        }
        if (obj.Geometry is ClippingPlaneSurface @cps)
        {
          // Only the plane of a clipping plane is kept; its extents are not read.
          pears.Add(Pear(@cps.Plane, meta));
          continue;
        }
        // Rhino has (imho) some older geometry that has been retained for io purposes
        // after features rendered these types of geometry obsolete. We can
        // hide these away by handling them as an augmented type.
        if (obj.Geometry is Hatch hpobj)
        {
          // Passing true returns the outer boundary curves and false returns the inner hole
          // curves; both are needed to build a region with holes.
          var outerLoop = hpobj.Get3dCurves(true);
          var innerLoops = hpobj.Get3dCurves(false);

          // A hatch that fails to become a region is logged and skipped, so one bad hatch does not
          // stop the rest of the file from loading.
          try
          {
            Region? hatchBoundary = Region.CreateFromCurves(outerLoop, innerLoops, true);
            if (hatchBoundary is not null)
            {
              pears.Add(Pear(hatchBoundary, meta));
            }
          }
          catch (Exception ex)
          {
            Logger.Add(ex, "Region from hatch creation in Read3dmFile.");
          }

          continue;
        }
      }

      access.SetTwig(outputIndex, pears.ITwigFromPears());
    }

    // Gather all the named layers and their properties.
    // Note that this is not a list of layers present in the output shapes, it is
    // the complete list of all layers stored in the file.
    private void HarvestLayers(File3dm file, IDataAccess access, int outputIndex)
    {
      var pears = new List<Pear<string>>();

      foreach (var lyr in file.AllLayers)
      {
        // Deleted layers stay in the table so object layer indices remain valid, but they are left
        // out of this output.
        if (lyr.IsDeleted) continue;

        var meta = MetaData.Empty;
        meta = meta.Add("Layer.Id", lyr.Id);
        meta = meta.Add("Layer.Index", lyr.Index);
        meta = meta.Add("Layer.Colour", Colour.FromGdi(lyr.Color));
        // FullPath has logic to return the given path if there are no parents.
        meta = meta.Add("Layer.Path", lyr.FullPath);
        // Hidden takes priority, so a layer that is both hidden and locked is reported as
        // "Hidden".
        if (lyr.ComponentStatus.IsHidden)
          meta = meta.Add("Layer.State", "Hidden");
        else if (lyr.ComponentStatus.IsLocked)
          meta = meta.Add("Layer.State", "Locked");
        else
          meta = meta.Add("Layer.State", "Normal");

        pears.Add(Pear(lyr.Name, meta));
      }

      access.SetTwig(outputIndex, pears.TwigFromPears());
    }

    // Gather all the named views, but just as view states (i.e. we're not making views).
    private void HarvestNamedViews(File3dm file, IDataAccess access, int outputIndex)
    {
      var pears = new List<Pear<ViewportInfo>>();

      foreach (var v in file.AllNamedViews)
      {
        var meta = MetaData.Empty;
        meta = meta.Add("View.Id", v.NamedViewId);
        meta = meta.Add("View.Name", v.Name);

        pears.Add(Pear(v.Viewport, meta));
      }

      access.SetTwig(outputIndex, pears.TwigFromPears());
    }

    // Gather all the named construction planes, but just as plane states (i.e. we're not making CPlanes).
    private void HarvestNamedCPlanes(File3dm file, IDataAccess access, int outputIndex)
    {
      var pears = new List<Pear<Plane>>();

      foreach (var p in file.AllNamedConstructionPlanes)
      {
        var meta = MetaData.Empty;
        meta = meta.Add("CPlane.Name", p.Name);
        meta = meta.Add(StandardNames.Display.GridLines, p.GridLineCount);
        meta = meta.Add(StandardNames.Display.XAxis, Colour.FromGdi(p.GridXColor));
        meta = meta.Add(StandardNames.Display.YAxis, Colour.FromGdi(p.GridYColor));

        pears.Add(Pear(p.Plane, meta));
      }

      access.SetTwig(outputIndex, pears.TwigFromPears());
    }

    // Single-item, the document notes text.
    private void HarvestNotes(File3dm file, IDataAccess access, int outputIndex)
    {
      // A file without notes yields an empty string instead of null, so this output always holds
      // exactly one item.
      access.SetItem(outputIndex, file.Notes?.Notes ?? string.Empty);
    }

    // Lists are flat; we're assuming that there won't be user keys with no values, which I think is fair.
    private void HarvestUserKeys(File3dm file, IDataAccess access, int outputIndex)
    {
      // Keys and values are filled by the same index, so item n of User Keys pairs with item n of
      // User Strings.
      var keys = new string[file.Strings.Count];
      for (int i = 0; i < file.Strings.Count; ++i)
        keys[i] = file.Strings.GetKey(i);
      access.SetTwig(outputIndex, keys);
    }

    // Lists are flat; we're assuming that there won't be user keys with no values, which I think is fair.
    private void HarvestUserStrings(File3dm file, IDataAccess access, int outputIndex)
    {
      var vals = new string[file.Strings.Count];
      for (int i = 0; i < file.Strings.Count; ++i)
        vals[i] = file.Strings.GetValue(i);
      access.SetTwig(outputIndex, vals);
    }

    // Single-item, named 'Version' in the output.
    private void HarvestVersion(File3dm file, IDataAccess access, int outputIndex)
    {
      access.SetItem(outputIndex, file.ArchiveVersion);
    }

    #endregion

  }
}
