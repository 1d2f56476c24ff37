/*
 * Shows the current project's storage location using a storage site that can open for the TParent
 * view type and handles the project's storage uri. Availability is recomputed when the projects'
 * HasLibrary, StoredStatus or Enabled change. A project without storage does nothing. A stored
 * project with no matching site gets a warning instead of an error.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectRevealCommand<TEditor, TParent>
    : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
  {
    protected ProjectRevealCommand()
    { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Projects, nameof(editor.Projects.HasLibrary));
      Bind(OnModelChanged, editor.Projects, nameof(editor.Projects.StoredStatus));
      Bind(OnModelChanged, editor.Projects, nameof(editor.Projects.Enabled));
    }

    public override Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        var current = m_editor.Projects.Current;
        // Only projects that have storage have a uri to reveal; other cases fall through to the
        // completed task.
        if (current is not null && current.HasStorage)
        {
          // we have stored this project into a storage site
          // we need to find one that handles this uri
          var site = RhinoCode.StorageSites
            .WhereCanOpen<TParent>()
            .OfUri(current.Storage.Uri)
            .FirstOrDefault();

          // FirstOrDefault picks the first matching site when several match and yields null when
          // none do.
          if (site is not null)
          {
            // if we found one
            // always show the original storage site
            site.Reveal<TParent>(current.Storage.Uri);
          }
          else
          {
            // unlikely, but this project doesn't have a storage site
            m_editor.Messages.Push(new Message(
              m_msgId, GetMissingStorageSiteErrorMessage(), MessageKind.Warning));
          }
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error revealing project storage uri | {e}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      // The work is synchronous, so a completed task is returned on every path.
      return Task.CompletedTask;
    }

    protected abstract string GetMissingStorageSiteErrorMessage();

    protected virtual void OnModelChanged()
    {
      // Requires both a project library and a current project with storage.
      CanExecute = m_editor.Projects.HasLibrary
                && m_editor.Projects.Current.HasStorage;
    }
  }
}
