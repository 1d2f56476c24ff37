/*
 * Localizes the revert-to-state command. Its base class calls CreateRevertToOneStateCommand with a
 * StorageState whenever it needs a sub-command for that state.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using Rhino.Runtime.Code.Storage;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.revertCodeToState")]
  public class CodeRevertToStateCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeRevertToStateCommand<TEditor> where TEditor : IEditor
  {
    public CodeRevertToStateCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Revert To State", 499);
      Description = Rhino.UI.Localization.LocalizeString("Revert active script to specific state", 501);
    }

    /// <summary>
    /// Returning this namespace's subclass instead of the base type is what gives each per-state
    /// entry the localized time-and-event title built in its constructor.
    /// </summary>
    protected override Rhino.Runtime.Code.Editor.Commands.CodeRevertToOneStateCommand<TEditor> CreateRevertToOneStateCommand(StorageState state)
    {
      return new CodeRevertToOneStateCommand<TEditor>(state);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Reverting Script", 502);
    }
  }
}
