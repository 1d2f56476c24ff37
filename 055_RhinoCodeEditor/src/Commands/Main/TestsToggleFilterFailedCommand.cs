/*
 * Binds the base result-filter toggle to the Failed kind and further limits its availability to
 * times when the tests aspect reports failed results.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
///   Provides a command to toggle filtering failed test results.
/// </summary>
/// <typeparam name="TEditor">The type of editor instance to manage.</typeparam>
[CommandIdentity("editor.testsFilterFailed", CommandExposure.Public)]
public class TestsToggleFilterFailedCommand<TEditor> : ToggleTestsResultFilterCommand<TEditor>
  where TEditor : IMainEditor
{

  #region Constructors

  public TestsToggleFilterFailedCommand()
    : base(TestsFilterKind.Failed)
  {
    Title = Rhino.UI.Localization.LocalizeString("Show Failed Tests Only", 1354);
    Description = Rhino.UI.Localization.LocalizeString("Only show failed tests in Test panel", 1355);
  }

  #endregion


  public override void Bind(TEditor editor)
  {
    base.Bind(editor);
    // HasFailedResults is watched in addition to whatever base.Bind registers, so the extra
    // condition in OnModelChanged is refreshed.
    Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.HasFailedResults));
  }

  protected override string GetErrorMessage()
  {
    return Rhino.UI.Localization.LocalizeString("Error Filtering Tests", 1356);
  }

  protected override void OnModelChanged()
  {
    base.OnModelChanged();
    // The base result comes first and is then narrowed: base true with HasFailedResults false
    // gives false, and this line can never enable a command the base disabled.
    CanExecute &= m_editor.Tests.HasFailedResults;
  }
}
