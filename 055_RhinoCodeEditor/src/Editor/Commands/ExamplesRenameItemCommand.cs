/*
 * Renames the selected example through the base RenameItem, but only when code is selected and the
 * library is mutable storage. UpdateState keeps the base enabled state and also requires a
 * writable library and a selection.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.examplesRenameItem", Keys.None, true, false)]
  internal sealed class ExamplesRenameItemCommand : WithExplorerCommand
  {
    public override StateScope StateScope { get; protected set; } =
      StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

    public override Task ExecuteWith(RCE rce)
    {
      if (rce.Browser.Examples.TryGetSelectedCode(out ICode code) &&
          rce.Browser.Examples.TryGetLibrary(out IStorageSiteMutableLibrary storedLib))
      {
        RenameItem(rce, storedLib, code);
      }
      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);

      // The &= keeps any disabling from the base check.
      Enabled &= rce.Browser.Examples.IsStorageSiteMutableLibrary
        && !rce.Browser.Examples.IsReadOnly
        && rce.Browser.Examples.HasSelectedCode;
    }
  }
}
