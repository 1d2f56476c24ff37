/*
 * Command action that also carries the Guid of the code it targets.
 */
using System;

namespace RhinoCodeEditor.Editor.Commands
{
  interface ICodeCommandAction : ICommandAction
  {
    Guid CodeId { get; }
  }
}
