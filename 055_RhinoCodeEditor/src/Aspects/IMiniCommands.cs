/*
 * Lists the commands of the mini editor. These cover editor options, dashboard and compact-layout
 * toggles, a Python engine reload, saving code, and the search/replace bar.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Aspects;

public interface IMiniCommands : IEditorCommands, ICommandsAspect, IListAspect<ICommand>
{
  /// <summary>
  /// Layout toggles here pair with the options of the same names in IMiniGeneralOptions.
  /// </summary>
  ICommand OpenEditorOptionsCommand { get; }
  IToggleCommand ToggleDashboardCommand { get; }
  IToggleCommand ToggleCompactDashboardCommand { get; }
  IToggleCommand ToggleCompactScriptTabsCommand { get; }
  IToggleCommand ToggleCompactBrowserCommand { get; }
  IToggleCommand ToggleCompactConsoleCommand { get; }
  ICommand ReloadPythonEngineCommand { get; }

  ICommand CodeSaveCommand { get; }
  ICommand SearchBarCloseCommand { get; }
  IToggleCommand SearchReplaceBarToggleCommand { get; }
}
