/*
 * Builds one menu entry for a single recorded storage state. The entry is labeled with the time
 * the state was recorded and the kind of event behind it, and the StorageState is handed to the
 * base constructor, which performs the revert when the entry is run.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using Rhino.Runtime.Code.Storage;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.revertCodeToOneState")]
  public class CodeRevertToOneStateCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeRevertToOneStateCommand<TEditor> where TEditor : IEditor
  {
    public CodeRevertToOneStateCommand(StorageState state)
      : base(state)
    {
      // Title starts as the time of day plus a separator, so 14:05:30 gives "14:05:30 - ", and the
      // switch then appends the event name. An event other than the three cases leaves only the
      // time and the trailing separator.
      Title = $"{state.TimeStamp.TimeOfDay} - ";

      switch (state.Event)
      {
        case StorageEvent.Load:
          Title += Rhino.UI.Localization.LocalizeString("Load", 503);
          break;

        case StorageEvent.Save:
          Title += Rhino.UI.Localization.LocalizeString("Save", 504);
          break;

        case StorageEvent.FileChanged:
          Title += Rhino.UI.Localization.LocalizeString("Changed Outside Of Editor", 507);
          break;
      }

      // The description uses the full timestamp, not just the time of day, so entries from
      // different days can still be told apart.
      Description =
        string.Format(Rhino.UI.Localization.LocalizeString("Revert to {0}", 290), state.TimeStamp.ToString());

      // CanExecute is set unconditionally, so every per-state entry is enabled whatever state it
      // was built from.
      CanExecute = true;
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Reverting Script", 510);
    }
  }
}
