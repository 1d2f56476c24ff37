/*
 * Removes the selected example through the base RemoveItem, but only when code is selected and the
 * library is mutable storage. UpdateState keeps the base enabled state and also requires a
 * writable library and a selection.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using System.Threading.Tasks;
using Eto.Forms;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.examplesRemoveItem", Keys.None, true, false)]
  internal sealed class ExamplesRemoveItemCommand : WithExplorerCommand
  {
    public override StateScope StateScope { get; protected set; } =
      StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

    public override Task ExecuteWith(RCE rce)
    {
      if (rce.Browser.Examples.TryGetSelectedCode(out ICode code) &&
          rce.Browser.Examples.TryGetLibrary(out IStorageSiteMutableLibrary storedLib))
      {
        RemoveItem(rce, storedLib, code);
      }
      return System.Threading.Tasks.Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);

      // Using &= means a state the base disabled is never re-enabled here.
      Enabled &= rce.Browser.Examples.IsStorageSiteMutableLibrary
        && !rce.Browser.Examples.IsReadOnly
        && rce.Browser.Examples.HasSelectedCode;
    }
  }
}
