/*
 * Command that installs a third-party package for a script. It opens a modal dialog whose view
 * model gets the code, the editor's open-logs command and the editor's theme registry.
 */
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code;
using Rhino.UI;


using Eto.Forms;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.addPackage", CommandExposure.Public)]
  public class PackageAddCommand :
    PackageAddCommand<EditorVM, Window>
  {
    public PackageAddCommand() : base(null)
    {
      Title = LOC.STR("Install Package");
      Description = LOC.STR("Install a third-party package for this script");
    }

    protected override void OpenPackageAddDialog(Window owner, Code code)
    {
      var vm  = new PackageAddDialogVM(code, m_model.Commands.Find<OpenLogsCommand>(), m_model.Themes);
      var dlg = new PackageAddDialog(owner, vm);

      // ShowModal blocks until the dialog closes, so the command does not return while the dialog
      // is open.
      dlg.ShowModal();
    }
  }
}
