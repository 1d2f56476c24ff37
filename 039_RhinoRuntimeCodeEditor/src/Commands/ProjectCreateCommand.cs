/*
 * Creates a new project on a server the user picks and makes the user choose where to save it
 * before anything else happens. Execute continues only when PromptSaveProjectAsync returns
 * SaveSuccess. It then fills in the project identity, stores the project again, opens it and runs
 * the subclass's project edit command. A null server, a canceled save or a failed save all end
 * Execute without opening anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  #region Project Create

  public abstract class ProjectCreateCommand<TEditor, TParent> : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
  {
    #region Methods

    protected abstract Task ExecuteProjectEditCommand(TParent parent, CancellationToken token);
    protected abstract StorageSiteTheme GetStorageSiteTheme();
    protected abstract string GetSitePrompt(IProject project);
    protected abstract string GetSavePrompt(IProject project);

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        var server = await m_editor.Prompts.SelectProjectServer();
        if (server is not null)
        {
          var project = server.CreateProject();
          var result = await PromptSaveProjectAsync(parent, project);
          if (SaveResult.SaveSuccess != result)
            return;

          // The name comes from the storage title with only its last extension removed, so
          // "Tools.v1.zip" gives "Tools.v1".
          project.Identity.Name = Path.GetFileNameWithoutExtension(project.Storage.Title);
          project.Identity.Version = ProjectVersion.Default;

          if (m_editor.Publisher.Identity.Authors.TryGetCurrent(out var publisher))
            project.Identity.Publisher = publisher.Identity;

          // The project is stored a second time because the earlier Store(storage) in
          // PromptSaveProjectAsync ran before the name, version and publisher were set.
          project.Store();

          await m_editor.Projects.Open(project);
          await ExecuteProjectEditCommand(parent, token);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error opening project | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected async Task<SaveResult> PromptSaveProjectAsync(TParent parent, IProject project)
    {
      try
      {
        // A null site means the user picked none, which falls through to SaveCanceled.
        var site = await m_editor.Prompts.SelectStorageSite(GetSitePrompt(project));
        if (site is not null)
        {
          var theme = GetStorageSiteTheme();
          using var ctx = site.Open(parent, theme);

          var filters = project.Server.StorageFilters;
          var prompt = GetSavePrompt(project);
          var name = project.Identity.Name;

          // A null storage from the context is also treated as a user cancel. Only a non-null
          // storage binds the project to it and yields SaveSuccess.
          var storage = ctx.Store(filters, prompt, name);
          if (storage is not null)
          {
            project.Store(storage);
            return SaveResult.SaveSuccess;
          }
        }
        // save canceled by user
        return SaveResult.SaveCanceled;
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error saving project | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        // Exceptions during saving become SaveFailed and are not rethrown, so Execute simply
        // stops.
        return SaveResult.SaveFailed;
      }
    }

    /// <summary>
    /// Puts first a filter that merges all of the server's extension filters, with no description,
    /// followed by each single filter.
    /// </summary>
    protected static IEnumerable<IStorageFilter> GetStorageFilters(IProjectServer server)
    {
      var extFilters = StorageExtensionFilter.OfServer(server);
      var mergeFilter = StorageExtensionFilter.Merge(extFilters, null);
      return [mergeFilter, .. extFilters];
    }

    #endregion
  }

  #endregion
}
