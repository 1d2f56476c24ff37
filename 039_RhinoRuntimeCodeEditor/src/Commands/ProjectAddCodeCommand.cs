/*
 * Adds a code file from a storage site to the current project. Execute asks the user for a site,
 * opens it with the subclass's theme and loads one file filtered to the command's language. It
 * then builds a create aspect through one of two abstract factories, depending on whether the
 * editor already holds a Code for that uri, and shows it in the dialog from BeginDialog. The code
 * from Apply is added under m_path, opened in the editor and stored only if the dialog is not
 * canceled and the language reports ready. Any exception is logged and shown as an error message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectAddCodeCommand<TEditor, TParent, TAspect, TDialog>
    : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
    where TAspect : IProjectCodeAspect
    where TDialog : IEditorDialog
  {
    /// <summary>
    /// Options handed to the editor when the newly added project item is opened; each instance gets
    /// its own from AddOptions.Default().
    /// </summary>
    protected readonly AddOptions m_options = AddOptions.Default();
    protected readonly IProjectsAspect m_aspect;
    protected readonly ProjectPath m_path;
    protected readonly LanguageIdentity m_language;

    public ProjectAddCodeCommand(
      TEditor editor,
      IProjectsAspect aspect,
      ProjectPath path,
      LanguageIdentity langId)
    {
      m_editor = editor;
      m_aspect = aspect;
      m_language = langId;
      m_path = path;
      // CanExecute is set once here and nothing in this class updates it later.
      CanExecute = true;
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        // Make sure we have a project
        var project = m_aspect.Current;
        // With no current project the command returns before any prompt is shown.
        if (project is null) return;

        // Get the current storage site
        var site = await m_editor.Prompts.SelectStorageSite();
        if (site is not null)
        {
          // The storage context stays open for the whole add, including the dialog, and is
          // disposed when the block ends or an exception leaves it.
          using (var ctx = site.Open(parent, GetStorageSiteTheme()))
          {
            var filter = StorageExtensionFilter.LoadAnyOfLanguage(
              m_language, GetAnyFilterDescription());

            var storage = ctx.Load(
              filter, GetOpenPrompt());

            // A null storage ends the command quietly; otherwise a Code the editor already has for
            // the uri is reused, else the aspect is built from the language and the uri.
            if (storage is not null)
            {
              // Open an add vm for the uri
              var createVM = m_editor.Codes.TryFind(storage.Uri, out Code codeItem)
                ? CreateScriptCreateAspect(project, codeItem)
                : CreateScriptCreateAspect(project, m_language, storage.Uri);

              // The usings nest so that the dialog is disposed before the aspect it was built on.
              using (createVM)
              using (var createDialog = BeginDialog(parent, createVM))
              {
                createDialog.Open();
                // EndDialog runs before the cancel check, so a subclass hook sees both confirmed
                // and canceled dialogs.
                EndDialog(createDialog);
                if (createDialog.IsCanceled) return;

                // If the language does not report ready, the dialog's answer is dropped and the
                // project is left unchanged.
                if (await m_editor.Languages.WaitLanguageReadyAsync(m_language))
                {
                  var newCode = createVM.Apply();
                  var newItem = project.Add(m_path, newCode);
                  // project.Add can return null, and then the code is neither opened in the editor
                  // nor stored.
                  if (newItem is not null)
                  {
                    // Try added code after current when we select (new)
                    await m_editor.Codes.TryAdd(newItem, m_options);
                    // The project is stored only after the editor add has been awaited.
                    project.TryStore();
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        // The full exception goes to the log, while the user sees only the subclass's
        // GetErrorMessage text.
        RhinoCode.Logger.Error($"Error adding new code to project | {e}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    /// <summary>
    /// Factory for a file the editor does not already hold, built from the language and the loaded
    /// uri.
    /// </summary>
    protected abstract TAspect CreateScriptCreateAspect(
      IProject project, LanguageIdentity id, Uri uri);

    /// <summary>
    /// Factory for a file the editor already holds as a Code.
    /// </summary>
    protected abstract TAspect CreateScriptCreateAspect(
      IProject project, Code code);

    /// <summary>
    /// Creates the dialog bound to the aspect; Execute opens it and disposes it.
    /// </summary>
    protected abstract TDialog BeginDialog(TParent parent, TAspect aspect);

    protected virtual void EndDialog(TDialog dialog)
    { }

    protected abstract StorageSiteTheme GetStorageSiteTheme();
    protected abstract string GetOpenPrompt();
    protected abstract string GetAnyFilterDescription();
  }
}
