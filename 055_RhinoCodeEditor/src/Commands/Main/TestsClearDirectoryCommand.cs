/*
 * Adapts the generic site clear-directory command to the tests aspect, supplying the aspect, the
 * storage-site theme and localized prompt, title and error strings. The command is enabled only
 * while the tests status is Idle, recomputed whenever Status changes.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;


using RhinoUi = Rhino.UI;
using RunCodeUi = Rhino.Runtime.Code.Editor.UI;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Provides a command to clear the Tests library path and stored tests in the UI.
/// </summary>
/// <typeparam name="TEditor">The type of editor instance to manage.</typeparam>
[CommandIdentity("editor.testsClearDir", CommandExposure.Public)]
public class TestsClearDirectoryCommand<TEditor> : SiteClearDirectoryCommand<TEditor, Window>, IWindowCommand where TEditor : IMainEditor
{

  #region Constructors

  public TestsClearDirectoryCommand()
    : base()
  {
    Title = RhinoUi.Localization.LocalizeString("Clear Tests Browser", 1360);
    Description = RhinoUi.Localization.LocalizeString("Clear test groups and test cases from Tests panel", 1361);
  }

  #endregion


  #region ICommand

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);
    // Only Status is watched, matching OnModelChanged, which reads nothing else.
    Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.Status));
  }

  #endregion


  protected override ISiteAspect GetSiteLibraryAspect(TEditor editor)
  {
    // Reads m_editor rather than the editor argument, so binding must have set m_editor first.
    return m_editor.Tests;
  }

  protected override StorageSiteTheme GetStorageSiteTheme()
  {
    return UI.ThemeRegistry.Service.GetStorageSiteTheme();
  }

  protected override string GetSiteOpenPrompt()
  {
    return RhinoUi.Localization.LocalizeString("Select Tests Directory", 839);
  }

  protected override string GetActionTitle()
  {
    return RhinoUi.Localization.LocalizeString("Clear Tests Directory", 1467);
  }

  protected override string GetErrorMessage()
  {
    return RhinoUi.Localization.LocalizeString("Error Clearing Tests", 855);
  }


  protected override void OnModelChanged()
  {
    // Stricter than the change-directory command: Empty disables clearing, as does any status
    // other than Idle.
    CanExecute = TestingState.Idle == m_editor.Tests.Status;
  }
}
