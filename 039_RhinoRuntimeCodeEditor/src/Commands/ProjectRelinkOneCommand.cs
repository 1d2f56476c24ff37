/*
 * Points a project item of kind code, library or resource at a new location chosen by the user.
 * Both public Execute overloads resolve the item, from m_item or from arguments, trying code
 * first, then library, then resource, and dispatch to a typed protected Execute. Each typed
 * variant shares the same gates: a current project, a storage site prompt, then a cancellation
 * check. It then opens the site with the subclass theme and differs only in what it asks for and
 * how it updates the project. Prompt text, filter descriptions and theme come from abstract
 * members.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectRelinkOneCommand<TEditor, TParent>
    : EditorCommand<TEditor, TParent>, IOneCommand<TParent, IProjectItem>
    where TEditor : IMainEditor
  {
    protected IProjectItem m_item;


    protected abstract StorageSiteTheme GetStorageSiteTheme();

    protected abstract string GetRelinkPrompt(ProjectCode code);

    protected abstract string GetRelinkPrompt(ILanguageLibrary library);

    protected abstract string GetRelinkPrompt(ProjectResource resource);

    protected abstract string GetAnyFilterDescription();

    protected abstract string GetAnyFileFilterDescription();


    protected abstract string GetSitePrompt();
    protected override abstract string GetErrorMessage();


    protected ProjectRelinkOneCommand()
    {
      CanExecute = true;
    }

    protected ProjectRelinkOneCommand(TEditor editor, IProjectItem item)
    {
      m_editor = editor;
      m_item = item;
      CanExecute = CanExecuteWith(item);
    }


    /// <summary>
    /// Any other kind is refused; the parameterless constructor skips this check and enables the
    /// command outright.
    /// </summary>
    public virtual bool CanExecuteWith(IProjectItem item)
    {
      return item.Kind == ProjectItemKind.Code
        || item.Kind == ProjectItemKind.Library
        || item.Kind == ProjectItemKind.Resource;
    }


    public override Task Execute(TParent parent, CancellationToken token)
    {
      // The first successful TryGet decides the branch, so an item is handled as code before
      // library and library before resource.
      if (m_item?.TryGet(out ProjectCode code) ?? false)
      {
        return Execute(parent, code, token);
      }

      if (m_item?.TryGet(out ILanguageLibrary library) ?? false)
      {
        return Execute(parent, library, token);
      }

      if (m_item?.TryGet(out ProjectResource resource) ?? false)
      {
        return Execute(parent, resource, token);
      }
      return Task.CompletedTask;
    }

    public virtual Task Execute(CommandArgs<TParent, IProjectItem> args, CancellationToken token)
    {
      if (args.Argument.TryGet(out ProjectCode code))
      {
        return Execute(args.Parent, code, token);
      }

      if (args.Argument.TryGet(out ILanguageLibrary library))
      {
        return Execute(args.Parent, library, token);
      }

      if (args.Argument.TryGet(out ProjectResource resource))
      {
        return Execute(args.Parent, resource, token);
      }

      return Task.CompletedTask;
    }


    protected virtual async Task Execute(TParent parent, ProjectCode code, CancellationToken token)
    {
      IStorageSite site = default;

      try
      {
        var project = m_editor.Projects.Current;
        bool go = project is not null;

        if (go)
        {
          // Unlike the library and resource variants, this site prompt is shown without prompt
          // text.
          site = await m_editor.Prompts.SelectStorageSite();
          go = site is not null;
        }

        if (go)
        {
          if (token.IsCancellationRequested)
          {
            return;
          }

          using (var context = site.Open<TParent>(parent, GetStorageSiteTheme()))
          {
            var filter = StorageExtensionFilter.LoadAnyOfLanguage
            (code.LanguageSpec, GetAnyFilterDescription());

            var prompt = GetRelinkPrompt(code);

            var response = context.Load(filter, prompt);

            if (response is not null)
            {
              // The project entry is relinked by code id to the chosen file's URI. An open code
              // document with that id is then reloaded from the response, so the editor shows the
              // new content.
              project.Relink(code.Id, response.Uri);
              if (m_editor.Codes.TryFind(code.Id, out Code data))
              {
                data.Load(response);
              }
            }
            return;
          }
        }
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error relinking project code | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }


    protected virtual async Task Execute(TParent parent, ILanguageLibrary library, CancellationToken token)
    {
      IStorageSite site = default;

      try
      {
        var project = m_editor.Projects.Current;
        bool go = project is not null;

        if (go)
        {
          site = await m_editor.Prompts.SelectStorageSite(GetSitePrompt());
          go = site is not null;
        }

        if (go)
        {
          if (token.IsCancellationRequested)
          {
            return;
          }

          using (var context = site.Open<TParent>(parent, GetStorageSiteTheme()))
          {
            var prompt = GetRelinkPrompt(library);

            // The latest registered language matching the library's spec creates the replacement
            // library from the chosen path.
            var query = RhinoCode.Languages.QueryLatest(library.LanguageSpec);

            var response = context.GetPath(prompt);

            // A null path ends the command with the project untouched.
            if (response is null)
            {
              return;
            }

            var relink = query.CreateLibrary(response);

            // Replacement is a removal followed by an addition of the new library, after which the
            // project is stored.
            project.Libraries.Remove(library);
            project.Libraries.Add(relink);
            (project as Storage.IStorable).TryStore();
            return;
          }
        }
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error relinking project library | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }


    protected virtual async Task Execute(TParent parent, ProjectResource resource, CancellationToken token)
    {
      IStorageSite site = default;

      try
      {
        var project = m_editor.Projects.Current;
        bool go = project is not null;

        if (go)
        {
          site = await m_editor.Prompts.SelectStorageSite(GetSitePrompt());
          go = site is not null;
        }

        if (go)
        {
          if (token.IsCancellationRequested)
          {
            return;
          }

          using (var context = site.Open<TParent>(parent, GetStorageSiteTheme()))
          {
            // Resources accept any file extension, and several files may be picked at once.
            var filter = StorageExtensionFilter.AnyFile(GetAnyFileFilterDescription());

            var prompt = GetRelinkPrompt(resource);

            var responses = context.LoadMany(filter, prompt);

            // Each picked file's URI is added in place of the resource. With no file picked, the
            // loop adds nothing but the project is still stored.
            foreach (var response in responses)
            {
              project.Resources.Remove(resource);
              project.Resources.Add(response.Uri);
            }
            (project as Storage.IStorable).TryStore();
            return;
          }
        }
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error relinking project resource | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
