/*
 * Lists the editor actions a sub-command can trigger; SubCommand runs only when the editor's
 * pending value matches its own.
 */
namespace BlockEdit
{
  public enum CommandToRun
  {
    None,
    AddObject,
    RemoveObject,
    BasePoint,
    ApplyInPlaceEditItemChanges
  }
}
