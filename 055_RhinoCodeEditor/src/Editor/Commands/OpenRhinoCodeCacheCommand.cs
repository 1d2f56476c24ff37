/*
 * Opens the system file browser at RhinoCode.Directory, the current scripting root. The command
 * runs synchronously and returns a completed task.
 */
using Rhino.Runtime.Code;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.openRhinoCodeCache", Eto.Forms.Keys.None, inEditor: true)]
    internal sealed class OpenRhinoCodeCacheCommand : WithInitCommand
    {
        public OpenRhinoCodeCacheCommand()
        {
            Title = Localization.LocalizeString("Open Cache Directory", 224);
            Description = Localization.LocalizeString("Open cache/staging directory", 225);
        }

        public override Task ExecuteWith(RCE rce)
        {
            Components.Utilities.OpenFileBrowser(RhinoCode.Directory);
            return Task.CompletedTask;
        }
    }
}
