/*
 * Exports one picked mesh or SubD to a .minimesh file through MiniMesh.WriteToFile, with the save
 * dialog prefilled with the document name.
 */
using System.Runtime.InteropServices;


using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;

using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Geometry;
using Rhino.Display;

namespace GrasshopperPlugin;

/// <summary>
/// This command converts a rhino mesh into a MiniMesh file.
/// </summary>
[Guid("94f997fd-501a-4cef-9f9d-df656349c63c")]
[CommandStyle(Style.ScriptRunner)]
public class Grasshopper2MiniMeshCommand : Grasshopper2AbstractCommand
{
  public override string EnglishName => "GH2MiniMeshExport";

  protected override Result Run(RhinoDoc doc, RunMode mode)
  {
    var obj_res = RhinoGet.GetOneObject("Mesh or SubD to encode", false, ObjectType.Mesh | ObjectType.SubD, out var obj_ref);
    if(obj_res != Result.Success)
    {
      return obj_res;
    }


    Mesh mesh = null;
    // A SubD becomes a mesh of its control net rather than of its refined surface, so the file
    // holds the coarse cage.
    if(obj_ref.Geometry().ObjectType == ObjectType.Mesh)
    {
      mesh = obj_ref.Mesh();
    }
    else if(obj_ref.Geometry().ObjectType == ObjectType.SubD)
    {
      mesh = Mesh.CreateFromSubDControlNet(obj_ref.SubD());
    }

    // Any other geometry, or a conversion that gives no mesh, ends the command with Nothing and
    // writes no file.
    if(mesh == null)
    {
      return Result.Nothing;
    }

    var save_file_dialog = new SaveFileDialog
    {
      Title = "MiniMesh export",
      FileName = doc.Name,
    };

    // The filter limits the save dialog to the .minimesh extension; the chosen path is passed on
    // unchanged.
    save_file_dialog.Filters.Add(new FileFilter("Minimal Mesh", ".minimesh"));

    if (save_file_dialog.Show() != DialogResult.Ok)
    {
      return Result.Cancel;
    }

    MiniMesh.WriteToFile(mesh, save_file_dialog.FileName);

    return Result.Success;
  }
}
