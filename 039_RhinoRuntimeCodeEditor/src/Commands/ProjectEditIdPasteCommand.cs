/*
 * Sets the publisher's unique id from clipboard text, reusing the ProjectChangeIdCommand
 * confirmation so the paste happens only after the user answers Yes.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectEditIdPasteCommand<TEditor, TParent>
    : ProjectChangeIdCommand<TEditor, TParent>
    where TEditor : IMainEditor
  {
    public ProjectEditIdPasteCommand()
    { }

    protected override void ResetId()
    {
      // Paste id from clipboard
      m_editor.Publisher.Identity.UniqueId.ValueStr = GetClipboardText();
    }
    protected abstract string GetClipboardText();
  }
}
