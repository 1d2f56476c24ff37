using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to duplicate the active script as a new one
/// </summary>
[CommandIdentity("editor.duplicateCurrentCode")]
public class CodeDuplicateCommand<TEditor>
  : Rhino.Runtime.Code.Editor.Commands.CodeDuplicateCommand<TEditor>
  where TEditor : IMainEditor
{
  /// <summary>
  /// Initializes a new instance of the <see cref="CodeDuplicateCommand{TEditor}"/> class.
  /// </summary>
  public CodeDuplicateCommand() : base()
  {
    // Only the labels are set here. The duplicating behaviour and its shortcut, if any, come from
    // the base command.
    Title = Localization.LocalizeString("Duplicate", 1043);
    LongTitle = Localization.LocalizeString("Duplicate Script", 1044);
    Description = Localization.LocalizeString("Duplicate active script as new", 1045);
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Localization.LocalizeString("Error Duplicating Script", 1046);
}
