/*
 * Adds the code currently active in the editor to the current project after the user confirms it
 * in a dialog. Bind ties availability to the projects' HasLibrary, to the current code and to that
 * code's StoredStatus, all routed through OnModelChanged. Execute runs synchronously and always
 * returns a completed task. It skips codes the project already contains, applies the dialog's
 * aspect, adds the result and stores the project. A LibraryCodeExistsException gets its own log
 * line but the same user message as other failures.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectAddCurrentCodeCommand<TEditor, TParent, TAspect, TDialog>
    : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
    where TAspect : IProjectCodeAspect
    where TDialog : IEditorDialog
  {
    protected ProjectAddCurrentCodeCommand()
    { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      // Each of these bindings re-runs OnModelChanged, so CanExecute is recomputed whenever any
      // watched value changes.
      Bind(OnModelChanged, editor.Projects, nameof(editor.Projects.HasLibrary));
      Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.Current));
      // This binding follows the StoredStatus of whichever code is current, so saving that code
      // can enable the command.
      Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.Current), nameof(editor.Codes.Current.StoredStatus));
    }

    public override Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        // Make sure we have a project
        var current = m_editor.Projects.Current;
        // No current project means nothing to add to, so the command completes at once.
        if (current is null)
          return Task.CompletedTask;

        // Prevent readding the code we are trying to add
        // Get the current code
        if (m_editor.Codes.TryGetCurrent(out Code item)
             && !current.ContainsCode(item))
        {
          // Open an edit vm for the code
          using (var createVM = CreateScriptCreateAspect(current, item))
          using (var createDialog = BeginDialog(parent, createVM))
          {
            createDialog.Open();
            EndDialog(createDialog);
            // Returning from inside the usings still disposes the dialog and the aspect, and the
            // project stays untouched.
            if (createDialog.IsCanceled) return Task.CompletedTask;

            // Apply yields the code the dialog produced; it is added and the project stored in
            // that order.
            var code = createVM.Apply();
            current.Add(code);
            current.TryStore();
          }
        }
      }
      catch (LibraryCodeExistsException e)
      {
        // This clause must come before the general catch to be reached; both show the user the
        // same GetErrorMessage text.
        RhinoCode.Logger.Error($"Error re-adding code that already exists in project  | {e}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error adding project code | {e}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected abstract TAspect CreateScriptCreateAspect(
      IProject project, Code code);

    protected abstract TDialog BeginDialog(TParent parent, TAspect aspect);
    
    protected virtual void EndDialog(TDialog dialog)
    { }

    protected virtual void OnModelChanged()
    {
      // Enabled only when a current code exists, the project has a library, the code is not
      // already project code and its status is not below Stored. Written as !(status < Stored), so
      // any StorageStatus ordered at or above Stored passes.
      CanExecute = m_editor.Codes.TryGetCurrent(out var item)
        && m_editor.Projects.HasLibrary
        && !item.IsProjectCode
        && !(item.StoredStatus < StorageStatus.Stored);
    }
  }
}
