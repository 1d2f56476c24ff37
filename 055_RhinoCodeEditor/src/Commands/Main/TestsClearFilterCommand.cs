using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
///   Provide a command to clear the last applied filter, this will show
///   all scripts in the editor.
/// </summary>
/// <typeparam name="TEditor">The type of editor to manage.</typeparam>
[CommandIdentity("editor.testsClearFilter", CommandExposure.Public)]
public class TestsClearFilterCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TestsClearFilterCommand<TEditor>
  where TEditor : IMainEditor
{

  #region Constructors

  /// <summary>
  /// Only the text differs from the base clear-filter command.
  /// </summary>
  public TestsClearFilterCommand()
    : base()
  {
    Title = Rhino.UI.Localization.LocalizeString("Show All Test Scripts (Tests)", 1357);
    Description = Rhino.UI.Localization.LocalizeString(
      "Clear filter and show scripts of all languages in Tests panel", 1358);
  }

  #endregion


  /// <summary>
  /// The error text comes from this override, so it is tailored to the tests panel.
  /// </summary>
  protected override string GetErrorMessage()
  {
    return Rhino.UI.Localization.LocalizeString("Error Filtering Scripts", 1359);
  }
}
