/*
 * Calls the editor's ToggleUpsideDown and sets Highlighted to the value it returns, so the
 * command's highlight follows the toggled state. The work is synchronous and returns a completed
 * task.
 */
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using Eto.Forms;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.showUpsideDown", Keys.None, inEditor: true)]
    internal sealed class ShowUpsideDownCommand : WithEditorReadyNotEmbeddedCommand
    {
        public ShowUpsideDownCommand()
        {
            Title = Localization.LocalizeString("Show Editor Status", 33);
            Description = Localization.LocalizeString("Show editor status panel with information about editor and loaded languages", 34);
        }

        public override Task ExecuteWith(RCE rce)
        {
            Highlighted = rce.ToggleUpsideDown();
            return Task.CompletedTask;
        }
    }
}
