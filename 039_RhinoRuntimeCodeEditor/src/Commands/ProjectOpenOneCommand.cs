/*
 * Opens one project from a Uri fixed at construction. The command is always enabled and needs no
 * parent. Execute awaits Projects.Open and turns any exception into a logged error and an editor
 * message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  #region Project Open One

  public abstract class ProjectOpenOneCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IMainEditor
  {
    #region Fields

    protected readonly Uri m_uri;

    #endregion

    #region Construction

    protected ProjectOpenOneCommand(TEditor editor, Uri uri) 
    {
      // The editor is assigned directly here, since this class never calls Bind to set it.
      m_editor = editor;
      m_uri = uri;

      // always possible
      CanExecute = true;
    }

    #endregion

    #region Methods

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        await m_editor.Projects.Open(m_uri);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error opening one project | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    #endregion
  }

  #endregion
}
