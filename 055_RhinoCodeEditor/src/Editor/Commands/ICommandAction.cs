/*
 * Command action with an identity that can be undone and redone asynchronously against an RCE.
 */
using Rhino.Runtime.Code.Storage;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
  interface ICommandAction
  {
    ActionIdentity Id { get; }

    Task Undo(RCE rce);
    Task Redo(RCE rce);
  }
}
