/*
 * Declares two abstract bases for library commands: one takes no parent argument, and the other
 * takes one and also maps the aspect to its library.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class LibraryCommand<TEditor, TAspect> : EditorCommand<TEditor>
    where TEditor : IEditor 
    where TAspect : ILibraryAspect
  {
    protected abstract TAspect GetLibraryAspect (TEditor editor);

    protected LibraryCommand () { }
  }

  public abstract class LibraryCommand<TEditor, TParent, TAspect> : EditorCommand<TEditor, TParent>
    where TEditor : IEditor
    where TAspect : ILibraryAspect
  {
    protected abstract TAspect GetLibraryAspect (TEditor editor);
    protected abstract ILibrary GetLibrary (TAspect aspect);

    protected LibraryCommand () { }
  }
}
