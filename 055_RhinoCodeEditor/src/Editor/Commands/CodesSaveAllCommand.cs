/*
 * Saves every open script in turn through CodeSaveCommand.SaveScriptAsync. Scripts that are
 * read-only, either by stored status or by their storage, are skipped. Each save is awaited before
 * the next one starts, so a script whose status is StoredNow prompts for a site before the
 * following script is handled.
 */
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  using Rhino.Runtime.Code.Editor.Aspects;
  using Rhino.Runtime.Code.Storage;
  using Rhino.UI;

  [CommandId("editor.saveAllCodes", Keys.Alt | Keys.S)]
  sealed class CodesSaveAllCommand : WithCodeWriteCommand
  {
    public CodesSaveAllCommand()
    {
      Title = Localization.LocalizeString("Save All", 312);
      Description = Localization.LocalizeString("Save all open scripts", 313);
    }

    public override async Task ExecuteWith(RCE rce)
    {
      foreach (var item in rce.GetModel().Codes)
      {
        var code = item.Code;
        var storedStatus = code.StoredStatus;
        if (StorageStatus.StoredAllReadOnly != storedStatus)
        {
          if (!(code.Storage?.IsReadOnly ?? false))
          {
            // The Result is ignored, so cancelling the prompt for one script does not stop the
            // loop.
            await CodeSaveCommand.SaveScriptAsync(rce, code, storedStatus);
          }
        }
      }
    }

    public override StateScope StateScope { get; protected set; } =
      StateScope.CurrentStateChange |
      StateScope.PreviewChanged;

    public override void UpdateState(RCE rce)
    {
      IsPublicCommand = rce.LaunchOptions.ShowSaveAll;
      if (rce.ActiveState.CurrentState == EditorState.EditingCode)
      {
        // Example: with exactly one open script this stays disabled, even though ExecuteWith would
        // handle that one.
        Enabled = !rce.GetModel().Codes.HasPreview &&
                  rce.GetModel().Codes.Count > 1;
      }
      else Enabled = false;
    }
  }
}
