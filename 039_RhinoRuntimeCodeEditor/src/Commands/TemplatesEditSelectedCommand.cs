/*
 * Opens the first selected template's code after the current code. It adds the template's own code
 * object rather than a copy, unlike TemplatesOpenSelectedCommand. When nothing is selected or the
 * item holds no code, nothing happens and no message appears.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TemplatesEditSelectedCommand<TEditor, TAspect> : SiteOpenSelectedCommand<TEditor, TAspect>
    where TEditor : IEditor
    where TAspect : ITemplatesAspect
  {
    protected TemplatesEditSelectedCommand(AddOptions addOptions)
    : base(addOptions)
    {
    }

    public override async Task Execute(CancellationToken token)
    {
      try {
        var items = GetLibraryAspect(m_editor);
        // Both the selection check and the code check must pass before anything is added, and only
        // the first selected item is used.
        if (items.TryGetFirstSelected(out ILibraryItem item) && item.TryGet(out ICode code))
          await m_editor.Codes.TryAddAfterCurrent(code, m_options);
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error opening selected template | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
