/*
 * Closes the current project and, when the projects model reports it can be saved, first offers to
 * save it. Execute awaits the base PromptSaveBeforeCloseAsync and then awaits Projects.Close. Any
 * exception is reported as an editor error message instead of being propagated. The command stays
 * enabled while a library is open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  #region Project Close

  public abstract class ProjectCloseCommand<TEditor, TParent> : ProjectEndCommand<TEditor, TParent>
    where TEditor : IMainEditor
  {
    protected ProjectCloseCommand()
    { }

    #region Methods

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      // Binding to "HasLibrary" re-runs OnModelChanged, so CanExecute follows whether a library is
      // open.
      Bind(OnModelChanged, editor.Projects, "HasLibrary");
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        if (CanBeSaved(m_editor.Projects))
        {
          var project = m_editor.Projects.Current;
          if (project is not null)
          {
            var result = await PromptSaveBeforeCloseAsync(parent, project, true);
            // A canceled or failed save aborts the close so unsaved work is kept open; any other
            // result goes on to close.
            if (result is SaveResult.SaveCanceled || SaveResult.SaveFailed == result)
              return;
          }
        }
        // This line is also reached when nothing could be saved or there is no current project, so
        // Close then runs without a prompt.
        await m_editor.Projects.Close();
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error closing project | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Projects.HasLibrary;
    }

    #endregion
  }

  #endregion
}
