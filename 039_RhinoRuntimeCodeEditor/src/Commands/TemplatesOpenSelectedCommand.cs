/*
 * Adds a copy of the first selected template's code after the current code, so edits to it do not
 * touch the template itself. An empty selection, or an item that holds no code, does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TemplatesOpenSelectedCommand<TEditor, TAspect> : SiteOpenSelectedCommand<TEditor, TAspect>
    where TEditor : IEditor
    where TAspect : ITemplatesAspect
  {
    protected TemplatesOpenSelectedCommand(AddOptions addOptions)
    : base(addOptions)
    {
    }

    public override async Task Execute(CancellationToken token)
    {
      try {
        var items = GetLibraryAspect(m_editor);
        // Only the first selected item is used, even when several are selected.
        if (items.TryGetFirstSelected(out ILibraryItem item) && item.TryGet(out ICode code))
          await m_editor.Codes.TryAddCopyAfterCurrent(code, m_options);
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error opening selected template | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
