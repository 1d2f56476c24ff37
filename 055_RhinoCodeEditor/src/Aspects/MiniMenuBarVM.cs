/*
 * Builds the mini editor's menus from the command set in m_commands. There are two context menus,
 * one for a script tab and one for the text area, and File, Edit, Run, Tools, Window and Help
 * menus supplied through the base class's Create overrides. Each menu is a CommandGroupMenu given
 * a dotted id and a title. Separators split the commands into groups, and the order of the Add
 * calls sets each menu's layout.
 */
using Rhino;
using Rhino.Runtime.Code.Editor.Aspects;

using Localization = Rhino.UI.Localization;


namespace RhinoCodeEditor.Aspects
{
    /// <summary>
    /// Typed on IMiniCommands, so m_commands exposes the mini command set that every menu below
    /// draws from.
    /// </summary>
    public class MiniMenuBarVM : EditorMenuBarVM<IMiniCommands>, IMiniMenuBar
    {
        /// <summary>
        /// Builds a new menu on each call; its title is empty, unlike the menu-bar menus below.
        /// </summary>
        public override IGroupMenu GetTabContextMenu()
        {
            var menu = new CommandGroupMenu(
                "editor.menus.tab",
                string.Empty);

            menu.Add(m_commands.CodeSaveCommand);
            menu.Add(m_commands.CodeRevertCommand);
            menu.AddSeparator();
            menu.Add(m_commands.CodeFormatCommand);


            return menu;
        }

        /// <summary>
        /// Clipboard commands come first, then the same save, revert and format entries as the tab
        /// menu.
        /// </summary>
        public override IGroupMenu GetTextContextMenu()
        {
            var menu = new CommandGroupMenu(
                "editor.menus.text",
                string.Empty);

            menu.Add(m_commands.CodeCutTextCommand);
            menu.Add(m_commands.CodeCopyTextCommand);
            menu.Add(m_commands.CodePasteTextCommand);
            menu.AddSeparator();
            menu.Add(m_commands.CodeSaveCommand);
            menu.Add(m_commands.CodeRevertCommand);
            menu.AddSeparator();
            menu.Add(m_commands.CodeFormatCommand);

            return menu;
        }


        /// <summary>
        /// The &amp; before the localized title marks the next letter as the menu's access key, as
        /// in the other menu-bar menus.
        /// </summary>
        protected override CommandGroupMenu CreateFileMenu()
        {
            var fileMenu = new CommandGroupMenu(
                "editor.menus.file",
                string.Format("&{0}", Localization.LocalizeString("File", 545)));

            fileMenu.Add(m_commands.CodeSaveCommand);
            fileMenu.Add(m_commands.CodeRevertCommand);
            // Revert to state sits beside plain revert, and closing the editor comes last after a
            // separator.
            fileMenu.Add(m_commands.CodeRevertToStateCommand);
            fileMenu.AddSeparator();
            fileMenu.Add(m_commands.CloseEditorCommand);

            return fileMenu;
        }

        /// <summary>
        /// Groups are undo and redo, find and replace, navigation and folding, view toggles for
        /// minimap, white space, line numbers and completion kinds, then indentation conversion.
        /// </summary>
        protected override CommandGroupMenu CreateEditMenu()
        {
            var editMenu = new CommandGroupMenu(
                "editor.menus.edit",
                string.Format("&{0}", Localization.LocalizeString("Edit", 446)));

            editMenu.Add(m_commands.UndoLastCodeActionCommand);
            editMenu.Add(m_commands.RedoLastCodeActionCommand);
            editMenu.AddSeparator();
            editMenu.Add(m_commands.SearchFindReplaceTextCommand);
            editMenu.Add(m_commands.SearchFindNextMatchCommand);
            editMenu.AddSeparator();
            editMenu.Add(m_commands.CodeGoToTextPositionCommand);
            editMenu.Add(m_commands.CodeFoldLevel1Command);
            editMenu.AddSeparator();
            editMenu.Add(m_commands.ToggleMiniMapCommand);
            editMenu.Add(m_commands.ToggleWhiteSpacesCommand);
            editMenu.Add(m_commands.ToggleLineNumbersCommand);
            editMenu.Add(m_commands.ToggleWordBasedCompleteCommand);
            editMenu.Add(m_commands.ToggleNestedCompleteCommand);
            editMenu.Add(m_commands.ToggleSnippetsCompleteCommand);
            editMenu.AddSeparator();
            editMenu.Add(m_commands.CodeConvertIndentationToSpacesCommand);
            editMenu.Add(m_commands.CodeConvertIndentationToTabsCommand);

            return editMenu;
        }

        /// <summary>
        /// Groups are start and debug control, stepping, breakpoints with the pause-on-exception
        /// submenu, stop and reset, then the show-variables toggle.
        /// </summary>
        protected override CommandGroupMenu CreateRunMenu()
        {
            var runMenu = new CommandGroupMenu(
                "editor.menus.run",
                string.Format("&{0}", Localization.LocalizeString("Run", 447)));

            runMenu.Add(m_commands.CodeRunCommand);
            runMenu.Add(m_commands.CodeDebugCommand);
            runMenu.Add(m_commands.CodeDebugContinueCommand);
            runMenu.Add(m_commands.CodeDebugDisconnectCommand);

            runMenu.AddSeparator();
            runMenu.Add(m_commands.CodeDebugStepOverCommand);
            runMenu.Add(m_commands.CodeDebugStepIntoCommand);
            runMenu.Add(m_commands.CodeDebugStepOutCommand);

            runMenu.AddSeparator();
            runMenu.Add(m_commands.BreakpointsToggleCommand);
            runMenu.Add(m_commands.BreakpointsClearCommand);
            // This entry comes from the base class's CreatePauseOnExceptionMenu rather than from
            // m_commands.
            runMenu.Add(CreatePauseOnExceptionMenu());

            runMenu.AddSeparator();
            runMenu.Add(m_commands.CodeDebugStopCommand);
            runMenu.Add(m_commands.CodeResetDebuggerResultsCommand);
            runMenu.AddSeparator();
            runMenu.Add(m_commands.ToggleShowVariablesOnDebugCommand);

            return runMenu;
        }

        protected override CommandGroupMenu CreateToolsMenu()
        {
            var toolsMenu = new CommandGroupMenu(
                "editor.menus.tools",
                string.Format("&{0}", Localization.LocalizeString("Tools", 449)));

            toolsMenu.Add(m_commands.OpenCommandPromptCommand);
            toolsMenu.Add(m_commands.OpenEditorOptionsCommand);

            // The separator and the Python engine reload are added with a true second argument,
            // unlike the entries above.
            toolsMenu.AddSeparator(true);
            toolsMenu.Add(m_commands.ReloadPythonEngineCommand, true);

            return toolsMenu;
        }

        /// <summary>
        /// Pane toggles come first, then browser tray and console tray toggles, then layout toggles
        /// matching the five MiniGeneralOptions options.
        /// </summary>
        protected override CommandGroupMenu CreateWindowMenu()
        {
            var windowMenu = new CommandGroupMenu(
                "editor.menus.window",
                string.Format("&{0}", Localization.LocalizeString("Window", 450)));

            windowMenu.Add(m_commands.ToggleBrowserCommand);
            windowMenu.Add(m_commands.ToggleConsoleCommand);

            windowMenu.AddSeparator();
            windowMenu.Add(m_commands.ToggleSearchTrayCommand);
            windowMenu.Add(m_commands.ToggleHelpTrayCommand);
            windowMenu.AddSeparator();
            windowMenu.Add(m_commands.ToggleTerminalTrayCommand);
            windowMenu.Add(m_commands.ToggleProblemsTrayCommand);
            windowMenu.Add(m_commands.ToggleDebuggerBreakpointsTrayCommand);
            windowMenu.Add(m_commands.ToggleDebuggerVariablesTrayCommand);
            windowMenu.Add(m_commands.ToggleDebuggerCallStackTrayCommand);
            windowMenu.Add(m_commands.ToggleHelpCardTrayCommand);
            windowMenu.AddSeparator();
            windowMenu.Add(m_commands.ToggleDashboardCommand);
            windowMenu.Add(m_commands.ToggleCompactDashboardCommand);
            windowMenu.Add(m_commands.ToggleCompactScriptTabsCommand);
            windowMenu.Add(m_commands.ToggleCompactBrowserCommand);
            windowMenu.Add(m_commands.ToggleCompactConsoleCommand);

            return windowMenu;
        }

        /// <summary>
        /// Help topics and acknowledgments, tray and tip toggles and guides come first, then a
        /// trailing group of Python resources added with the true flag, like the Tools menu's last
        /// group.
        /// </summary>
        protected override CommandGroupMenu CreateHelpMenu()
        {
            var helpMenu = new CommandGroupMenu(
                "editor.menus.help",
                string.Format("&{0}", Localization.LocalizeString("Help", 451)));

            helpMenu.Add(m_commands.OpenHelpTopicsCommand);
            helpMenu.Add(m_commands.OpenAcknowledgmentsCommand);
            helpMenu.AddSeparator();
            // Also appears in the Window menu.
            helpMenu.Add(m_commands.ToggleHelpTrayCommand);
            helpMenu.Add(m_commands.HelpToggleTipDotsCommand);
            helpMenu.Add(m_commands.HelpToggleLegacyLibrariesCommand);
            helpMenu.AddSeparator();
            helpMenu.Add(m_commands.OpenScriptingGuidesCommand);
            helpMenu.AddSeparator(true);
            helpMenu.Add(m_commands.OpenRhinoPythonBasicsCommand, true);
            helpMenu.Add(m_commands.OpenRhinoPythonGuideCommand, true);
            helpMenu.Add(m_commands.OpenRhinoPythonSamplesCommand, true);
            helpMenu.AddSeparator(true);
            helpMenu.Add(m_commands.OpenRhinoPythonDiscourseCommand, true);

            return helpMenu;
        }
    }
}
