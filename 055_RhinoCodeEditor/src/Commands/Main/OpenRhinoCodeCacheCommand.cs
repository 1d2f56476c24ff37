/*
 * Opens the scripting cache/staging directory in the system file browser. Failures are not passed
 * to the caller: the exception is logged in full and a short localized error is pushed to the
 * editor messages. The returned task is always already completed.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using MessageKind = Rhino.Runtime.Code.Editor.Models.MessageKind;
using System.Threading.Tasks;
using System.Threading;
using System;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.openRhinoCodeCache", CommandExposure.Public)]
public class OpenRhinoCodeCacheCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
{
    public OpenRhinoCodeCacheCommand()
    {
        Title = Localization.LocalizeString("Open Cache Directory", 224);
        Description = Localization.LocalizeString("Open cache/staging directory", 225);
        // Always enabled, whatever the editor state.
        CanExecute = true;
    }

    public override Task Execute(CancellationToken token)
    {
        try
        {
            // open location in file browser
            UI.Extensions.OpenFileBrowser(RhinoCode.Directory);
        }
        catch (Exception e)
        {
            // The full exception text goes only to the log; the user sees the localized message
            // pushed next.
            RhinoCode.Logger.Error($"Error opening rhinocode cache dir | {e}");
            m_editor.Messages.Push(new(m_msgId, GetErrorMessage(), MessageKind.Error));
        }
        return Task.CompletedTask;
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Cache Folder", 945);
}
