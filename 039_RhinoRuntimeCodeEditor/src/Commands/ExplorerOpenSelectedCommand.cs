/*
 * Opens the first selected explorer item. It goes to the project system when the editor is a main
 * editor and a matching project server exists; otherwise its code is added after the current code.
 * Nothing happens when no item is selected or the item carries no code. Exceptions are logged and
 * pushed as an error.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ExplorerOpenSelectedCommand<TEditor, TAspect> :
    SiteOpenSelectedCommand<TEditor, TAspect>
    where TEditor:IEditor
    where TAspect:IExplorerAspect
  {
    protected ExplorerOpenSelectedCommand(AddOptions addOptions)
      : base(addOptions)
    { }

    #region Methods

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        if (GetLibraryAspect(m_editor).TryGetFirstSelected(
          out var item) && item.TryGet(out ICode code))
        {
          if (m_editor is IMainEditor mainEditor
              && code.Uri is Uri uri
              && RhinoCode.ProjectServers.HasServerFor(uri))
          {
            await mainEditor.Projects.Open(uri);
            // Returning here keeps a project URI from also being added as a plain code.
            return;
          }

          await m_editor.Codes.TryAddAfterCurrent(
            code, m_options);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error(
          $"Error opening selected explorer item | {ex}");
        m_editor.Messages.Push(new Message(m_msgId,
          GetErrorMessage(), MessageKind.Error));
      }
    }
    #endregion
  }
}
