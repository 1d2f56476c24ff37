/*
 * Provides the explorer tray, which lists the scripts of a storage library, along with the
 * right-click menus for its folders and scripts. The tray takes the open, add, rename and remove
 * commands from the active command set, and takes the change-directory command only when allowed.
 * It reacts to state changes by re-exploring the new directory or reapplying search criteria. On
 * right-click, ExploreMenu builds either a folder menu or a script menu. Editing entries appear
 * only for a mutable library, and every click goes to a command or a utility.
 */
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Menus;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

internal sealed class ExplorerTray : BaseExplorerTray<
    ExplorerChangeDirectoryCommand,
    ExplorerOpenItemCommand,
    ExplorerAddItemCommand,
    ExplorerRenameItemCommand,
    ExplorerRemoveItemCommand>
{
    /// <summary>
    /// Creates one open command per code that passes the current filter and updates each against
    /// rce before it is listed. Once all are built, they are attached to the active commands, then
    /// shown in a prompt whose closing is awaited.
    /// </summary>
    public async Task PromptFiles(RCE rce)
    {
        var commands = new List<CodeOpenTargetCodeCommand>();
        var codes = FilterCodes(m_library.GetCodes());
        foreach (var code in codes)
        {
            var cmd = new CodeOpenTargetCodeCommand(m_library.Base, code);
            cmd.UpdateState(rce);
            commands.Add(cmd);
        }
        foreach (var cmd in commands)
        {
            rce.ActiveCommands.Attach(cmd);
        }
        using var prompt = new EditorCommandPrompt(rce, commands) { Theme = Theme };
        prompt.Show();
        await prompt.Yield();
    }

    /// <summary>
    /// Folder variant: the commands are looked up by type in cmds rather than taken from a tray
    /// instance, so no open command is needed.
    /// </summary>
    public static void ShowExploreMenu(
        ICommands cmds,
        ILibrary library,
        ILibraryPath path)
    {
        var addCmd = cmds.Find<ExplorerAddItemCommand>();
        var renameCmd = cmds.Find<ExplorerRenameItemCommand>();
        var removeCmd = cmds.Find<ExplorerRemoveItemCommand>();
        new ExploreMenu(library, path, addCmd, renameCmd, removeCmd).Show();
    }

    /// <summary>
    /// Script variant: it also looks up the open command and passes the selected code so the menu
    /// can act on it.
    /// </summary>
    public static void ShowExploreMenu(
        ICommands cmds,
        ILibrary library,
        ILibraryPath path,
        ICode code)
    {
        var openItemCmd = cmds.Find<ExplorerOpenItemCommand>();
        var addCmd = cmds.Find<ExplorerAddItemCommand>();
        var renameCmd = cmds.Find<ExplorerRenameItemCommand>();
        var removeCmd = cmds.Find<ExplorerRemoveItemCommand>();
        new ExploreMenu(library, path, openItemCmd, addCmd, renameCmd, removeCmd, code).Show();
    }

    /// <summary>
    /// When allowDirChange is false, the base receives null in place of the change-directory
    /// command.
    /// </summary>
    public ExplorerTray(RCE rce, bool allowDirChange) :
        base(rce, "Explorer".Localize(), rce.ActiveCommands.Find<ExplorerOpenItemCommand>(),
            rce.ActiveCommands.Find<ExplorerAddItemCommand>(),
            rce.ActiveCommands.Find<ExplorerRenameItemCommand>(),
            rce.ActiveCommands.Find<ExplorerRemoveItemCommand>(),
            allowDirChange ? rce.ActiveCommands.Find<ExplorerChangeDirectoryCommand>() : null,
            true)
    {
        // Adds active-code and explorer-directory changes to the scopes this tray reacts to.
        StateScope |= StateScope.ActiveCodeChange | StateScope.ExplorerDirectoryChanged;
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);

        var state = rce.ActiveState;
        var change = state.CurrentChange;

        // The explore is started without being awaited, so UpdateState returns before the new
        // directory is loaded.
        if (change.ExplorerDirectoryChanged)
            _ = Explore(rce, state.ExplorerDirectory);

        if (change.ExplorerSearchCriteriaChanged)
        {
            // The criteria options and the input box are both set from the same state value, which
            // keeps them in step before the unawaited refresh runs.
            SetCriteriaOptions(state.ActiveExplorerSearchCriteria);
            SetInputBoxContents(state.ActiveExplorerSearchCriteria);
            _ = RefreshAsync();
        }
    }

    private async Task Explore(RCE rce, Uri directory)
    {
        // The load is awaited first so that CurrentStateChange fires only after the new
        // directory's contents are in place.
        await ExploreAsync(rce, directory);
        rce.ActiveState.Trigger(StateScope.CurrentStateChange);
    }

    protected override ILibrary CreateLibrary(IStorageSite site, Uri directory, LanguageSpec languageSpec)
    {
        // Libraries for this tray are built with the site's QueryFast for the directory and
        // language.
        return site.QueryFast(directory, languageSpec);
    }

    protected override void OnItemContextMenu(BrowserTreeItem item)
    {
        // The base menu handling runs first, and this override then shows its own menu for folder
        // and script items.
        base.OnItemContextMenu(item);

        // re-wire context menu for code item's parent
        if (item is ExplorerPathItem pathItem)
        {
            new ExploreMenu(m_library, pathItem.Path, m_addItemCmd, m_renameItemCommand, m_removeItemCommand).Show();
            return;
        }

        if (item is not ExplorerCodeItem codeItem)
            return;

        // Scripts without an absolute URI get no menu beyond the base handling.
        if (codeItem.Code.Uri == null || !codeItem.Code.Uri.IsAbsoluteUri) return;

        // The library's first path is the fallback parent, and First throws if the library has no
        // paths. A parent folder item replaces it.
        var path = m_library.GetPaths().First();
        if (codeItem.Parent is ExplorerPathItem parentItem)
            path = parentItem.Path;

        new ExploreMenu(m_library, path, m_openItemCommand, m_addItemCmd, m_renameItemCommand, m_removeItemCommand, codeItem.Code).Show();
    }

    protected override async Task<Result> RefreshAsync()
    {
        // Focus is recorded before the refresh and restored afterwards, so typing in the search
        // box is not interrupted by the rebuild.
        var hasFocus = m_searchBox.HasFocus;
        var refreshResult = await base.RefreshAsync();
        if (hasFocus)
            m_searchBox.Focus();
        return refreshResult;
    }

    /// <summary>
    /// Context menu that is filled once in its constructor. The folder constructor leaves _openCmd
    /// null, and only the script constructor sets it.
    /// </summary>
    private sealed class ExploreMenu : CommandContextMenu
    {
        private readonly ILibrary _library;
        private readonly ExplorerOpenItemCommand _openCmd;
        private readonly ExplorerAddItemCommand _addCmd;
        private readonly ExplorerRenameItemCommand _renameCmd;
        private readonly ExplorerRemoveItemCommand _removeCmd;

        public ExploreMenu(ILibrary library, ILibraryPath path, ExplorerAddItemCommand addCmd, ExplorerRenameItemCommand renameCmd, ExplorerRemoveItemCommand removeCmd)
        {
            _library = library;
            _addCmd = addCmd;
            _renameCmd = renameCmd;
            _removeCmd = removeCmd;

            BuildPathMenu(path);
            UpdateTheme();
        }

        public ExploreMenu(
            ILibrary library,
            ILibraryPath path,
            ExplorerOpenItemCommand openCmd,
            ExplorerAddItemCommand addCmd,
            ExplorerRenameItemCommand renameCmd,
            ExplorerRemoveItemCommand removeCmd,
            ICode code)
        {
            _library = library;
            _openCmd = openCmd;
            _addCmd = addCmd;
            _renameCmd = renameCmd;
            _removeCmd = removeCmd;

            BuildCodeMenu(path, code);
            UpdateTheme();
        }

        private void BuildPathMenu(ILibraryPath path)
        {
            // Add-script entries appear only when the library can be changed through storage.
            if (_library is IStorageSiteMutableLibrary)
                BuildAddScriptMenus(path);

            if (_library.Base.IsAbsoluteUri && _library.Base.IsFile)
            {
                var renameFolder = new CommandMenuItem
                {
                    Text = @"Rename Folder".Localize(),
                    ToolTip = @"Rename selected folder".Localize()
                };

                var removeFolder = new CommandMenuItem
                {
                    Text = @"Remove Folder".Localize(),
                    ToolTip = @"Remove selected folder".Localize()
                };
            }

            var copy = CommandContextMenu.BuildCopyMenu();
            var reveal = CommandContextMenu.BuildRevealMenu();

            Items.Add(new SeparatorMenuItem());
            Items.Add(copy);
            Items.Add(reveal);

            copy.Click += (_, _) => Utilities.CopyPath(path.Uri);

            reveal.Click += (_, _) =>
            {
                var uri = path.Uri;
                if (!path.Uri.IsAbsoluteUri)
                    uri = new Uri(_library.Base, path.Uri);
                Utilities.OpenFileBrowser(uri);
            };
        }

        /// <summary>
        /// Items are added in this order: open; then rename, remove, a separator and the add-script
        /// entries, only for a mutable library; then a separator, copy and reveal.
        /// </summary>
        private void BuildCodeMenu(ILibraryPath path, ICode code)
        {
            var open = new CommandMenuItem(_openCmd.IconId)
            {
                Text = @"Open Script".Localize(),
                ToolTip = @"Open selected script in editor".Localize()
            };

            // Rename and remove items are built in every case, but they join the menu only for a
            // mutable library.
            var rename = new CommandMenuItem(_renameCmd.IconId)
            {
                Text = @"Rename Script".Localize(),
                ToolTip = @"Rename selected script".Localize()
            };

            var remove = new CommandMenuItem(_removeCmd.IconId)
            {
                Text = @"Remove Script".Localize(),
                ToolTip = @"Remove selected script".Localize()
            };

            var copy = CommandContextMenu.BuildCopyMenu();
            var reveal = CommandContextMenu.BuildRevealMenu();

            Items.Add(open);

            if (_library is IStorageSiteMutableLibrary)
            {
                Items.Add(rename);
                Items.Add(remove);
                Items.Add(new SeparatorMenuItem());
                BuildAddScriptMenus(path);
            }

            Items.Add(new SeparatorMenuItem());
            Items.Add(copy);
            Items.Add(reveal);

            open.Click += (_, _) => _openCmd.Execute(new CodeOpenArgs(code, true));

            // The cast gives null for a read-only library, but this item is then never added, so
            // the handler cannot fire.
            rename.Click += (_, _) => _renameCmd.Execute(new ExplorerItemCommandArgs(_library as IStorageSiteMutableLibrary, code));

            remove.Click += (_, _) => _removeCmd.Execute(new ExplorerItemCommandArgs(_library as IStorageSiteMutableLibrary, code));

            copy.Click += (_, _) => Utilities.CopyCodePath(code);

            reveal.Click += (_, _) => Utilities.OpenFileBrowser(code);
        }

        /// <summary>
        /// Adds a separator, then one add entry per registered executable language that has a text
        /// editor, each labelled by formatting its id into "Add {0} Script". Each entry runs the
        /// add command with the chosen language id and the target path.
        /// </summary>
        private void BuildAddScriptMenus(ILibraryPath path)
        {
            Items.Add(new SeparatorMenuItem());
            BuildLanguageMenu(
                this, RhinoCode.Languages.QueryRegisteredExecutableWithTextEditor().Select(e => e.Id),
                (identity) => _addCmd.Execute(new ExplorerAddItemCommandArgs(_library as IStorageSiteMutableLibrary, path, identity)),
                @"Add {0} Script".Localize()
            );
        }
    }
}
