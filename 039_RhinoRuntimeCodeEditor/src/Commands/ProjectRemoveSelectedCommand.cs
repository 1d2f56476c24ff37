/*
 * Removes the first selected project item after a yes/no confirmation whose wording the subclass
 * builds from that item. Removal goes through the projects aspect's TryRemove, and any answer
 * other than Yes cancels. The command is enabled only when something is selected and the first
 * selected item is neither a read-only project path nor read-only project code.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectRemoveSelectedCommand<TEditor, TParent> : EditorCommand<TEditor, TParent> where TEditor : IMainEditor
  {
    protected abstract string GetRemovePromptQuestion(IProjectItem item);

    protected abstract string GetRemovePromptCaption(IProjectItem item);

    protected ProjectRemoveSelectedCommand()
    {
    }
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Projects, nameof(ILibraryAspect.HasSelected));
    }
    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        if (m_editor.Projects.TryGetFirstSelected(out IProjectItem selected))
        {
          var prompt = await m_editor.Prompts.PromptQuestionAsync(
            GetRemovePromptQuestion(selected),
              GetRemovePromptCaption(selected),
              false, true);
          if (prompt != QuestionResponse.Yes)
            return;

          await m_editor.Projects.TryRemove(selected);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error removing site library item | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      var isReadOnly = false;
      // Example: a selected ProjectPath with IsReadOnly true makes isReadOnly true and disables
      // the command. With no selection, isReadOnly stays false, but HasSelected is false.
      if (m_editor.Projects.TryGetFirstSelected(out IProjectItem selected))
        isReadOnly = selected.TryGet(out ProjectPath path) && path.IsReadOnly || selected.TryGet(out ProjectCode code) && code.IsReadOnly;

      CanExecute = m_editor.Projects.HasSelected && isReadOnly == false;
    }
  }
}
