/*
 * Copies a project item's URI, as text, to the clipboard. The base type resolves the URI and calls
 * Execute(Uri), while the clipboard write itself is left to the subclass through CopyToClipboard.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectCopyPathOneCommand<TEditor> : ProjectItemUriCommand<TEditor>
    where TEditor : IMainEditor
  {
    protected abstract void CopyToClipboard
    (string text);


    public ProjectCopyPathOneCommand()
    {
      CanExecute = true;
    }

    public ProjectCopyPathOneCommand(TEditor editor, IProjectItem item) : base(editor, item)
    {
      CanExecute = CanExecuteWith(item);
    }


    /// <summary>
    /// Any item that is not a group qualifies, whether linked or not.
    /// </summary>
    public override bool CanExecuteWith(IProjectItem item) =>
      !item.IsGroup;


    protected override Task Execute(Uri uri, CancellationToken token)
    {
      try
      {
        CopyToClipboard(uri.ToString());
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error copying project item path | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }
  }
}
