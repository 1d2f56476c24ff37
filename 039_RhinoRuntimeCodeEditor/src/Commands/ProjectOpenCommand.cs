/*
 * Lets the user pick a storage site and a project file, then opens that project in the editor.
 * Execute opens the chosen site with the subclass theme and loads through filters built from the
 * servers returned by RhinoCode.ProjectServers.Query(). It then passes the loaded storage's Uri to
 * Projects.Open. A null site or storage ends quietly, and exceptions become an editor error
 * message.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  #region Project Open

  public abstract class ProjectOpenCommand<TEditor, TParent> : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
  {
    protected abstract StorageSiteTheme GetStorageSiteTheme();
    protected abstract string GetOpenPrompt();
    protected abstract string GetAnyFilterDescription();

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        var site = await m_editor.Prompts.SelectStorageSite();
        if (site is not null)
        {
          var theme = GetStorageSiteTheme();
          using var ctx = site.Open(parent, theme);

          var filters = GetStorageFilters();
          var prompt = GetOpenPrompt();

          // A null result is treated as the user declining to pick a file, so nothing is opened.
          var storage = ctx.Load(filters, prompt);
          if (storage is not null)
          {
            await m_editor.Projects.Open(storage.Uri);
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error opening project | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    /// <summary>
    /// The first entry merges all server extension filters under the subclass's "any" description,
    /// and the individual filters follow it.
    /// </summary>
    protected IEnumerable<IStorageFilter> GetStorageFilters()
    {
      var extFilters = StorageExtensionFilter.OfServers(RhinoCode.ProjectServers.Query());
      var mergeFilter = StorageExtensionFilter.Merge(extFilters, GetAnyFilterDescription());
      return [mergeFilter, .. extFilters];
    }
  }

  #endregion
}
