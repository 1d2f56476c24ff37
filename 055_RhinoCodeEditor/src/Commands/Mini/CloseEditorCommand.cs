/*
 * Defines the close-editor command for mini editors; it keeps the inherited window-closing
 * behavior and only supplies a shortcut, localized title and description, and its error text, and
 * it is enabled as soon as it is built.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Mini;

/// <summary>
/// Close script editor command.
/// </summary>
[CommandIdentity("editor.closeEditor", CommandExposure.Public)]
public class CloseEditorCommand<TEditor> : CloseWindowCommand<TEditor>, IWindowCommand
  where TEditor : IMiniEditor
{
  #region Properties

  public Keys Shortcut { get; }
  
  #endregion

  #region Constructor

  public CloseEditorCommand()
  {
    Shortcut = UI.Extensions.Modifier | Eto.Forms.Keys.W;
    
    Title = Localization.LocalizeString("Close Editor", 1496);
    Description = Localization.LocalizeString("Close script editor", 1497);

    // Keys is built from Shortcut after Shortcut is set, so the exposed Shortcut and the
    // registered key binding are the same combination.
    Keys = new ShortKeys(Shortcut);
    CanExecute = true;
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Protected

  protected override string GetErrorMessage() => Localization.LocalizeString("Error Closing Editor", 1385);

  #endregion
}
