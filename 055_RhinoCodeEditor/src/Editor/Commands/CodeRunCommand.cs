/*
 * Runs either the current script or one looked up by id, using F5. A context created for the item
 * first restores the code. If that succeeds, the run goes to a bound command when one exists, then
 * to a test registered for the code in a main editor, and otherwise to the async or sync run path
 * the context reports. The static RunCode overloads offer the same restore-then-run path for a
 * code object outside the current state. Exceptions are logged and shown as error notifications.
 * UpdateState switches the icon, title and tooltip between the async and plain variants, based on
 * the script's exec specs.
 */
using System;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Testing;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using CommandArgs = RhinoCodeEditor.Commands.CommandArgs;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.runCode", Keys.F5, false, true)]
sealed class CodeRunCommand : WithCodeExecutableCommand, ICommandWithArgs<CodeIdArgs>
{
    /// <summary>
    /// Converts the interface to a concrete Code via CreateCode and reuses the overload below.
    /// </summary>
    public static Task RunCode(RCE rce, Rhino.Runtime.Code.ICode code)
    {
        return RunCode(rce, code.CreateCode());
    }

    public static async Task RunCode(RCE rce, Code code)
    {
        try
        {
            using var ctx = ExecuteCodeContext.CreateContext(rce, code);
            // This path always passes false to the restore step. A false result ends the run
            // without any notification.
            if (!await ctx.RestoreCodeAsync(false))
                return;

            if (ctx.IsAsync)
                await ctx.RunCodeAsync();
            else
                ctx.RunCode();
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error executing code | {e}");
            rce.NotifyError(Localization.LocalizeString("Error running script", 294));
        }
    }

    CodeIdArgs? ICommandWithArgs<CodeIdArgs>.Arguments
    {
        get;
        set;
    }

    public void Execute(CodeIdArgs args)
    {
        using (new ArgsProvider<CodeIdArgs>(this, args))
            Execute();
    }

    public override StateScope StateScope { get; protected set; } =
        StateScope.CurrentStateChange |
        StateScope.ActiveCodeChange |
        StateScope.ActiveProjectChange |
        StateScope.PreviewChanged |
        StateScope.CodeTextChange;

    public CodeRunCommand()
    {
        Title = Localization.LocalizeString("Run", 292);
        Description = Localization.LocalizeString("Run active script", 293);
        HandlesBoundCommand = true;
    }

    public override async Task ExecuteWith(RCE rce)
    {
        ICodeItemEx current;

        if (((ICommandWithArgs<CodeIdArgs>)this).Arguments is { } args)
        {
            // A failed lookup is not handled separately; only a null current stops the command
            // below.
            rce.GetModel().Codes.TryFind(args.TargetCodeId, out current);
        }
        else
            current = rce.GetModel().Codes.Current;

        if (current is null)
            return;

        try
        {
            using var ctx = ExecuteStateCodeContext.CreateContext(rce, current);

            // HasBoundCommand is passed into the restore step. A false result ends the command
            // before anything runs.
            if (!await ctx.RestoreCodeAsync(HasBoundCommand))
                return;

            if (HasBoundCommand)
            {
                try
                {
                    // Exceptions from the bound command are caught here so they get their own log
                    // message, separate from failures in restoring or running the script.
                    await BoundCommand.ExecuteWithArgs(rce, new CommandArgs());
                }
                catch (Exception e)
                {
                    RhinoCode.Logger.Error($"Error executing code on bound command | {e}");
                    rce.NotifyError(Localization.LocalizeString("Error running script", 295));
                }
            }
            else if (rce.GetModel() is IMainEditor main &&
                     main.Testing.TryFind(current.Code, out var test))
            {
                await ctx.RunTestCodeAsync(test);
            }
            else if (ctx.IsAsync)
            {
                await ctx.RunCodeAsync();
            }
            else
            {
                ctx.RunCode();
            }
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error executing code | {e}");
            rce.NotifyError(Localization.LocalizeString("Error running script", 294));
        }
    }

    public override void UpdateState(RCE rce)
    {
        base.UpdateState(rce);

        var code = rce.GetModel().Codes.Current?.Code;

        if (code is not null)
        {
            // The async flag is read from the exec specs parsed from the script text, with the
            // default used when none is declared.
            if (
                code
                    .Text.GetExecSpecs()
                    .GetAsyncOrDefault()
            )
            {
                IconId = "editor.runCodeAsync";
                Title = Localization.LocalizeString("Run (Async)", 296);
                ToolTip = Localization.LocalizeString("Run active script asynchronously", 297);
            }
            else
            {
                IconId = "editor.runCode";
                Title = Localization.LocalizeString("Run", 298);
                ToolTip = Localization.LocalizeString("Run active script", 299);
            }
        }
    }
}
