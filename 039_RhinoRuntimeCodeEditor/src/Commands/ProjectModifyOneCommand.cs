/*
 * Edits a code item of the current project through a modal dialog. Execute resolves a ProjectCode
 * from m_item or from the arguments, builds an edit aspect, and opens the dialog over it with a
 * relink command attached. If the dialog is confirmed, it applies the aspect and stores the
 * project. Bind wires model-change notifications so that availability follows whether the projects
 * aspect has a library and whether the publisher is busy. Subclasses supply the aspect, the dialog
 * and the relink command.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectModifyOneCommand<TEditor, TParent, TAspect, TDialog>
    : EditorCommand<TEditor, TParent>, IOneCommand<TParent, IProjectItem>
    where TEditor : IMainEditor
    where TAspect : IProjectCodeAspect
    where TDialog : IEditorDialog
  {
    protected IProjectItem m_item;


    protected abstract IEditorCommand CreateRelinkCommand(TAspect aspect, ProjectCode code);

    protected abstract TAspect GetCodeEditAspect(TEditor editor, IProject project, ProjectCode code);

    protected abstract TDialog BeginDialog(TParent parent, TAspect aspect);


    protected ProjectModifyOneCommand() { }

    protected ProjectModifyOneCommand(TEditor editor, IProjectItem item)
    {
      m_editor = editor;
      m_item = item;
      // Initial availability depends only on the item kind; once bound, OnModelChanged overwrites
      // it from editor state.
      CanExecute = CanExecuteWith(item);
    }


    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Projects, nameof(IProjectsAspect.HasLibrary));
      Bind(OnModelChanged, editor.Publisher, nameof(IPublisherAspect.IsBusy));
    }


    public virtual bool CanExecuteWith(IProjectItem item) =>
      item.Kind == ProjectItemKind.Code;


    public override Task Execute(TParent parent, CancellationToken token)
    {
      if (m_item?.TryGet(out ProjectCode code) ?? false)
      {
        return Execute(parent, code, token);
      }
      return Task.CompletedTask;
    }

    public Task Execute(CommandArgs<TParent, IProjectItem> args, CancellationToken token)
    {
      if (args.Argument.TryGet(out ProjectCode code))
      {
        return Execute(args.Parent, code, token);
      }
      return Task.CompletedTask;
    }

    protected virtual Task Execute(TParent parent, ProjectCode code, CancellationToken token)
    {
      try
      {
        var project = m_editor.Projects.Current;
        if (project is null)
        {
          return Task.CompletedTask;
        }

        // The aspect, dialog and relink command are disposed in reverse order of creation when
        // their blocks exit, including on the early return for a cancelled dialog.
        using (var aspect = GetCodeEditAspect(m_editor, project, code))
        {
          using (var dialog = BeginDialog(parent, aspect))
          {
            using var relink = CreateRelinkCommand(aspect, code);

            relink.Bind(m_editor);
            // The relink command is attached only while the dialog is open and is detached before
            // its using scope disposes it.
            aspect.RelinkCommand = relink;

            dialog.Open();
            EndDialog(dialog);

            aspect.RelinkCommand = null;

            if (dialog.IsCanceled)
            {
              return Task.CompletedTask; // Nothing changed
            }

            // Changes are applied to the project only after the dialog closes without cancel, and
            // the project is then written back through its storage.
            aspect.Apply();
            (project as Storage.IStorable).TryStore();
          }
        }
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error editing project code | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }


    protected virtual void EndDialog(TDialog dialog) { }


    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Projects.HasLibrary
        && !m_editor.Publisher.IsBusy;
    }
  }
}
