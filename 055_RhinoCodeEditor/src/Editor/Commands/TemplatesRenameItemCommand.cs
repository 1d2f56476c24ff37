/*
 * Renames the selected template in the templates browser, enabled only when the browser's library
 * is a mutable storage-site library that is not read-only and a code is selected.
 */
namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.templatesRenameItem", Keys.None, true, false)]
internal sealed class TemplatesRenameItemCommand : WithExplorerCommand
{
#region Properties

    public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange
                                                                  | StateScope.BrowserSelectionChanged;

#endregion

    public TemplatesRenameItemCommand()
    {
        Title = Localization.LocalizeString("Rename Selected Template", 118);
        Description = Localization.LocalizeString("Rename selected template", 119);
    }

    public override Task ExecuteWith(RCE rce)
    {
        // A selected code and a library of type IStorageSiteMutableLibrary must both be found; if
        // either lookup fails, RenameItem is not called.
        if (rce.Browser.Templates.TryGetSelectedCode(out var code)
          && rce.Browser.Templates.TryGetLibrary<IStorageSiteMutableLibrary>(out var library))
        {
            RenameItem(rce, library, code);
        }

        return Task.CompletedTask;
    }

    public override void UpdateState(RCE rce)
    {
        // The base result comes first, and the &= below can only turn it off.
        base.UpdateState(rce);

        var browser = rce.Browser.Templates;

        Enabled &= browser.IsStorageSiteMutableLibrary
                 && !browser.IsReadOnly
                 && browser.HasSelectedCode;
    }
}
