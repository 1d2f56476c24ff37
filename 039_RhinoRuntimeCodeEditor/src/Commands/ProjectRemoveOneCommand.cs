/*
 * Removes a code, library or resource item from the current project after the user confirms. The
 * public Execute overloads take the item from m_item or from arguments, try code, library and
 * resource in that order, and dispatch to a typed protected Execute. Each typed variant asks a
 * yes/no question built from the subclass's question and caption strings. It stops on any answer
 * other than Yes or on cancellation, then removes the item. For code and resources, it also clears
 * a matching preview from the editor's codes.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectRemoveOneCommand<TEditor> : EditorItemCommand<TEditor, IProjectItem>
    where TEditor : IMainEditor
  {
    protected abstract string GetRemovePromptQuestion(ProjectCode code);
    protected abstract string GetRemovePromptCaption(ProjectCode code);

    protected abstract string GetRemovePromptQuestion(ILanguageLibrary library);
    protected abstract string GetRemovePromptCaption(ILanguageLibrary library);

    protected abstract string GetRemovePromptQuestion(ProjectResource resource);
    protected abstract string GetRemovePromptCaption(ProjectResource resource);


    protected ProjectRemoveOneCommand()
    {
      CanExecute = true;
    }

    protected ProjectRemoveOneCommand(TEditor editor, IProjectItem item) : base(editor, item)
    {
      CanExecute = CanExecuteWith(item);
    }


    /// <summary>
    /// These are the same kinds as relink; any other kind leaves the command disabled when built
    /// with an item.
    /// </summary>
    public override bool CanExecuteWith(IProjectItem item)
    {
      return item.Kind == ProjectItemKind.Code
        || item.Kind == ProjectItemKind.Library
        || item.Kind == ProjectItemKind.Resource;
    }


    public override Task Execute(CancellationToken token)
    {
      if (m_item?.TryGet(out ProjectCode code) ?? false)
      {
        return Execute(code, token);
      }

      if (m_item?.TryGet(out ILanguageLibrary library) ?? false)
      {
        return Execute(library, token);
      }

      if (m_item?.TryGet(out ProjectResource resource) ?? false)
      {
        return Execute(resource, token);
      }
      return Task.CompletedTask;
    }

    public override Task Execute(CommandArgs<IProjectItem> args, CancellationToken token)
    {
      if (args.Argument.TryGet(out ProjectCode code))
      {
        return Execute(code, token);
      }

      if (args.Argument.TryGet(out ILanguageLibrary library))
      {
        return Execute(library, token);
      }

      if (args.Argument.TryGet(out ProjectResource resource))
      {
        return Execute(resource, token);
      }

      return Task.CompletedTask;
    }


    protected virtual async Task Execute(ProjectCode code, CancellationToken token)
    {
      try
      {
        var response = await m_editor.Prompts.PromptQuestionAsync
        (GetRemovePromptQuestion(code), GetRemovePromptCaption(code), false, true);
        // Only an explicit Yes continues; every other response returns with nothing removed.
        if (response != QuestionResponse.Yes)
        {
          return;
        }

        // Cancellation is checked after the prompt, so a token cancelled while the question is
        // open still prevents removal.
        if (token.IsCancellationRequested)
        {
          return;
        }

        // With no current project the removal is skipped, but the preview cleanup still runs.
        m_editor.Projects.Current?.Remove(code.Id);
        m_editor.Codes.MaybeRemovePreview(code);
      }
      catch (Exception x)
      {
        // Failures are logged with the exception and reported to the user through a message
        // carrying this command's id.
        RhinoCode.Logger.Error($"Error removing project code | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual async Task Execute(ILanguageLibrary library, CancellationToken token)
    {
      try
      {
        var response = await m_editor.Prompts.PromptQuestionAsync
        (GetRemovePromptQuestion(library), GetRemovePromptCaption(library), false, true);
        if (response != QuestionResponse.Yes)
        {
          return;
        }

        if (token.IsCancellationRequested)
        {
          return;
        }

        // Libraries are removed only from an existing current project, and no preview is cleared
        // for them.
        var project = m_editor.Projects.Current;
        if (project is null)
        {
          return;
        }
        project.Libraries.Remove(library);
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error removing project library | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual async Task Execute(ProjectResource resource, CancellationToken token)
    {
      try
      {
        var response = await m_editor.Prompts.PromptQuestionAsync
        (GetRemovePromptQuestion(resource), GetRemovePromptCaption(resource), false, true);
        if (response != QuestionResponse.Yes)
        {
          return;
        }

        if (token.IsCancellationRequested)
        {
          return;
        }

        var project = m_editor.Projects.Current;
        if (project is not null)
        {
          project.Resources.Remove(resource);
        }
        // The preview is looked up by the resource URI, and this runs even when there is no
        // current project.
        m_editor.Codes.MaybeRemovePreview(resource.Uri);
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error removing project resource | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
