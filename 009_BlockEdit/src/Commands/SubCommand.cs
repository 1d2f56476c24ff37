/*
 * Base for the block edit sub-commands. Each one stores the CommandToRun value it stands for and
 * runs only if the document's editor exists and its pending CommandToRun equals that value. When
 * an edit item is open but the model is not yet prepared for editing, the check fails and reports
 * that in-place edit mode is required: as an error dialog in interactive runs, or as a
 * command-line message otherwise.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace BlockEdit.Commands
{
  [CommandStyle(Style.DoNotRepeat | Style.NotUndoable | (Style)32)]
  public abstract class SubCommand : Command
  {
    protected SubCommand(CommandToRun command)
    {
      CommandToRun = command;
    }

    CommandToRun CommandToRun { get; }

    protected bool IsOkayToRunCommand(RhinoDoc doc, RunMode mode)
    {
      var editor = GetEditor(doc);
      if (editor == null)
        return false;
      if (editor.Collection.EditItem == null || editor.Collection.ModelPreparedForEdit)
        return editor.CommandToRun == CommandToRun;
      var msg = Localization.LocalizeString("Command only allowed when in InPlaceBlockEdit mode", this, 4);
      if (mode == RunMode.Interactive)
        Dialogs.ShowMessage(msg, Localization.LocalizeString("Add Objects Error", this, 5), ShowMessageButton.OK, ShowMessageIcon.Error);
      else
        RhinoApp.WriteLine(msg);
      return false;
    }

    internal Editor GetEditor(RhinoDoc doc)
    {
      return Editor.GetOrCreateEditor(doc.RuntimeSerialNumber);
    }
  }
}
