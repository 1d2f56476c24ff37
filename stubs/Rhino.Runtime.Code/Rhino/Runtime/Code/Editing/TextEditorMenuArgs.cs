// Stand-in for the host scripting core (Rhino.Runtime.Code): a request of a text editor for its context menu, with the
// text range it was asked over and where (in the control).
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editing;

public class TextEditorMenuArgs : EventArgs
{
  public TextEditorMenuArgs(TextRange range) : this(range, 0, 0) { }

  public TextEditorMenuArgs(TextRange range, double x, double y)
  {
    Range = range;
    X = x;
    Y = y;
  }

  public TextRange Range { get; }
  public double X { get; }
  public double Y { get; }
}
