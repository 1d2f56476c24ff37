/*
 * Offers a command that, when the tests aspect can produce an add-menu group, shows that group's
 * menus in an EditorMenu over the parent window. Availability is recomputed from the aspect's
 * mutability and testing status by the handlers registered in Bind.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;

using RhinoUi = Rhino.UI;
using RunCodeUi = Rhino.Runtime.Code.Editor.UI;
using RunCore = Rhino.Runtime.Code.Editor;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
///   Provides a command to add a new or existing file to Tests library.
/// </summary>
/// <typeparam name="TEditor">The type of editor instance to manage.</typeparam>
[CommandIdentity("editor.testsAddCode", CommandExposure.Public)]
public class TestsAddCodeCommand<TEditor> : EditorCommand<TEditor, Window>, IWindowCommand
  where TEditor : IMainEditor
{

  #region Constructors

  public TestsAddCodeCommand()
    : base()
  {
    Title = RhinoUi.Localization.LocalizeString("Add New Test", 1323);
    Description =RhinoUi.Localization.LocalizeString("Add new test script to directory currently set in Tests panel", 1324);
  }

  #endregion


  #region ICommand

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);
    // Both properties feed OnModelChanged, so a change to either one re-evaluates CanExecute;
    // dropping one would leave the command's availability stale when that property changes.
    Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.IsMutable));
    Bind(OnModelChanged, editor.Tests, nameof(ITestsAspect.Status));
  }

  public override Task Execute(Window parent, System.Threading.CancellationToken token)
  {
    // If TryGetAddMenu yields no group, nothing is shown and the command still completes normally.
    if (m_editor.Tests.TryGetAddMenu(out var group))
    {
      // The menu takes its items from group.Menus and its look from the editor's theme.
      var menu = new EditorMenu()
      {
        DataStore = group.Menus,
        Theme = m_editor.Theme
      };

      menu.Show(parent);
    }

    // Execute awaits nothing, so it returns an already completed task.
    return Task.CompletedTask;
  }

  #endregion


  protected virtual void OnModelChanged()
  {
    // Both conditions are required: a mutable library whose Status is anything other than Idle
    // still disables the command.
    CanExecute = m_editor.Tests.IsMutable && TestingState.Idle == m_editor.Tests.Status;
  }

  protected override string GetErrorMessage()
  {
    return RhinoUi.Localization.LocalizeString("Error Adding New Test Script", 1325);
  }
}
