/*
 * Keeps the editor-ready rule and also requires the launch options to mark the editor as not
 * embedded.
 */
using Rhino.Runtime.Code.Editor;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithEditorReadyNotEmbeddedCommand : WithEditorReadyCommand
    {
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);

            Enabled = Enabled && !rce.LaunchOptions.Embedded;
        }
    }
}
