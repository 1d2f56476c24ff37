/*
 * Executes against the current code by wrapping it in CommandArgs for ExecuteWithArgs.
 */
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Editor.Commands;

abstract class BoundCommand : BaseCommand
{
  public override Task ExecuteWith(RCE rce)
  {
    // With no current code, the args carry null.
    return ExecuteWithArgs(rce, new CommandArgs(((ICodesAspectEx)rce.GetModel().Codes).Current?.Code));
  }
  
  public abstract Task ExecuteWithArgs(RCE rce, CommandArgs args);
}
