/*
 * Editor state kept per workspace, whose changes are observed by StateScope. It holds the editor
 * group, language, current EditorState and group-execution flag. It also holds the explorer and
 * templates directories with their search criteria, help criteria, recent codes and a
 * private-scope variable switch. A family of Trigger calls announces restore, execution, debug,
 * preview and other transitions. The Begin and End triggers come in pairs, each with an overload
 * that names the ICodeItem involved.
 */
using RhinoCodeEditor.Models;

using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Editor;

internal interface IState : IWorkspaceProperty<StateScope, IStateChange>
{
    Guid EditorGroup { get; }
    LanguageSpec LanguageSpec { get; }
    EditorState CurrentState { get; }
    bool IsGroupExecuting { get; }
    Task WaitLanguageReadyAsync(LanguageSpec spec, LanguageQueryResponder responder);
    bool HasExplorerDirectory { get; }
    bool HasTemplatesDirectory { get; }
    Uri ExplorerDirectory { get; set; }
    Uri TemplatesDirectory { get; set; }
    LibraryAspectSearchCriteria ActiveExplorerSearchCriteria { get; }
    HelpTrayCriteria ActiveHelpSearchCriteria { get; }
    void SetExplorerSearchCriteria(LibraryAspectSearchCriteria criteria);
    void SetHelpSearchCriteria(HelpTrayCriteria criteria);
    bool ShowPrivateScopeVariables { get; set; }
    bool HasRecentCodes { get; }
    IEnumerable<RecentCode> GetRecentCodes();
    void ResetRecentCodes();
    void Refresh();
    void Trigger(StateScope scope);
    void TriggerBeginRestore();
    void TriggerBeginRestore(ICodeItem stateCode);
    void TriggerEndRestore();
    void TriggerEndRestore(ICodeItem stateCode);
    /// <summary>
    /// Takes the EditorState to enter, so one call serves playing, looping, debugging and profiling
    /// runs.
    /// </summary>
    void TriggerBeginExecute(EditorState state);
    void TriggerBeginExecute(EditorState state, ICodeItem stateCode);
    void TriggerEndExecute();
    void TriggerEndExecute(ICodeItem stateCode);
    void TriggerEndDebug();
    void TriggerPreviewChanged();
    void TriggerActiveCodeChanged();
    void TriggerPauseOnExceptionPolicyChanged();
    void TriggerCurrentProjectChanged();
    /// <summary>
    /// Follows the Try pattern, returning whether the switch to editing or idling took place.
    /// </summary>
    bool TrySetEditOrIdleState();
}
