/*
 * Adds a library to the current project. After a storage site is chosen and opened, the user picks
 * a library path, and the command's language creates a library object from it. That library is
 * appended to the project's libraries and the project is stored. Nothing is added if there is no
 * project, no site, no path, or the language does not report ready. Failures are logged and shown
 * as an error message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectAddLibraryCommand<TEditor, TParent>
     : EditorCommand<TEditor, TParent>
     where TEditor : IMainEditor
  {
    protected readonly LanguageIdentity m_language;

    public ProjectAddLibraryCommand(
      TEditor editor,
      LanguageIdentity langId)
    {
      m_editor = editor;
      m_language = langId;
      // Availability is computed once from HasLibrary and the editor not running code; no binding
      // here refreshes it.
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

        // Get the current storage site
        var site = await m_editor.Prompts.SelectStorageSite(
          GetSitePrompt());

        if (site is not null)
        {
          using (var ctx = site.Open(parent, GetStorageSiteTheme()))
          {
            // Select the library file
            var libUri = ctx.GetPath(GetLibraryPrompt());
            // Returning inside the using still disposes the storage context.
            if (libUri is null) return;

            // The library is created only after the language reports ready, because CreateLibrary
            // goes through the language registered for m_language.
            if (await m_editor.Languages.WaitLanguageReadyAsync(m_language))
            {
              // Create new stored library 
              // It has a language that loads it
              // and the stored material from the library uri
              var langLib = RhinoCode.Languages
                .OfIdentity(m_language)
                .CreateLibrary(libUri);

              // Add to the project
              project.Libraries.Add(langLib);
              // Stored right after the add, so the new library is part of what TryStore writes.
              project.TryStore();
            }
          }
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error adding library to project | {e}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected abstract StorageSiteTheme GetStorageSiteTheme();
    protected abstract string GetLibraryPrompt();
    protected abstract string GetSitePrompt();
  }
}
