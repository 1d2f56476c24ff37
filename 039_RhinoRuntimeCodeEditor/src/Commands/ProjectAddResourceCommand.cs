/*
 * Lets the user pick any number of files from a storage site and records each file's uri as a
 * resource of the current project, then stores the project once. The filter accepts any file type.
 * As with the library command, availability is computed a single time in the constructor from
 * HasLibrary and whether code is running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectAddResourceCommand<TEditor, TParent>
    : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
  {
    protected ProjectAddResourceCommand(TEditor editor)
    {
      m_editor = editor;
      // Computed once; later changes to HasLibrary or IsRunning do not update it.
      CanExecute = m_editor.Projects.HasLibrary
        && !m_editor.Codes.IsRunning;
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        // Make sure we have a project
        var project = m_editor.Projects.Current;
        if (project is null) return;

        // Get a storage site
        var site = await m_editor.Prompts.SelectStorageSite(
          GetSitePrompt());

        if (site is not null)
        {
          using (var ctx = site.Open(parent, GetStorageSiteTheme()))
          {
            // Only the uri of each loaded entry is kept as a project resource.
            foreach (var storage in ctx.LoadMany(
              StorageExtensionFilter.AnyFile(
                GetAnyFileFilterDescription()), GetResourcePrompt()))
            {
              project.Resources.Add(storage.Uri);
            }

            // Runs once after the loop, whatever the number of files picked, including none.
            project.TryStore();
          }
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error adding resource to project | {e}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected abstract StorageSiteTheme GetStorageSiteTheme();
    protected abstract string GetResourcePrompt();
    protected abstract string GetAnyFileFilterDescription();
    protected abstract string GetSitePrompt();
  }
}
