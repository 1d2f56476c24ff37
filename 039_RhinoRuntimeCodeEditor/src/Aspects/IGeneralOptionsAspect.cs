/*
 * Extends the editor option group with application toggles for appearance, fonts, run behaviour,
 * library and file watching, and debug variables. GroupOrder(0) places it before the key options
 * group, which is marked GroupOrder(1).
 */
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a grouping of application options.
/// </summary>
[GroupOrder(0)]
public interface IGeneralOptionsAspect : IEditorOptionsAspect
{
    IToggle2WayAspect<Appearance?> AppearanceAspect { get; }

    IToggle2WayAspect<Font?> FontAspect { get; }

    IToggle3WayAspect MinimizeOnExecuteAspect { get; }

    IToggle3WayAspect RecordUndoOnExecuteAspect { get; }

    IToggle3WayAspect WatchLibrariesAspect { get; }

    IToggle3WayAspect WatchFilesAspect { get; }

    IToggle3WayAspect PromptExpiredAspect { get; }

    IToggle3WayAspect ShowVariablesOnDebugAspect { get; }

    IToggle2WayAspect<Font?> TerminalFontAspect { get; }

    /// <summary>
    /// These plain bool and Font values sit beside the toggle aspects of matching names, and this
    /// interface declares no setter for any of them.
    /// </summary>
    bool MinimizeOnExecute { get; }

    bool RecordUndoOnExecute { get; }

    bool WatchLibraries { get; }

    bool WatchFiles { get; }

    bool PromptExpired { get; }

    bool ShowVariablesOnDebug { get; }

    bool DiagnosticsWarnings { get; }

    bool DiagnosticsInfos { get; }

    Font TerminalFont { get; }
}
