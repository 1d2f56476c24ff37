/*
 * Prompts the user in Rhino to pick surfaces, polysurfaces, SubDs, extrusions and, if allowed,
 * meshes or single Brep faces, and collects each converted geometry with metadata holding its
 * Rhino object id and attributes. Get loops on a GetObject prompt until objects are picked, Enter
 * is pressed or the prompt is cancelled. ToTree then turns the collected results into a
 * single-twig tree at path zero. The constructor creates a CustomDisplay, and Dispose disables,
 * clears and disposes it before redrawing the active document.
 */
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistants;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Parameters.Pickers;

public sealed class SurfacePicker : IDisposable
{
  private readonly CustomDisplay _display;
  /// <summary>
  /// _items and _metas stay parallel: each branch that adds to one also adds to the other, so
  /// ToTree can pair them by index.
  /// </summary>
  private readonly List<object> _items = new();
  private readonly List<MetaData> _metas = new();

  public SurfacePicker(bool allowMultiple, bool allowMeshes)
  {
    AllowMultiple = allowMultiple;
    AllowMeshes = allowMeshes;

    _display = new CustomDisplay(AllowMultiple);
  }

  public void Dispose()
  {
    _display.Enabled = false;
    _display.Clear();
    _display.Dispose();

    RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
  }

  public string DefaultPrompt => AllowMultiple
    ? "pick one or more surfaces to reference."
    : "pick a surface to reference.";

  public string? Prompt { get; set; }

  public bool AllowMultiple { get; }
  public bool AllowMeshes { get; }
  public bool AllowSubObjects { get; set; }

  public bool Get()
  {
    while (true)
    {
      //Pick things.
      var picker = new GetObject();

      var prompt = Prompt ?? DefaultPrompt;
      // The Enter hint appears only when earlier picks exist, because Nothing returns true only in
      // that case.
      if (AllowMultiple && _items.Count > 0)
        prompt += " Or press Enter to accept the current surfaces.";

      picker.SetCommandPrompt(prompt);
      picker.AcceptNothing(true);
      picker.EnablePreSelect(true, true);
      picker.SubObjectSelect = AllowSubObjects;
      picker.GeometryFilter = ObjectType.Surface | ObjectType.Brep | ObjectType.SubD | ObjectType.Extrusion;

      if (AllowMeshes)
        picker.GeometryFilter |= ObjectType.Mesh;

      // GetMultiple(1, 0) asks for at least one object with no upper limit.
      var go = AllowMultiple
        ? picker.GetMultiple(1, 0)
        : picker.Get();

      // Since AcceptNothing is on, Enter with no pick lands here and succeeds only if _items still
      // holds results from an earlier Get call.
      if (go == GetResult.Nothing)
        return _items.Count > 0;

      // Cancel aborts the picker.
      if (go == GetResult.Cancel)
        return false;

      if (go != GetResult.Object)
      {
        // In multiple mode any other result, such as an option, prompts again. In single mode it
        // prompts again only while nothing has been collected yet.
        if (AllowMultiple || _items.Count <= 0)
          continue;

        return true;
      }

      foreach (var objRef in picker.Objects())
      {
        if (AllowMeshes && objRef.Object().ObjectType == ObjectType.Mesh)
        {
          _items.Add(objRef.Mesh()!.DuplicateMesh());
          _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId, objRef.Object().Attributes));
        }

        var compIndex = objRef.GeometryComponentIndex;
        // With sub-object selection a picked Brep face is duplicated on its own and its face index
        // is added to the metadata. Otherwise the whole geometry goes through
        // SurfaceTypeAssistant, and anything it returns null for is skipped.
        if (AllowSubObjects && compIndex.ComponentIndexType == ComponentIndexType.BrepFace)
        {
          var f = objRef.Face()!.DuplicateFace(duplicateMeshes: true);
          if (f is null)
            continue;

          _items.Add(f);
          _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId, objRef.Object().Attributes).Add(StandardNames.Rhino.Index, objRef.Face()!.FaceIndex));
        }
        else
        {
          var g = SurfaceTypeAssistant.ToGrasshopperSurfaceType(objRef.Geometry());
          if (g is not null)
          {
            _items.Add(g);
            _metas.Add(MetaData.Empty.AddRhinoId(objRef.ObjectId, objRef.Object().Attributes));
          }
        }
      }

      // Returns false when none of the picked objects could be converted.
      return _items.Count > 0;
    }
  }

  public Tree<object?> ToTree()
  {
    // Each item is paired with the metadata at the same index.
    var pears = new Pear<object?>[_items.Count];
    for (var i = 0; i < _items.Count; i++)
      pears[i] = Pear<object?>.Create(_items[i], _metas[i]);

    return Garden.TreeFromTwigs(Paths.Zero, new[] { Garden.TwigFromPears(pears) });
  }
}
