/*
 * Exposes the mini editor's command set as properties, each resolving a command type specialized
 * for IMiniEditor through the base class's GetInstance lookup. BuildCommands runs the base builder
 * for the shared IEditorCommands surface and then for IMiniCommands. Three members override base
 * editor commands (close, find/replace, terminal clear) with mini variants, while the rest add
 * mini-only toggles, options, engine reload, save and search bar actions.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands.Mini;

namespace RhinoCodeEditor.Aspects
{
  public class MiniCommandsVM : EditorCommandsVM<IMiniEditor>, IMiniCommands
  {
    public MiniCommandsVM(IMiniEditor editor)
    : base(editor)
    {
    }

    public override void BuildCommands()
    {
      // Builds the general editor command set first, then the members added by IMiniCommands.
      this.BuildCommands<IEditorCommands>();
      this.BuildCommands<IMiniCommands>();
    }

    public virtual ICommand OpenEditorOptionsCommand
    => GetInstance<OpenMiniOptionsCommand<IMiniEditor>>();

    public virtual IToggleCommand ToggleDashboardCommand
    => GetInstance<ToggleDashboardCommand<IMiniEditor>>();

    public virtual IToggleCommand ToggleCompactDashboardCommand
    => GetInstance<ToggleCompactDashboardCommand<IMiniEditor>>();

    public virtual IToggleCommand ToggleCompactScriptTabsCommand
    => GetInstance<ToggleCompactScriptTabsCommand<IMiniEditor>>();

    public virtual IToggleCommand ToggleCompactBrowserCommand
    => GetInstance<ToggleCompactBrowserCommand<IMiniEditor>>();

    public virtual IToggleCommand ToggleCompactConsoleCommand
    => GetInstance<ToggleCompactConsoleCommand<IMiniEditor>>();

    public virtual ICommand ReloadPythonEngineCommand
    => GetInstance<ReloadPythonEngineCommand<IMiniEditor>>();

    public override ICommand CloseEditorCommand
    => GetInstance<CloseEditorCommand<IMiniEditor>>();

    /// <summary>
    /// Fully qualified so this resolves to the mini namespace's CodeSaveCommand rather than any
    /// same-named type visible through the other using directives.
    /// </summary>
    public virtual ICommand CodeSaveCommand
    => GetInstance<RhinoCodeEditor.Commands.Mini.CodeSaveCommand<IMiniEditor>>();

    /// <summary>
    /// Find/replace is served here by the inline search bar command instead of the base
    /// implementation.
    /// </summary>
    public override ICommand SearchFindReplaceTextCommand
    => GetInstance<SearchBarFindReplaceTextCommand<IMiniEditor>>();

    public virtual ICommand SearchBarCloseCommand
    => GetInstance<SearchBarCloseCommand<IMiniEditor>>();

    public virtual IToggleCommand SearchReplaceBarToggleCommand
    => GetInstance<SearchReplaceBarToggleCommand<IMiniEditor>>();

    /// <summary>
    /// Fully qualified to pick the mini namespace's terminal clear command.
    /// </summary>
    public override ICommand TerminalClearCommand
    => GetInstance<RhinoCodeEditor.Commands.Mini.TerminalClearCommand<IMiniEditor>>();
  }
}
