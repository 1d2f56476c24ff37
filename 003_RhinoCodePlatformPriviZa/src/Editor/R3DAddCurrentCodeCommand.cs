using Eto.Forms;

using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Ghs = Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.UI;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;

namespace RhinoCodePlatform.PriviZa.Editor
{
  /// <summary>
  /// Displays a command dialog to specify command details like label and aliases.
  /// </summary>
  /// <typeparam name="TEditor"> The type of the main editor. </typeparam>
  [CommandIdentity(
    "editor.projectAddCode",
    default(CommandExposure))]
  public class R3DAddCurrentCodeCommand<TEditor> :
    ProjectAddCurrentCodeCommand<IMainEditor, Window, CommandCreateVM, ProjectCommandDialog>,
    IWindowCommand
    where TEditor : IMainEditor
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="R3DAddCurrentCodeCommand{TEditor}"/> class.
    /// </summary>
    public R3DAddCurrentCodeCommand()
    {
      Title = Localization.LocalizeString("Add To Project", 1128);
      Description = Localization.LocalizeString("Add script to active project", 1129);
    }

    protected override CommandCreateVM CreateScriptCreateAspect(IProject project, Code code)
    {
      // The display name is taken from the language of the code being added.
      string name = m_editor.Languages.GetLanguageName(code.Language.Id);
      return new CommandCreateVM(project, code, name)
      {
        ShowTipDots = m_editor.Options.GeneralOptionsAspect.ShowTipDots,
      };
    }

    protected override ProjectCommandDialog BeginDialog(Window parent, CommandCreateVM vm)
    {
      var dialog = new ProjectCommandDialog(parent, vm, true);
      // One-way binding makes the dialog follow the current theme, while theme changes from the
      // dialog are not sent back.
      dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);
      return dialog;
    }

    protected override void EndDialog(ProjectCommandDialog dialog)
    {
      // Ensure disposing the view-model of the dialog.
      dialog.DataContext = null;
      base.EndDialog(dialog);
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString("Error Adding Project Script", 1130);
    }
  }
}
