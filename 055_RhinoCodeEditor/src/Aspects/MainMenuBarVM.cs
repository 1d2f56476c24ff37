/*
 * Builds the main editor's menus from the commands held in m_commands. There are two context
 * menus, one for a code tab and one for its text, plus the File, Edit, Run, Tools, Window and Help
 * menus that the base class requests through its Create overrides. Each builder makes a new
 * CommandGroupMenu with an id under editor.menus and a localized title. It then adds commands in
 * display order, and separators split them into groups. Nothing is cached between calls, so each
 * call returns a fresh menu.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects
{
  public class MainMenuBarVM : EditorMenuBarVM<IMainCommands>, IMainMenuBar
  {
    /// <summary>
    /// Takes no arguments; m_commands is inherited from the base class rather than passed in.
    /// </summary>
    public MainMenuBarVM()
    { }

    public override IGroupMenu GetTabContextMenu()
    {
      // The title is empty, so only the id names this menu.
      CommandGroupMenu result = new CommandGroupMenu("editor.menus.tab", string.Empty);
      // Items appear in the order they are added, so reordering these calls reorders the menu.
      result.Add(m_commands.CodeSaveCommand);
      result.Add(m_commands.CodeRevertCommand);
      result.Add(m_commands.CodeCloseCurrentCommand);
      result.Add(m_commands.CodeCloseOtherCommand);
      result.Add(m_commands.CodeDuplicateCommand);
      result.Add(m_commands.CodeAddToProjectCommand);
      result.AddSeparator();
      result.Add(m_commands.CodeExplorerChangeDirectoryCommand);
      result.Add(m_commands.CodeCopyPathCommand);
      result.Add(m_commands.CodeRevealCommand);
      result.AddSeparator();
      result.Add(m_commands.CodeLanguageOptionsCommand);
      result.Add(m_commands.CodeFormatCommand);
      result.AddSeparator();
      result.Add(m_commands.CodeRenameCommand);
      result.Add(m_commands.CodeDeleteCommand);
      return result;
    }

    /// <summary>
    /// Repeats most of the tab menu but opens with cut, copy and paste and leaves out
    /// CodeCloseOtherCommand. A change meant for both context menus has to be made in each one.
    /// </summary>
    public override IGroupMenu GetTextContextMenu()
    {
      CommandGroupMenu result = new CommandGroupMenu("editor.menus.text", string.Empty);
      result.Add(m_commands.CodeCutTextCommand);
      result.Add(m_commands.CodeCopyTextCommand);
      result.Add(m_commands.CodePasteTextCommand);
      result.AddSeparator();
      result.Add(m_commands.CodeSaveCommand);
      result.Add(m_commands.CodeRevertCommand);
      result.Add(m_commands.CodeCloseCurrentCommand);
      result.Add(m_commands.CodeDuplicateCommand);
      result.Add(m_commands.CodeAddToProjectCommand);
      result.AddSeparator();
      result.Add(m_commands.CodeExplorerChangeDirectoryCommand);
      result.Add(m_commands.CodeCopyPathCommand);
      result.Add(m_commands.CodeRevealCommand);
      result.AddSeparator();
      result.Add(m_commands.CodeLanguageOptionsCommand);
      result.Add(m_commands.CodeFormatCommand);
      result.AddSeparator();
      result.Add(m_commands.CodeRenameCommand);
      result.Add(m_commands.CodeDeleteCommand);
      return result;
    }

    protected override CommandGroupMenu CreateFileMenu()
    {
      // The leading & marks the mnemonic letter for keyboard access. The label text comes from
      // Localization with its own numeric id, and the same pattern is used for every menu-bar
      // title below.
      var text = string.Format(@"&{0}", Localization.LocalizeString("File", 401));
      CommandGroupMenu fileMenu = new CommandGroupMenu("editor.menus.file", text);
      fileMenu.Add(m_commands.CodeNewCommand);
      fileMenu.Add(m_commands.CodeNewFromTemplateCommand);
      fileMenu.Add(m_commands.CodeOpenCommand);
      fileMenu.Add(m_commands.OpenRecentsCommand);
      fileMenu.Add(m_commands.ClearRecentsCommand);
      fileMenu.AddSeparator();
      // Single-code save, revert and close items form one group, ahead of the project group.
      fileMenu.Add(m_commands.CodeSaveCommand);
      fileMenu.Add(m_commands.CodeSaveAsCommand);
      fileMenu.Add(m_commands.CodesSaveAllCommand);
      fileMenu.Add(m_commands.CodeRevertCommand);
      fileMenu.Add(m_commands.CodeRevertToStateCommand);
      fileMenu.Add(m_commands.CodeCloseCurrentCommand);
      fileMenu.Add(m_commands.CodeCloseAllCommand);
      fileMenu.AddSeparator();
      // Project-wide commands get their own group, separate from the per-code items above.
      fileMenu.Add(m_commands.ProjectCreateCommand);
      fileMenu.Add(m_commands.ProjectOpenCommand);
      fileMenu.Add(m_commands.ProjectPublishCommand);
      fileMenu.Add(m_commands.ProjectSaveCommand);
      fileMenu.Add(m_commands.ProjectSaveAsCommand);
      fileMenu.Add(m_commands.ProjectCloseCommand);
      fileMenu.AddSeparator();
      // CloseEditorCommand stands alone in the last group.
      fileMenu.Add(m_commands.CloseEditorCommand);
      return fileMenu;
    }

    protected override CommandGroupMenu CreateEditMenu()
    {
      var editText = string.Format(@"&{0}", Localization.LocalizeString("Edit", 199));
      CommandGroupMenu editMenu = new CommandGroupMenu("editor.menus.edit", editText);
      // Code-level undo and redo are listed apart from the general undo and redo in the next
      // group.
      editMenu.Add(m_commands.UndoLastCodeActionCommand);
      editMenu.Add(m_commands.RedoLastCodeActionCommand);
      editMenu.AddSeparator();
      editMenu.Add(m_commands.UndoLastActionCommand);
      editMenu.Add(m_commands.RedoLastActionCommand);
      editMenu.AddSeparator();
      editMenu.Add(m_commands.SearchFindReplaceTextCommand);
      editMenu.Add(m_commands.SearchFindNextMatchCommand);
      editMenu.AddSeparator();
      editMenu.Add(m_commands.CodeGoToTextPositionCommand);
      editMenu.Add(m_commands.CodeFoldLevel1Command);
      editMenu.AddSeparator();
      // Display and completion toggles are grouped together, ahead of the indentation conversions
      // at the end.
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

    protected override CommandGroupMenu CreateRunMenu()
    {
      var runText = string.Format(@"&{0}", Localization.LocalizeString("Run", 200));
      CommandGroupMenu runMenu = new CommandGroupMenu("editor.menus.run", runText);
      // Run and the debug session controls come first, with stepping in the next group.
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
      ((GroupMenu)runMenu).Add((IMenu)CreatePauseOnExceptionMenu());
      runMenu.AddSeparator();
      // Stop and reset sit in a group after the breakpoint items and the exception submenu.
      runMenu.Add(m_commands.CodeDebugStopCommand);
      runMenu.Add(m_commands.CodeResetDebuggerResultsCommand);
      runMenu.AddSeparator();
      // The last group holds toggles for settings tied to running and debugging, not actions that
      // start a run.
      runMenu.Add(m_commands.ToggleMinimizeOnExecuteCommand);
      runMenu.Add(m_commands.ToggleShowVariablesOnDebugCommand);
      runMenu.Add(m_commands.ToggleRecordUndoOnExecuteCommand);
      return runMenu;
    }

    protected override CommandGroupMenu CreateToolsMenu()
    {
      var toolsText = string.Format(@"&{0}", Localization.LocalizeString("Tools", 404));
      CommandGroupMenu toolsMenu = new CommandGroupMenu("editor.menus.tools", toolsText);
      toolsMenu.Add(m_commands.OpenCommandPromptCommand);
      toolsMenu.Add(m_commands.OpenFilePromptCommand);
      toolsMenu.Add(m_commands.OpenEditorOptionsCommand);
      toolsMenu.Add(m_commands.CodeLanguageOptionsCommand);
      // This separator and the two reload commands after it get the extra true argument. The
      // advanced group built next uses the plain overloads.
      toolsMenu.AddSeparator(true);
      toolsMenu.Add(m_commands.ReloadCPythonEngineCommand, true);
      toolsMenu.Add(m_commands.ReloadIronPythonEngineCommand, true);

      // The advanced submenu is filled here but attached only at the end, after the logs entry, so
      // it becomes the final item in Tools.
      CommandGroupMenu advancedMenu = new CommandGroupMenu("editor.menus.tools.advanced", Localization.LocalizeString("Advanced", 585));
      advancedMenu.Add(m_commands.OpenPythonShellCommand);
      advancedMenu.Add(m_commands.ListPythonPackagesCommand);
      advancedMenu.Add(m_commands.ListGeneratedAssembliesCommand);
      advancedMenu.Add(m_commands.ListPlatformAssembliesCommand);
      advancedMenu.AddSeparator();
      advancedMenu.Add(m_commands.ResetCPythonRuntimeCommand);
      advancedMenu.Add(m_commands.ResetIronPythonRuntimeCommand);
      advancedMenu.AddSeparator();
      advancedMenu.Add(m_commands.ToggleUpsideDownCommand);
      advancedMenu.AddSeparator();
      advancedMenu.Add(m_commands.OpenRhinoCodeCacheCommand);
      advancedMenu.Add(m_commands.SetRhinoCodeDirectoryCommand);
      advancedMenu.Add(m_commands.ResetRhinoCodeDirectoryCommand);

      toolsMenu.AddSeparator();
      toolsMenu.Add(m_commands.OpenLogsCommand);
      // AddGroup nests the whole advanced menu as one entry instead of adding its commands
      // directly.
      toolsMenu.AddGroup(advancedMenu);
      return toolsMenu;
    }

    protected override CommandGroupMenu CreateWindowMenu()
    {
      var windowText = string.Format(@"&{0}", Localization.LocalizeString("Window", 201));
      CommandGroupMenu windowMenu = new CommandGroupMenu("editor.menus.window", windowText);
      // Browser and console toggles come first, then the side trays, then the terminal, problems,
      // debugger and help card trays.
      windowMenu.Add(m_commands.ToggleBrowserCommand);
      windowMenu.Add(m_commands.ToggleConsoleCommand);
      windowMenu.AddSeparator();
      windowMenu.Add(m_commands.ToggleProjectTrayCommand);
      windowMenu.Add(m_commands.ToggleExplorerTrayCommand);
      windowMenu.Add(m_commands.ToggleSearchTrayCommand);
      windowMenu.Add(m_commands.ToggleTemplatesTrayCommand);
      windowMenu.Add(m_commands.ToggleExamplesTrayCommand);
      windowMenu.Add(m_commands.ToggleTestsTrayCommand);
      windowMenu.Add(m_commands.ToggleHelpTrayCommand);
      windowMenu.AddSeparator();
      windowMenu.Add(m_commands.ToggleTerminalTrayCommand);
      windowMenu.Add(m_commands.ToggleProblemsTrayCommand);
      windowMenu.Add(m_commands.ToggleDebuggerBreakpointsTrayCommand);
      windowMenu.Add(m_commands.ToggleDebuggerVariablesTrayCommand);
      windowMenu.Add(m_commands.ToggleDebuggerCallStackTrayCommand);
      windowMenu.Add(m_commands.ToggleHelpCardTrayCommand);
      return windowMenu;
    }

    protected override CommandGroupMenu CreateHelpMenu()
    {
      var helpText = string.Format(@"&{0}", Localization.LocalizeString("Help", 202));
      CommandGroupMenu helpMenu = new CommandGroupMenu("editor.menus.help", helpText);
      // Help topics and acknowledgments lead, followed by the help-related toggles.
      helpMenu.Add(m_commands.OpenHelpTopicsCommand);
      helpMenu.Add(m_commands.OpenAcknowledgmentsCommand);
      helpMenu.AddSeparator();
      helpMenu.Add(m_commands.ToggleHelpTrayCommand);
      helpMenu.Add(m_commands.ToggleExamplesTrayCommand);
      helpMenu.Add(m_commands.HelpToggleTipDotsCommand);
      helpMenu.Add(m_commands.HelpToggleLegacyLibrariesCommand);
      helpMenu.AddSeparator();
      helpMenu.Add(m_commands.OpenScriptingGuidesCommand);
      // The Python guide and forum links, and the separators before them, take the extra true
      // argument, as the reload items in Tools do.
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
