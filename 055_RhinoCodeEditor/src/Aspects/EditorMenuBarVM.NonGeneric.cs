/*
 * An editor aspect whose Bind hook does nothing unless a subclass overrides it.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects
{
  public class EditorMenuBarVM : Aspect
  {
    public EditorMenuBarVM() : base() { }

    public virtual void Bind(EditorVM editor) { }
  }
}
