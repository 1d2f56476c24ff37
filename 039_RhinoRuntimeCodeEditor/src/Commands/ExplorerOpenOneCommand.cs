/*
 * Opens one explorer item. When the editor is a main editor and a project server handles the
 * code's URI, that URI is opened as a project. Otherwise the code itself is inserted at the given
 * index or added after the current code. Unlike the examples variant, the code is added directly
 * rather than as a copy. Failures are logged and pushed as an error message.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ExplorerOpenOneCommand<TEditor, TAspect> :
    SiteOpenOneCommand<TEditor, TAspect>
    where TEditor:IEditor
    where TAspect:IExplorerAspect
  {
    protected ExplorerOpenOneCommand(TEditor editor,
      AddOptions addOptions, ILibraryItem item)
      : base(editor, addOptions, item)
    {}

    protected ExplorerOpenOneCommand(TEditor editor,
      AddOptions addOptions, ILibraryItem item, int index)
      : base(editor, addOptions, item, index)
    { }

    #region Methods

    public override async Task Execute(
      CommandArgs<ILibraryItem> args, CancellationToken token)
    {
      try
      {
        if (args.Argument.TryGet(out ICode code))
        { 
          // The pattern code.Uri is Uri uri also rejects a null URI before the project server
          // lookup.
          if (m_editor is IMainEditor mainEditor
              && code.Uri is Uri uri
              && RhinoCode.ProjectServers.HasServerFor(uri))
            await mainEditor.Projects.Open(uri);
          else if (m_index.HasValue)
            await m_editor.Codes.TryInsert(
              m_index.Value, code, m_options);
          else
            await m_editor.Codes.TryAddAfterCurrent(
              code, m_options);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error(
          $"Error opening one explorer item | {ex}");
        m_editor.Messages.Push(new Message(m_msgId,
          GetErrorMessage(), MessageKind.Error));
      }
    }
    #endregion
  }
}
