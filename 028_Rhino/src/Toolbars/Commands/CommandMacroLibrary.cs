/*
 * Lets the user pick an RUI file and opens the macro editor on its macros, returning Success when
 * the editor closes with OK and Cancel otherwise.
 */
using Rhino;
using Rhino.Commands;
using RhinoWindows;
using System.Windows.Forms;

namespace Toolbars.Commands
{
  [CommandStyle(Style.Hidden)]
  public class CommandMacroLibrary : Command
  {
    public override string EnglishName => "MacroLibrary";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var result = RuiFileCollectionChooseOpenForm.ChooseOpenCollection(null, string.Empty, false, out RuiFile file);
      if (result != DialogResult.OK)
        return Result.Cancel;

      // OK without a chosen file reports Nothing rather than Cancel.
      if (file == null)
        return Result.Nothing;

      var form = new MacroEditor(file.Macros, System.Guid.Empty, System.Guid.Empty, string.Empty);
      var rc = (form.ShowDialog(RhinoWinApp.MainWindow) == DialogResult.OK) ? Rhino.Commands.Result.Success : Rhino.Commands.Result.Cancel;
      form.Dispose();
      return rc;
    }
  }
}
