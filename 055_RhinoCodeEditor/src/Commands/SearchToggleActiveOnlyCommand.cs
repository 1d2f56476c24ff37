using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Search and toggle active only (if editor) or all browse tabs 
/// </summary>
[CommandIdentity("editor.toggleActiveOnly")]
public class SearchToggleActiveOnlyCommand : Rhino.Runtime.Code.Editor.Commands.SearchToggleActiveOnlyCommand<IMainEditor>
{
  /// <summary>
  /// Search and toggle active only (if editor) or all browse tabs 
  /// </summary>
  public SearchToggleActiveOnlyCommand()
  {
    // Title and description are the only customization; the toggling itself comes from the base
    // command.
    Title = Rhino.UI.Localization.LocalizeString("Toggle Search Active or All Scripts", 821) /* Toggle Search Active or All Scripts */;
    Description = Rhino.UI.Localization.LocalizeString("Toggle search and replace in active script or all open scripts", 822) /* Toggle search and replace in active script or all open scripts */;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Toggling Search Active Only", 823) /* Error Toggling Search Active Only */;
}
