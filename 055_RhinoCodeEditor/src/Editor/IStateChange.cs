/*
 * A state change record with an Id and one flag for each editor-level StateScope bit. It also
 * holds a nested record for code-level changes and AnyCodeChanges for testing that group.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Editor;

interface IStateChange : IPropertyChange<StateScope>
{
    Guid Id { get; }
    bool StateChanged { get; }
    bool ActiveCodeChanged { get; }
    bool ActiveProjectChanged { get; }
    bool ExplorerSearchCriteriaChanged { get; }
    bool SearchCriteriaChanged { get; }
    bool HelpSearchCriteriaChanged { get; }
    bool ExplorerDirectoryChanged { get; }
    bool TemplatesDirectoryChanged { get; }
    bool DebuggerViewChanged { get; }
    bool PreviewChanged { get; }
    bool LanguageSpecChanged { get; }
    bool PauseOnExceptionPolicyChanged { get; }
    bool BrowserSelectionChanged { get; }
    bool WorkspaceChanged { get; }
    bool LanguagesReadyChanged { get; }
    bool RhinoCodeSettingsChanged { get; }
    /// <summary>
    /// Details per code, matching the Code bits of StateScope.
    /// </summary>
    IStateCodeChange Code { get; }
    bool AnyCodeChanges();
}
