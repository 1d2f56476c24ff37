/*
 * Keeps the post-initialization rule and further limits the command to the Idling and EditingCode
 * states.
 */
using Rhino.Runtime.Code.Editor;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithLanguageRuntimeCommand : WithInitCommand
    {
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            var state = rce.ActiveState.CurrentState;
            Enabled = Enabled && (state == EditorState.Idling || state == EditorState.EditingCode);
        }
    }
}
