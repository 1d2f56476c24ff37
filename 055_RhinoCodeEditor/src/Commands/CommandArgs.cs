/*
 * Event arguments that carry an optional target code and a settable cancel flag.
 */
using System;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Commands
{
  public class CommandArgs : EventArgs
  {
    public ICode? TargetCode { get; }
    public bool Cancel { get; set; }

    public CommandArgs() { }
    public CommandArgs(ICode code) => TargetCode = code;
  }
}
