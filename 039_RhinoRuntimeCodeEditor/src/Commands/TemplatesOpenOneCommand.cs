/*
 * Opens one given template by adding a copy of its code. The copy goes either to a fixed position
 * given at construction or right after the current code. Failures are logged and shown as an
 * editor error message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TemplatesOpenOneCommand<TEditor, TAspect> : SiteOpenOneCommand<TEditor, TAspect>
    where TEditor : IEditor
    where TAspect : ITemplatesAspect
  {
    protected TemplatesOpenOneCommand(TEditor editor, AddOptions addOptions, ITemplateItem item)
    : base(editor, addOptions, item)
    {
    }

    protected TemplatesOpenOneCommand(TEditor editor, AddOptions addOptions, ITemplateItem item, int index)
    : base(editor, addOptions, item, index)
    {
    }

    public override async Task Execute(CommandArgs<ILibraryItem> args, CancellationToken token)
    {
      try {
        // An item without code returns silently, without logging anything or pushing a message.
        if (!args.Argument.TryGet(out ICode code)) return;
        // m_index is set only through the constructor overload that takes an index; without it,
        // the copy lands after the current code.
        if (m_index.HasValue) {
          await m_editor.Codes.TryInsertCopy(m_index.Value, code, m_options);
        }
        else {
          await m_editor.Codes.TryAddCopyAfterCurrent(code, m_options);
        }
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error opening one template | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
