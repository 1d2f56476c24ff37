/*
 * Read-only view of a code's state: the code, its last storage status, its read-only and locked
 * flags, and its group of locked contexts.
 */
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;

using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor
{
  interface IStateCode
  {
    Code          Code            { get; }
    StorageStatus LastStoredStatus{ get; }
    bool          ReadOnly        { get; }
    bool          Locked          { get; }

    ContextIdentityGroup LockedContexts { get; }
  }
}
