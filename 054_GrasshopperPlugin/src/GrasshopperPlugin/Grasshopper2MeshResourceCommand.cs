/*
 * Converts one picked Rhino mesh into a Grasshopper 2 AssetMesh and writes it in binary to a .fm
 * file chosen in a save dialog.
 */
using System.Runtime.InteropServices;


using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;

using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;

namespace GrasshopperPlugin;

[Guid("DBF3C3C5-78B3-4721-AE36-DE48CF1DAC75")]
[CommandStyle(Style.ScriptRunner)]
public class Grasshopper2MeshResourceCommand : Grasshopper2AbstractCommand
{
  public override string EnglishName => "GH2MeshResource";

  protected override Result Run(RhinoDoc doc, RunMode mode)
  {
    // Pressing Enter without a pick is not accepted, and a cancelled or failed pick returns its
    // non-success result unchanged.
    var rc = RhinoGet.GetOneObject("Mesh to convert.", false, ObjectType.Mesh, out var objref);
    if(rc != Result.Success)
    {
      return rc;
    }

    var mesh = objref.Mesh();
    if(mesh == null)
    {
      return rc;
    }

    var save_file_dialog = new SaveFileDialog()
    {
      Title = "Mesh resource file.",
    };

    save_file_dialog.Filters.Add(new FileFilter("Flat Mesh Resource", ".fm"));

    if (save_file_dialog.Show() != DialogResult.Ok)
    {
      return Result.Cancel;
    }

    // FileMode.Create overwrites any existing file, and the nested usings dispose the writer and
    // then the stream once the mesh is written.
    using (var file = new FileStream(save_file_dialog.FileName, FileMode.Create))
    using (var writer = new BinaryWriter(file))
    {
      var res = new AssetMesh(mesh);
      res.Write(writer);
    }

    RhinoApp.WriteLine("Mesh written to resource: " + save_file_dialog.FileName);

    return Result.Success;
  }
}
