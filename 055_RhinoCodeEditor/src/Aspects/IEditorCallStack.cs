/*
 * Extends the call stack aspect with a task lock tip string and an Eto tree of items for the call
 * stack view.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorCallStack
    : ICallStackAspect
  {
    string TaskLockTip { get; }

    /// <summary>
    /// Eto TreeGridItemCollection implements ITreeGridStore, so a TreeGridView can use it as its
    /// data store.
    /// </summary>
    TreeGridItemCollection Tree { get; }
  }
}
