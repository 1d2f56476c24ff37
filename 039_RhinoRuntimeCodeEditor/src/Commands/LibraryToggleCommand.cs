/*
 * Base for library toggle commands; it passes false to the toggle base and leaves the library
 * aspect to the subclass.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class LibraryToggleCommand<TEditor, TAspect> : EditorToggleCommand<TEditor>
    where TEditor : IEditor
    where TAspect : ILibraryAspect
  {
    protected LibraryToggleCommand () : base(false) { }
    protected abstract TAspect GetSiteLibraryAspect (TEditor editor);
  }
}
