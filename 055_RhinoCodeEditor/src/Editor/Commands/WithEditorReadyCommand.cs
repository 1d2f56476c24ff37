/*
 * Sets the base rule for commands that need an idle or editing editor: UpdateState enables them
 * only in Idling and EditingCode, and disables them while initializing, restoring, running,
 * debugging or profiling.
 */
using Rhino.Runtime.Code.Editor;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithEditorReadyCommand : BaseCommand
    {
        /// <summary>
        /// Options do not affect these commands.
        /// </summary>
        public override void UpdateOptions(RCE rce)
        {
        }

        public override void UpdateState(RCE rce)
        {
            // A state not listed in the switch leaves Enabled unchanged.
            switch (rce.ActiveState.CurrentState)
            {
                case EditorState.Initializing:
                    Enabled = false;
                    break;

                case EditorState.Idling:
                case EditorState.EditingCode:
                    Enabled = true;
                    break;

                case EditorState.RestoringCode:
                case EditorState.PlayingCode:
                case EditorState.PlayingForeverCode:
                case EditorState.DebuggingCode:
                case EditorState.ProfilingCode:
                    Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Subscribes to any option change, though UpdateOptions does nothing here.
        /// </summary>
        public override OptionsScope OptionsScope { get; protected set; }
            = OptionsScope.Any;

        public override StateScope StateScope { get; protected set; }
            = StateScope.CurrentStateChange;
    }
}
