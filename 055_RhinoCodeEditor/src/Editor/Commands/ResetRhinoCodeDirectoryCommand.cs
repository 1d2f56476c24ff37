/*
 * Clears the stored custom scripting root by writing null under the RootPath setting. It then
 * raises RhinoCodeSettingsChanged and tells the user to restart Rhino. When the plugin settings
 * are unavailable, it does nothing.
 */
using Rhino;
using Rhino.Runtime.Code;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Plugin;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.resetRhinoCodeRootPath", Eto.Forms.Keys.None, inEditor: true)]
    internal sealed class ResetRhinoCodeDirectoryCommand : WithRhinoCodePluginCommand
    {
        public override StateScope StateScope { get; protected set; }
            = StateScope.CurrentStateChange
            | StateScope.RhinoCodeSettingsChanged;

        public ResetRhinoCodeDirectoryCommand()
        {
            Title = Localization.LocalizeString("Reset Scripting Root Path (.rhinocode)", 236);
            Description = Localization.LocalizeString("Resets path back to default", 400);
        }

        public override Task ExecuteWith(RCE rce)
        {
            PersistentSettings? settings = GetSettings();
            if (settings is not null)
            {
                settings.SetString("RootPath", null);
                rce.ActiveState.Trigger(StateScope.RhinoCodeSettingsChanged);
                rce.ShowInfo("Scripting root changed. Restart Rhino");
            }

            return Task.CompletedTask;
        }

        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // True when the current root is not the default one.
            bool isDefaultDirectory = RhinoCode.Directory != RhinoCode.DefaultDirectory;
            bool containsKey = GetSettings()?.TryGetString("RootPath", out _) is true;
            // Example: a default root with a stored RootPath gives false | true, so this check
            // leaves the command enabled. When both are false, the command is disabled.
            Enabled &= isDefaultDirectory | containsKey;
        }
    }
}
