/*
 * Specializes the generic single-item rename command for the tests aspect, building ScriptRenameVM
 * view models and EditorRenameDialog dialogs. The dialog follows the theme registry's current
 * theme, and its DataContext is cleared before the base EndDialog runs.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
///   Provide a command to rename a single file in the tests library.
/// </summary>
/// <typeparam name="TEditor">The type of editor to manage.</typeparam>
[CommandIdentity("editor.testsRenameOne", CommandExposure.Public)]
public class TestsRenameOneCommand<TEditor> : SiteRenameOneCommand<TEditor, Window, IMainTests, ScriptRenameVM, EditorRenameDialog>, IWindowCommand
  where TEditor : IMainEditor
{
  #region Constructor

  /// <summary>
  /// The editor's shared instance, which renames the selected test item.
  /// </summary>
  public TestsRenameOneCommand() : base()
  {
    Title = Rhino.UI.Localization.LocalizeString("Rename", 1326);
    Description = Rhino.UI.Localization.LocalizeString("Rename this item", 1327);
  }

  /// <summary>
  /// Strings are set again because this constructor chains to base(editor, item), not to the
  /// parameterless one.
  /// </summary>
  public TestsRenameOneCommand(TEditor editor, ITestItem item)
    : base(editor, item)
  {
    Title = Rhino.UI.Localization.LocalizeString("Rename", 1326);
    Description = Rhino.UI.Localization.LocalizeString("Rename this item", 1327);
  }

  #endregion


  protected override IMainTests GetLibraryAspect(TEditor editor)
  {
    return editor.Tests;
  }

  protected override Rhino.Runtime.Code.ILibrary GetLibrary(IMainTests aspect)
  {
    return aspect.Library;
  }

  /// <summary>
  /// With a LanguageIdentity the view model receives it alongside the code; the overload below
  /// passes only the code.
  /// </summary>
  protected override ScriptRenameVM CreateScriptRenameAspect(LanguageIdentity id, Rhino.Runtime.Code.ICode code)
  {
    return new ScriptRenameVM(id, code);
  }

  protected override ScriptRenameVM CreateScriptRenameAspect(Rhino.Runtime.Code.ICode code)
  {
    return new ScriptRenameVM(code);
  }

  /// <summary>
  /// The code argument is discarded; the dialog is built from the parent window and the view model
  /// alone.
  /// </summary>
  protected override EditorRenameDialog BeginDialog(Window parent, ScriptRenameVM aspect, Rhino.Runtime.Code.ICode _)
  {
    var dialog = new EditorRenameDialog(parent, aspect);
    // Binding to CurrentTheme of the theme registry service ties the dialog's theme to that
    // property instead of a fixed theme.
    dialog.ThemeBinding.Bind(UI.ThemeRegistry.Service, s => s.CurrentTheme);

    return dialog;
  }

  protected override void EndDialog(EditorRenameDialog dialog)
  {
    // DataContext is cleared before base.EndDialog, so the view model is detached from the
    // dialog's bindings first.
    dialog.DataContext = null;
    base.EndDialog(dialog);
  }

  protected override string GetErrorMessage()
  {
    return Rhino.UI.Localization.LocalizeString("Error Editing Test Script", 1328);
  }
}
