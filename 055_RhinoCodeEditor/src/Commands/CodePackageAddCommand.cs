/*
 * Runs the dialog for installing a third-party package for a script. CreatePackageAddAspect builds
 * a PackageAddVM seeded from the editor's tip-dot option. BeginDialog builds the EditorPackages
 * window with status-bar commands and theme binding, and EndDialog records the tip-dot choice and
 * releases those commands. m_showTips carries the user's choice from one opening to the next.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.addPackage")]
  public class CodePackageAddCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodePackageAddCommand<TEditor, Window, PackageAddVM, EditorPackages>, IWindowCommand where TEditor : IEditor
  {
    /// <summary>
    /// Null means the dialog follows the editor option; a value is a choice that differed from that
    /// option when the dialog last closed.
    /// </summary>
    protected bool? m_showTips;

    public CodePackageAddCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Install Package", 618);
      Description = Rhino.UI.Localization.LocalizeString("Install a third-party package for this script", 621);
    }

    protected override PackageAddVM CreatePackageAddAspect(Code code)
    {
      return new PackageAddVM(code)
      {
        ShowTipDots = m_editor.Options.GeneralOptionsAspect.ShowTipDots
      };
    }

    protected override EditorPackages BeginDialog(Window owner, PackageAddVM vm, Code code)
    {
      // A stored choice overrides the option-based value the view model was created with.
      if (m_showTips != null) // Respect previous change user did
      {
        vm.ShowTipDots = (bool)m_showTips;
      }

      var ep = new EditorPackages(owner,vm);
      ep.InspectCommand = new StatusBarInspectLogsCommand(vm.Messages);
      ep.DismissCommand = new StatusBarDismissCommand(vm.Messages);
      // Keeps the dialog's theme tied to the registry's current theme.
      ep.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme);

      return ep;
    }

    protected override void EndDialog(EditorPackages dialog)
    {
      var tipDots = dialog.ShowTipDots;
      // Only a difference is stored. With the option true, a dialog value of true gives null, so
      // later option changes apply again; a dialog value of false stores false.
      if (tipDots != m_editor.Options.GeneralOptionsAspect.ShowTipDots)
      {
        m_showTips = tipDots;
      }
      else
      {
        m_showTips = null;
      }

      // Disposes the commands created in BeginDialog and clears them, so each opening gets new
      // ones tied to its own view model's messages.
      dialog.InspectCommand?.Dispose();
      dialog.DismissCommand?.Dispose();
      dialog.InspectCommand = null;
      dialog.DismissCommand = null;
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Opening Add Package Dialog", 633);
    }
  }
}
