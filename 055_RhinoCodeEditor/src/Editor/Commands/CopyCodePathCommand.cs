/*
 * Copies the active script's storage URI, converted with ToPath, to the clipboard as text.
 * Enabling comes from the base stored-code check and is turned off as well while a preview is
 * shown.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
  using Rhino.Runtime.Code.Editor.Aspects;

  [CommandId("editor.copyCodePath")]
  sealed class CopyCodePathCommand : WithCodeStoredCommand
  {
    public CopyCodePathCommand()
    {
      Title = Localization.LocalizeString("Copy Path", 314);
      Description = Localization.LocalizeString("Copy absolute path of active script to clipboard", 315);
    }

    public override Task ExecuteWith(RCE rce)
    {
      var code = rce.GetModel().Codes.Current;
      if (code != null)
      {
        if (code.Code.Storage.Uri.IsFile)
        {
          Clipboard.Instance.Text = code.Code.Storage.Uri.ToPath();
        }
        else
        {
          Clipboard.Instance.Text = code.Code.Storage.Uri.ToPath();
        }
      }
      return Task.CompletedTask;
    }

    public override StateScope StateScope { get; protected set; } =
      StateScope.CurrentStateChange |
      StateScope.PreviewChanged |
      StateScope.CodeStorageChange;

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);
      // Using &= keeps the base result and can only turn it off, never on.
      Enabled &= !rce.GetModel().Codes.HasPreview;
    }
  }
}
