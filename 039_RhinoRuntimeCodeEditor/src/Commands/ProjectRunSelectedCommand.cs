/*
 * Runs the project code selected in the projects aspect by restoring it into the editor's codes
 * and running it. The command is enabled only while a project library exists and no code is
 * running. Selections other than project code do nothing, and errors are logged and reported as
 * editor messages.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectRunSelectedCommand<TEditor> : EditorCommand<TEditor> where TEditor: IMainEditor
  {
    protected ProjectRunSelectedCommand()
    {
    }
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Projects, nameof(ILibraryAspect.HasLibrary));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
    }
    public override async Task Execute(System.Threading.CancellationToken token)
    {
      try
      {
        if (m_editor.Projects.TryGetFirstSelected(out IProjectItem projectItem)
          && projectItem.TryGet(out ProjectCode code))
        {
          // Waits until the code's language is ready so that RestoreAndRun does not start before
          // it.
          await m_editor.Languages.WaitLanguageReadyAsync(code);
          await m_editor.Codes.RestoreAndRun(code);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error running project code | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Projects.HasLibrary
          && !m_editor.Codes.IsRunning;
    }
  }
}
