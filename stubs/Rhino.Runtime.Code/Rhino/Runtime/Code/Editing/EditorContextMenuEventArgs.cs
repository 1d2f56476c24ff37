// Stand-in for the host scripting core (Rhino.Runtime.Code): an edit context's request for its context menu.
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editing;

public class EditorContextMenuEventArgs : TextEditorMenuArgs
{
  public EditorContextMenuEventArgs(TextRange range, double x, double y) : base(range, x, y) { }
}
