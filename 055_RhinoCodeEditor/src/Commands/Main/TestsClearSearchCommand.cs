using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Provides a command to clear test search pattern and show all test items.
/// </summary>
/// <typeparam name="TEditor">The type of editor instance to manage.</typeparam>
[CommandIdentity("editor.testsClearSearch", CommandExposure.Public)]
public class TestsClearSearchCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TestsClearSearchCommand<TEditor>
  where TEditor : IMainEditor
{

  #region Constructors

  /// <summary>
  /// Only the text differs from the base clear-search command.
  /// </summary>
  public TestsClearSearchCommand()
    : base()
  {
    Title = Rhino.UI.Localization.LocalizeString("Clear Test Search", 847);
    Description = Rhino.UI.Localization.LocalizeString("Clear test search box and show all test items", 848);
  }

  #endregion


  /// <summary>
  /// The error text comes from this override, so it is tailored to clearing the test search.
  /// </summary>
  protected override string GetErrorMessage()
  {
    return Rhino.UI.Localization.LocalizeString("Error Clearing Search", 849);
  }
}
