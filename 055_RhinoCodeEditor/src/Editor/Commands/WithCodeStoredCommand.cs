/*
 * Enables a command only while the editor is editing a code that has backing storage.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithCodeStoredCommand : WithEditorReadyCommand
    {
        /// <summary>
        /// Replaces the base switch: every listed state other than EditingCode disables the
        /// command, and a state that is not listed leaves Enabled as it was.
        /// </summary>
        public override void UpdateState(RCE rce)
        {
            switch (rce.ActiveState.CurrentState)
            {
                case EditorState.Initializing:
                case EditorState.Idling:
                case EditorState.RestoringCode:
                case EditorState.PlayingCode:
                case EditorState.PlayingForeverCode:
                case EditorState.DebuggingCode:
                case EditorState.ProfilingCode:
                    Enabled = false;
                    break;

                case EditorState.EditingCode:
                    // No current item counts as having no storage, so the command stays off.
                    var code = rce.GetModel().Codes.Current?.Code;
                    Enabled = code is not null && code.HasStorage;
                    break;
            }
        }

        /// <summary>
        /// Refreshes on state changes and storage changes, the two inputs read above.
        /// </summary>
        public override StateScope StateScope { get; protected set; }
            = StateScope.CurrentStateChange
            | StateScope.CodeStorageChange;
    }
}
