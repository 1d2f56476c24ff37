/*
 * Builds commands that act on a library item, and both variants treat every item as executable.
 * The URI variant turns the item into a URI and passes it to the subclass's Execute(Uri, token).
 * When no URI can be found it finishes without doing any work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class LibraryItemCommand<TEditor, TAspect> : EditorItemCommand<TEditor, ILibraryItem>
    where TEditor : IEditor
    where TAspect : ILibraryAspect
  {
    protected abstract TAspect GetLibraryAspect (TEditor editor);

    protected LibraryItemCommand () { }
    protected LibraryItemCommand (TEditor editor, ILibraryItem item) : base(editor, item) { }

    public override bool CanExecuteWith (ILibraryItem item) => true;
  }

  public abstract class LibraryItemUriCommand<TEditor, TAspect> : LibraryItemCommand<TEditor, TAspect>
    where TEditor : IEditor
    where TAspect : ISiteAspect
  {
    protected abstract Task Execute (Uri uri, CancellationToken p1);

    public LibraryItemUriCommand () => CanExecute = true;

    public LibraryItemUriCommand (TEditor editor, ILibraryItem item) : base(editor, item) =>
      CanExecute = true;

    /// <summary>
    /// Uses only the item bound at construction; if it yields no URI, an already completed task is
    /// returned.
    /// </summary>
    public override Task Execute (CancellationToken token) =>
      TryGetUri(m_item, out Uri? uri) ? Execute(uri, token) : Task.CompletedTask;

    /// <summary>
    /// This uses args.Argument, falling back to the bound m_item.
    /// </summary>
    public override Task Execute (CommandArgs<ILibraryItem> args, CancellationToken token) =>
      TryGetUri(args.Argument ?? m_item, out Uri? uri) ? Execute(uri, token) : Task.CompletedTask;

    /// <summary>
    /// A library path is tried first and made absolute against the aspect's library; otherwise,
    /// code that has a URI gives that URI. A null item, or one with neither, yields false.
    /// </summary>
    protected bool TryGetUri (ILibraryItem item, out Uri? uri) {
      uri = null;
      if (item is not null && item.TryGet(out ILibraryPath? path)) {
        TAspect aspect = GetLibraryAspect(m_editor);
        uri = path.ToAbsolute(aspect.Library);
        return true;
      }
      if (item is not null && item.TryGet(out ICode? code)) {
        if (code.HasUri()) {
          uri = code.Uri;
          return true;
        }
      }
      return false;
    }
  }
}
