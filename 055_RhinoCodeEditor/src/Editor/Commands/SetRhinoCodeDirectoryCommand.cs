/*
 * Lets the user pick a new scripting root through the local storage site's path dialog and stores
 * it as a file path under the RootPath setting. It then raises RhinoCodeSettingsChanged and asks
 * for a Rhino restart.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Plugin;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.setRhinoCodeRootPath", Eto.Forms.Keys.None, inEditor: true)]
    internal sealed class SetRhinoCodeDirectoryCommand : WithRhinoCodePluginCommand
    {
        public SetRhinoCodeDirectoryCommand()
        {
            Title = Localization.LocalizeString("Set Scripting Root Path (.rhinocode)", 414);
            Description = Localization.LocalizeString("This is where languages are initialized and packages are installed", 415);
        }

        public override Task ExecuteWith(RCE rce)
        {
            PersistentSettings? settings = GetSettings();
            // Both the plugin settings and a local storage site are required. If either is
            // missing, the command skips all work and shows no message.
            if (settings is not null && RhinoCode.StorageSites.LocalSite<Eto.Forms.Form>() is { } site)
            {
                using IStorageSiteContext context = site.Open<Eto.Forms.Form>(rce, ThemeRegistry.StorageSiteTheme);
                // A null path leaves the setting unchanged. The using declaration disposes the
                // context at the end of the if block.
                if (context.GetPath(Localization.LocalizeString("Select Root Directory", 416)) is { } uri)
                {
                    settings.SetString("RootPath", uri.ToPath());
                    rce.ActiveState.Trigger(StateScope.RhinoCodeSettingsChanged);
                    rce.ShowInfo("Scripting root changed. Restart Rhino");
                }
            }

            return Task.CompletedTask;
        }
    }
}
