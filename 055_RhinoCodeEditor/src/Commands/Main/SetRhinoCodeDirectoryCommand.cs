/*
 * Lets the user pick a new scripting root folder through the local storage site's dialog. The
 * normalized path is saved to settings under RootPath, the same key the reset command clears, and
 * takes effect after a restart. Missing settings, no local site or a cancelled pick each end the
 * command quietly without writing anything. An exception is logged and shown as a localized error.
 */
using System;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using MessageKind = Rhino.Runtime.Code.Editor.Models.MessageKind;
using System.Threading.Tasks;
using System.Threading;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.setRhinoCodeRootPath", CommandExposure.Tester)]
public class SetRhinoCodeDirectoryCommand<TEditor> : EditorCommand<TEditor, Window>, IWindowCommand where TEditor : IMainEditor
{
    /// <summary>
    /// Success text, localized once in the constructor.
    /// </summary>
    protected string m_changedMsg;

    public SetRhinoCodeDirectoryCommand()
    {
        m_changedMsg = Localization.LocalizeString("Scripting root changed. Restart Rhino", 966);
        Title = Localization.LocalizeString("Set Scripting Root Path (.rhinocode)", 967);
        Description =
            Localization.LocalizeString("This is where languages are initialized and packages are installed", 968);
        CanExecute = true;
    }

    public override Task Execute(Window parent, CancellationToken token)
    {
        try
        {
            var settings = CommandHelpers.GetRhinoCodeSettings();
            if (settings is not null)
            {
                var site = RhinoCode.StorageSites.LocalSite<Window>();
                if (site is not null)
                {
                    // The using block disposes the open context after the pick, whether or not a
                    // folder was chosen.
                    using (var openContext = site.Open(parent, ThemeRegistry.Service.GetStorageSiteTheme()))
                    {
                        // A null result means no folder was chosen.
                        var src = openContext.GetPath(Localization.LocalizeString("Select Root Directory", 416));
                        if (src is not null)
                        {
                            // The chosen path is stored in normalized form.
                            settings.SetString("RootPath", src.ToNormPath());
                            m_editor.Messages.Push(new(m_msgId, m_changedMsg, MessageKind.Ok));
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error setting rhinocode root | {e}");
            m_editor.Messages.Push(new(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return Task.CompletedTask;
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Setting RhinoCode Root Path", 969);
}
