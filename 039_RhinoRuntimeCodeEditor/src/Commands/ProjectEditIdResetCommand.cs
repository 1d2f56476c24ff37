/*
 * Replaces the publisher's unique id with a freshly generated GUID, once the user confirms through
 * the inherited yes/no prompt.
 */
using System;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectEditIdResetCommand<TEditor, TParent>
    : ProjectChangeIdCommand<TEditor, TParent>
    where TEditor : IMainEditor
  {
    public ProjectEditIdResetCommand()
    { }

    protected override void ResetId()
    {
      // Reset with new GUID
      m_editor.Publisher.Identity.UniqueId.Value = Guid.NewGuid();
    }
  }
}
