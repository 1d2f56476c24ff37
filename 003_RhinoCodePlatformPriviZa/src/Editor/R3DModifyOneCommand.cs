/*
 * Opens an edit dialog for a single project item, choosing the view model and the dialog by the
 * kind of code the item holds. Code that is a PriviZaComponentEditable gets a ComponentEditVM and,
 * in BeginDialog, a ProjectComponentDialog; any other code gets a CommandEditVM and a
 * ProjectCommandDialog. The dialog is bound to the current theme when it is created, and its
 * DataContext is cleared before the base class finishes closing it.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands.Main;
using Rhino.Runtime.Code.Projects;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

using RhinoCodePlatform.PriviZa.Projects;

namespace RhinoCodePlatform.PriviZa.Editor
{
  [CommandIdentity("editor.projectModifyOne", CommandExposure.Public)]
  public class R3DModifyOneCommand : ProjectModifyOneCommand<
    RhinoCodeEditor.Aspects.IMainEditor, Window,
    ProjectCodeVM, EditorProjectCode>
  {
    /// <summary>
    /// Sets only the title and description, without an editor or an item; those come through the
    /// other constructor.
    /// </summary>
    public R3DModifyOneCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Edit", 39);
      Description = Rhino.UI.Localization.LocalizeString("Edit project item", 118);
    }

    public R3DModifyOneCommand(RhinoCodeEditor.Aspects.IMainEditor editor, IProjectItem item) : base(editor, item)
    {
      Title = Rhino.UI.Localization.LocalizeString("Edit", 41);
      Description = Rhino.UI.Localization.LocalizeString("Edit project item", 42);
    }

    protected override IEditorCommand CreateRelinkCommand(ProjectCodeVM aspect, ProjectCode code)
    {
      return new ProjectRelinkCommand<RhinoCodeEditor.Aspects.IMainEditor>(aspect, code);
    }

    protected override ProjectCodeVM GetCodeEditAspect(RhinoCodeEditor.Aspects.IMainEditor editor, IProject project, ProjectCode code)
    {
      // Tip-dot visibility follows the editor's general options and is copied onto whichever view
      // model is built.
      bool showTipDots = m_editor.Options.GeneralOptionsAspect.ShowTipDots;

      string langName = m_editor.Languages.GetLanguageName(code.LanguageSpec);

      if (code is PriviZaComponentEditable componentCode)
        return new ComponentEditVM(project, componentCode, langName) { ShowTipDots = showTipDots };

      return new CommandEditVM(m_editor, project, code, langName) { ShowTipDots = showTipDots };
    }

    protected override EditorProjectCode BeginDialog(Window parent, ProjectCodeVM vm)
    { 
      EditorProjectCode dialog;
      // This type test mirrors GetCodeEditAspect, where only component code yields a
      // ComponentEditVM.
      if (vm is ComponentEditVM cmpVM)
      {
        dialog = new ProjectComponentDialog(parent, cmpVM);
      }
      else
      {
        dialog = new ProjectCommandDialog(parent, vm, false);
      }

      // A one-way binding makes the dialog follow theme changes from ThemeRegistry without writing
      // anything back.
      dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);
      return dialog;
    }

    protected override void EndDialog(EditorProjectCode dialog)
    {
      // Clearing DataContext detaches the view model from the dialog before the base class ends
      // it.
      dialog.DataContext = null;
      base.EndDialog(dialog);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Editing Project Script", 43);
    }
  }
}
