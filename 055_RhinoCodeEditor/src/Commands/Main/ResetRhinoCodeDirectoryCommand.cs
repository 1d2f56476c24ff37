/*
 * Clears the custom scripting root stored under RootPath in settings, so the default path applies
 * after Rhino restarts. The command is enabled only when a custom root is active or stored, and
 * that is checked once at construction. On success an OK message asks for a restart; an exception
 * is logged and shown as a localized error instead of being thrown.
 */
using System;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using MessageKind = Rhino.Runtime.Code.Editor.Models.MessageKind;
using System.Threading.Tasks;
using System.Threading;
using Rhino.UI;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.resetRhinoCodeRootPath", CommandExposure.Tester)]
public class ResetRhinoCodeDirectoryCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
{
    protected string m_changedMsg = Localization.LocalizeString("Scripting root changed. Restart Rhino", 970);

    public ResetRhinoCodeDirectoryCommand()
    {
        Title = Localization.LocalizeString("Reset Scripting Root Path (.rhinocode)", 971);
        Description = Localization.LocalizeString("Resets path back to default", 972);
        // True when the directory in use is not the default one, for example because a custom root
        // is already active.
        var successDefault = RhinoCode.Directory != RhinoCode.DefaultDirectory;
        // True when a RootPath entry exists even if it is not yet in effect; null settings give
        // null, which fails the == true test and so gives false.
        var successReg = CommandHelpers.GetRhinoCodeSettings()?.TryGetString("RootPath", out _) ==
                         true;
        CanExecute = successDefault || successReg;
    }

    public override Task Execute(CancellationToken token)
    {
        try
        {
            var settings = CommandHelpers.GetRhinoCodeSettings();
            // Without a settings store nothing is written and no message is shown.
            if (settings is not null)
            {
                // Writing null clears the stored custom root.
                settings.SetString("RootPath", null);
                m_editor.Messages.Push(new(m_msgId, m_changedMsg, MessageKind.Ok));
            }
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error resetting rhinocode root | {e}");
            m_editor.Messages.Push(new(m_msgId, GetErrorMessage(), MessageKind.Error));
        }

        return Task.CompletedTask;
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Resetting RhinoCode Root Path", 973);
}
