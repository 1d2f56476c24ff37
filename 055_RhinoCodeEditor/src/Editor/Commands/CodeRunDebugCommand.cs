/*
 * Debugs the current script, using the Application+R shortcut. It follows the same
 * restore-then-dispatch pattern as running, but through a debug context. After a successful
 * restore it defers to a bound command if there is one, and otherwise debugs asynchronously or
 * synchronously as the context reports. Exceptions from the bound command and from the debug path
 * are logged separately and shown as error notifications. UpdateState also disables the command
 * for codes that cannot be debugged and swaps the icon, title and description between the async
 * and plain variants.
 */
using System;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Editor.Commands;
using CommandArgs = RhinoCodeEditor.Commands.CommandArgs;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.debugCode", Keys.Application | Keys.R, false, true)]
sealed class CodeRunDebugCommand : WithCodeExecutableCommand
{
    /// <summary>
    /// These strings are localized once per instance so UpdateState can switch labels back and
    /// forth without repeated lookups.
    /// </summary>
    private readonly string _title = Localization.LocalizeString("Debug", 27);
    private readonly string _description = Localization.LocalizeString("Debug active script", 28);
    private readonly string _titleAsync = Localization.LocalizeString("Debug (Async)", 29);
    private readonly string _descriptionAsync = Localization.LocalizeString("Debug Active Script Asynchronously", 30);
    /// <summary>
    /// Compared with the run command's scope, breakpoint changes are also included.
    /// </summary>
    public override StateScope StateScope { get; protected set; } =
        StateScope.CurrentStateChange |
        StateScope.ActiveCodeChange |
        StateScope.ActiveProjectChange |
        StateScope.PreviewChanged |
        StateScope.CodeTextChange |
        StateScope.CodeDebuggerBreakpointsChange;

    public CodeRunDebugCommand()
    {
        Title = _title;
        Description = _description;
        HandlesBoundCommand = true;
    }

    public override async Task ExecuteWith(RCE rce)
    {
        var item = rce.GetModel().Codes.Current;
        if (item == null)
            return;

        try
        {
            using var ctx = DebugStateCodeContext.CreateContext(rce, item);

            if (!await ctx.RestoreCodeAsync(HasBoundCommand))
                return;

            if (HasBoundCommand)
            {
                try
                {
                    await BoundCommand.ExecuteWithArgs(rce, new CommandArgs());

                }
                catch (Exception e)
                {
                    RhinoCode.Logger.Error($"Error debugging code on bound command | {e}");
                    rce.NotifyError(Localization.LocalizeString("Error debugging script", 301));
                }
            }
            else if (ctx.IsAsync)
            {
                await ctx.DebugCodeAsync();
            }
            else
            {
                ctx.DebugCode();
            }
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error debugging code | {e}");
            rce.NotifyError(Localization.LocalizeString("Error debugging script", 300));
        }
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);

        var item = rce.GetModel().Codes.Current;
        var code = item?.Code;

        // With no current code, Enabled and the labels keep whatever the base update and the
        // previous call left.
        if (code != null)
        {
            // &= keeps a false from the base class. A code whose CanDebug is false turns the
            // command off even when everything else allows it.
            Enabled &= code.CanDebug;
            if (
                code
                    .Text.GetExecSpecs()
                    .GetAsyncOrDefault()
            )
            {
                IconId = "editor.debugCodeAsync";
                Title = _titleAsync;
                Description = _descriptionAsync;
            }
            else
            {
                IconId = "editor.debugCode";
                Title = _title;
                Description = _description;
            }
        }
    }
}
