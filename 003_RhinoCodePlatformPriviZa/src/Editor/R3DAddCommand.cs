/*
 * Supplies two project-editor commands that add a script to a project. The first is built from a
 * title, a description, a project path and a language identity; the second adds the script that is
 * already open and uses fixed localized text. Both build a CommandCreateVM holding the project,
 * the code or target URI, the language's display name and the editor's tip-dot option, then show
 * it in a compact ProjectCommandDialog whose theme follows the current theme. When the dialog
 * closes, its DataContext is cleared before the base EndDialog runs. The remaining overrides only
 * supply localized prompt, filter and error strings and the storage-site theme.
 */
using System;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodePlatform.PriviZa.Editor;

[CommandIdentity("editor.projectAddCode", CommandExposure.Public)]
public class R3DAddCodeCommand : ProjectAddCodeCommand<RhinoCodeEditor.Aspects.IMainEditor, Window, CommandCreateVM, ProjectCommandDialog>,
    ILanguageItemCommand
{
  /// <summary>
  /// Returns the inherited m_language field, which is nullable.
  /// </summary>
  public LanguageSpec? Language => m_language;

  public R3DAddCodeCommand(string title, string description, RhinoCodeEditor.Aspects.IMainEditor editor,
    IProjectsAspect aspect, ProjectPath path, LanguageIdentity langId)
    : base(editor, aspect, path, langId)
  {
    Title = title;
    Description = description;
  }

  /// <summary>
  /// Used when a new script is created from a language identity and a target URI. The display name
  /// comes from the editor's language registry, and the tip-dot flag copies the general option as
  /// it stands when the view model is built.
  /// </summary>
  protected override CommandCreateVM CreateScriptCreateAspect(IProject project,
    LanguageIdentity id, Uri uri)
  {
    var langName = m_editor.Languages.GetLanguageName(id);
    return new CommandCreateVM(project, id, uri, langName)
    {
      ShowTipDots = m_editor.Options.GeneralOptionsAspect.ShowTipDots
    };
  }

  /// <summary>
  /// Variant for existing code, where the language identity is read from the code object itself.
  /// </summary>
  protected override CommandCreateVM CreateScriptCreateAspect(IProject project, Code code)
  {
    var langName = m_editor.Languages.GetLanguageName(code.Language.Id);
    return new CommandCreateVM(project, code, langName)
    {
      ShowTipDots = m_editor.Options.GeneralOptionsAspect.ShowTipDots
    };
  }

  protected override ProjectCommandDialog BeginDialog(Window parent, CommandCreateVM vm)
  {
    var dialog = new ProjectCommandDialog(parent, vm, compact: true);
    // One way only: theme changes in the registry update the dialog, and the dialog never writes a
    // theme back.
    dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);
    return dialog;
  }

  protected override void EndDialog(ProjectCommandDialog dialog)
  {
    // Detaches the view model before base cleanup, so the closed dialog no longer refers to it.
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

  protected override string GetAnyFilterDescription()
  {
    return Localization.LocalizeString("Any Language (*.*)", 138);
  }

  protected override string GetErrorMessage()
  {
    return Localization.LocalizeString("Error Adding Project Command", 28);
  }
}

[CommandIdentity("editor.projectAddCode", CommandExposure.Public)]
public class R3DAddCurrentCodeCommand<TEditor> :
    ProjectAddCurrentCodeCommand<RhinoCodeEditor.Aspects.IMainEditor, Window, CommandCreateVM, ProjectCommandDialog>
    where TEditor : RhinoCodeEditor.Aspects.IMainEditor
{
  /// <summary>
  /// Has no parameters, so the title and description are fixed localized strings rather than values
  /// passed in.
  /// </summary>
  public R3DAddCurrentCodeCommand()
  {
    Title = Localization.LocalizeString("Add To Project", 1128);
    Description = Localization.LocalizeString("Add script to active project", 1129);
  }

  protected override CommandCreateVM CreateScriptCreateAspect(IProject project, Code code)
  {
    var langName = m_editor.Languages.GetLanguageName(code.Language.Id);
    return new CommandCreateVM(project, code, langName)
    {
      ShowTipDots = m_editor.Options.GeneralOptionsAspect.ShowTipDots
    };
  }

  protected override ProjectCommandDialog BeginDialog(Window parent, CommandCreateVM vm)
  {
    var dialog = new ProjectCommandDialog(parent, vm, compact: true);
    dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);
    return dialog;
  }

  protected override void EndDialog(ProjectCommandDialog dialog)
  {
    dialog.DataContext = null;
    base.EndDialog(dialog);
  }

  protected override string GetErrorMessage()
  {
    return Localization.LocalizeString("Error Adding Project Script", 1130);
  }
}
