/*
 * Shows example templates in a browser tray. The constructor takes the open, add, rename and
 * remove commands from the editor's active commands. Each library the base tray asks for is built
 * as a StoredTemplateLibrary over the given storage site, directory and language spec.
 */
using System;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor.Panels.Browsers
{
  using BaseBrowserLibraryTray = BaseBrowserLibraryTray<ExamplesTray, StoredTemplateLibrary, StoredTemplateGroup, StoredTemplate>;
  using BaseBrowserTray = BaseBrowserTray<ExamplesTray>;
  using BaseBrowserTreeTray = BaseBrowserTreeTray<ExamplesTray>;

  internal sealed class ExamplesTray : BaseExplorerTray<BaseCommand, ExamplesOpenItemCommand,
    ExamplesAddItemCommand, ExamplesRenameItemCommand, ExamplesRemoveItemCommand>
  {
    public override BrowsersTray TrayType => BrowsersTray.Examples;

    /// <summary>
    /// The null argument fills the slot where TestsTray passes its optional directory-change
    /// command, so this tray gets no such command.
    /// </summary>
    public ExamplesTray(RCE rce)
      : base(
        rce, Rhino.UI.Localization.LocalizeString("Examples", 383),
        rce.ActiveCommands.Find<ExamplesOpenItemCommand>(),
        rce.ActiveCommands.Find<ExamplesAddItemCommand>(),
        rce.ActiveCommands.Find<ExamplesRenameItemCommand>(),
        rce.ActiveCommands.Find<ExamplesRemoveItemCommand>(),
        null, false) { }

    protected override ILibrary CreateLibrary(IStorageSite site, Uri directory, LanguageSpec languageSpec) =>
      new StoredTemplateLibrary(site, directory, languageSpec);
  }
}
