/*
 * The editor's activity states, from Initializing, the zero default, through idle, editing,
 * restoring and the running modes to Busy.
 */
namespace RhinoCodeEditor.Editor;

enum EditorState
{
    Initializing,
    Idling,
    EditingCode,
    RestoringCode,
    PlayingCode,
    PlayingForeverCode,
    DebuggingCode,
    ProfilingCode,
    Busy
}
