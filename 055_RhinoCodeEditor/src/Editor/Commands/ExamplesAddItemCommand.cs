/*
 * Shows an add menu for the examples library when that library is a mutable storage library. The
 * menu is rooted at the selected path, or at the library's first path when nothing is selected.
 * The callback handed to the menu waits for the script's language, then opens the new item as a
 * stored template with AddAfterActive off; errors are logged and reported. UpdateState narrows the
 * base enabled state to a mutable, writable examples library.
 */
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Editor.Dialogs;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.examplesAddItem", Keys.None, true, false)]
  internal sealed class ExamplesAddItemCommand : WithExplorerCommand
  {
    public override StateScope StateScope { get; protected set; } =
      StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

    public override Task ExecuteWith(RCE rce)
    {
      if (rce.Browser.Examples.TryGetLibrary(out IStorageSiteMutableLibrary storedLib))
      {
        ILibraryPath rootPath;
        if (rce.Browser.Examples.TryGetSelectedPath(out var path))
        {
          rootPath = path;
        }
        else
        {
          // First() throws when the library lists no paths.
          rootPath = storedLib.GetPaths().First();
        }

        var menu = new ExplorerAddMenu(rce, storedLib, rootPath, async scriptData =>
        {
          await rce.WaitLanguageReadyAsync(scriptData.LanguageSpec);
          try
          {
            OpenItem(rce, new Panels.Browsers.StoredTemplate(scriptData, storedLib.Base),
              new AddOptions { AddAfterActive = false });
          }
          catch (System.Exception ex)
          {
            Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error opening new example item | {ex}");
            rce.NotifyError(Rhino.UI.Localization.LocalizeString("Error opening new example item", 346));
          }
        });

        menu.Show();
      }

      return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);

      Enabled &= rce.Browser.Examples.IsStorageSiteMutableLibrary
        && !rce.Browser.Examples.IsReadOnly;
    }
  }
}
