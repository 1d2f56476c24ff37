/*
 * Opens a linked library item of a project in the editor's explorer. The item comes either from
 * the constructor, stored in m_item, or from command arguments. Both paths extract an
 * ILanguageLibrary and hand it to the protected Execute. That method opens the library's Base and
 * turns any failure into a logged error plus an error message pushed to the editor.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectBrowseOneCommand<TEditor> : EditorItemCommand<TEditor, IProjectItem>
    where TEditor : IMainEditor
  {
    public ProjectBrowseOneCommand()
    {
      CanExecute = true;
    }

    public ProjectBrowseOneCommand(TEditor editor, IProjectItem item) : base(editor, item)
    {
      // Enabled only when the item is linked and of library kind; the parameterless constructor
      // enables the command unconditionally.
      CanExecute = CanExecuteWith(item);
    }


    public override bool CanExecuteWith(IProjectItem item) =>
      item.IsLinked
      && item.Kind == ProjectItemKind.Library;


    public override Task Execute(CancellationToken token)
    {
      // A null item, or one that does not hold a library, completes at once without doing
      // anything.
      if (m_item?.TryGet(out ILanguageLibrary library) ?? false)
      {
        return Execute(library, token);
      }
      return Task.CompletedTask;
    }

    public override Task Execute(CommandArgs<IProjectItem> args, CancellationToken token)
    {
      if (args.Argument.TryGet(out ILanguageLibrary library))
      {
        return Execute(library, token);
      }
      return Task.CompletedTask;
    }


    protected virtual async Task Execute
    (ILanguageLibrary library, CancellationToken token)
    {
      try
      {
        await m_editor.Explorer.Open(library.Base);
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error exploring project library | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
