/*
 * Opens a Grasshopper 2 file for examination with DocumentIO.Examine. Scripted runs take the path
 * as typed text, and interactive runs pick it in an open-file dialog. Both branches build
 * DocumentIO with the same arguments and return Success once Examine returns; a cancelled prompt
 * or dialog returns Cancel.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Commands;
using Grasshopper2.Eto.Drawing;
using DocumentationPlatform;
using Eto.Forms;
using Rhino.Input;

namespace GrasshopperPlugin
{
  [System.Runtime.InteropServices.Guid("71064A6F-1D73-46D6-9309-282B170F1B0B")]
  public class Grasshopper2ExamineFileCommand : Grasshopper2AbstractCommand
  {
    public override string EnglishName => "GH2ExamineFile";

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Scripted runs read the path from the command line instead of a dialog, and the path is not
      // checked before Examine.
      if (mode is RunMode.Scripted)
      {
        var fileName = string.Empty;
        if (RhinoGet.GetString("File to examine", false, ref fileName) != Result.Success)
          return Result.Cancel;
        var io = new DocumentIO(null, true, true, false, true);
        io.Examine(fileName, false);
        return Result.Success;
      }

      var dialog = new OpenFileDialog
      {
        Title = "Examine Grasshopper 2 file",
        MultiSelect = false
      };
      dialog.Filters.Add(new FileFilter("Grasshopper2 Documents", ".ghz", ".ghbackup", ".ghautosave"));
      // This second filter lets any file be chosen.
      dialog.Filters.Add(new FileFilter("Other Files", ".*"));
      if (dialog.Show((Window)null) != DialogResult.Ok) return Result.Cancel;
      var fileNameFromDialog = dialog.FileName;
      var io2 = new DocumentIO(null, true, true, false, true);
      io2.Examine(fileNameFromDialog, false);
      return Result.Success;
    }
  }
}
