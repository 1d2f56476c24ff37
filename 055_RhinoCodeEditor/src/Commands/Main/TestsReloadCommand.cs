using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Provides a command to reload the existing files in tests library.
/// </summary>
/// <typeparam name="TEditor">The type of editor instance to manage.</typeparam>
[CommandIdentity("editor.testsReload", CommandExposure.Public)]
public class TestsReloadCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TestsReloadCommand<TEditor> where TEditor : IMainEditor
{

  #region Constructors

  /// <summary>
  /// Only the title, description and error text change here; the reload behaviour comes from the
  /// base command.
  /// </summary>
  public TestsReloadCommand()
    : base()
  {
    Title = Rhino.UI.Localization.LocalizeString("Reload Tests", 844);
    Description = Rhino.UI.Localization.LocalizeString("Reload tests from current directory", 845);
  }

  #endregion


  protected override string GetErrorMessage()
  {
    return Rhino.UI.Localization.LocalizeString("Error Reloading Tests", 846);
  }
}
