/*
 * Adds a new test script for one language at a given library path, using the create-dialog flow of
 * the inherited base command. The base asks this class for a TestCreateVM view model, then a
 * dialog built from it, and finally hands the dialog back to EndDialog for teardown. The title and
 * description come from the caller. Language exposes the stored language so the command can be
 * listed as a language item.
 */
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Testing;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to add a new test script for a specific language
/// </summary>
[CommandIdentity("editor.newTestFromLanguage")]
public class CodeNewTestOfLanguageAtPathCommand<TEditor>
  : CodeNewOfAtCommand<TEditor, Window, TestCreateVM, IStoredTestsLibrary, EditorCreateDialog>, IWindowCommand, ILanguageItemCommand
  where TEditor : IMainEditor
{
  /// <inheritdoc/>
  public LanguageSpec Language => m_language;

  /// <summary>
  /// Initializes a new instance of the <see cref="CodeNewTestOfLanguageAtPathCommand{TEditor}"/> class.
  /// </summary>
  public CodeNewTestOfLanguageAtPathCommand(string title, string description, TEditor editor, ISiteAspect aspect, ILibraryPath path, LanguageIdentity langId)
    : base(editor, aspect, path, langId)
  {
    Title = title;
    Description = description;
  }

  /// <inheritdoc/>
  protected override TestCreateVM CreateTestCreateAspect(LanguageIdentity language, IStoredTestsLibrary library, ILibraryPath path)
  {
    // The site aspect must implement ITestsAspect, or this cast throws. Its templates for the
    // language fill the dialog.
    var templates = ((ITestsAspect)m_aspect).GetAddTemplates(language);
    // The dialog heading embeds the language's display name.
    return new TestCreateVM(string.Format(Localization.LocalizeString("Add Test ({0})", 403), m_editor.Languages.GetLanguageName(m_language)), m_language, library, m_path, templates)
    {
      // The tip-dot option is copied once when the view model is created, so later changes to the
      // option do not reach an open dialog.
      ShowPanelTipDots = m_editor.Options.ShowTipDots,
    };
  }

  /// <inheritdoc/>
  protected override EditorCreateDialog BeginDialog(Window parent, TestCreateVM aspect)
  {
    var dialog = new EditorCreateDialog(parent, aspect);
    dialog.ThemeBinding.Bind<ThemeRegistry>(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);

    return dialog;
  }

  /// <inheritdoc/>
  protected override void EndDialog(EditorCreateDialog dialog)
  {
    // The dialog's DataContext is cleared before the base teardown, which detaches the view model
    // from the dialog.
    dialog.DataContext = default;
    base.EndDialog(dialog);
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Localization.LocalizeString("Error Adding Test Script", 1013);
}
