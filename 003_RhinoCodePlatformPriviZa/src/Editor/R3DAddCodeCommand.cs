/*
 * Overrides the hooks of the base project add-code command: a CommandCreateVM built from the
 * project, the language and the target URI is shown in a ProjectCommandDialog that follows the
 * current theme. The dialog's view-model is detached when the dialog ends.
 */
using System;

using Eto.Forms;

using Rhino.UI;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Ghs = Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.UI;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;



namespace RhinoCodePlatform.PriviZa.Editor;

/// <summary>
/// Displays a command dialog to specify command details like label and aliases.
/// </summary>
[CommandIdentity(
  "editor.projectAddCode",
  default(CommandExposure))]
public class R3DAddCodeCommand :
  ProjectAddCodeCommand<IMainEditor, Window, CommandCreateVM, ProjectCommandDialog>,
  IWindowCommand,
  ILanguageItemCommand
{
  public LanguageSpec Language => m_language;

  /// <summary>
  /// Title and Description are assigned after the base constructor has run, so they replace
  /// anything the base set.
  /// </summary>
  public R3DAddCodeCommand(
    string title, 
    string description, 
    IMainEditor editor, 
    Ghs.IProjectsAspect aspect, 
    ProjectPath path,
    LanguageIdentity langId) : 
    base(editor, aspect, path, langId)
  {
    // This can be externally created, so title and description are not guaranteed without specifying them.
    Title = title;
    Description = description;
  }

  protected override CommandCreateVM CreateScriptCreateAspect(IProject project, LanguageIdentity id, Uri uri)
  {
    // The language's display name is looked up once here and stored in the view-model. ShowTipDots
    // copies the editor option as it stands when the dialog is created.
    string name = m_editor.Languages.GetLanguageName(id);
    return new CommandCreateVM(project, id, uri, name)
    {
      ShowTipDots = m_editor.Options.GeneralOptionsAspect.ShowTipDots,
    };
  }

  protected override ProjectCommandDialog BeginDialog(Window parent, CommandCreateVM vm)
  {
    var dialog = new ProjectCommandDialog(parent, vm, true);
    // The one-way binding makes the dialog follow theme changes in the registry without writing
    // back to it.
    dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);
    return dialog;
  }

  protected override void EndDialog(ProjectCommandDialog dialog)
  {
    // Ensure disposing the view-model of the dialog.
    dialog.DataContext = null;
    base.EndDialog(dialog);
  }

  protected override StorageSiteTheme GetStorageSiteTheme()
  {
    return ThemeRegistry.Service.GetStorageSiteTheme();
  }

  protected override string GetOpenPrompt()
  {
    return Localization.LocalizeString("Select Command Script", 87);
  }

  protected override string GetErrorMessage()
  {
    return Localization.LocalizeString("Error Adding Project Command", 28);
  }

}
