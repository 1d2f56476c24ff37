// Stand-in for the host scripting core (Rhino.Runtime.Code): a request of a text editor to open a code (e.g. a link in the text), with the template of the code to open.

namespace Rhino.Runtime.Code.Editing;

public class TextEditorOpenCodeArgs : EventArgs
{
  public TextEditorOpenCodeArgs(ICode template) { Template = template; }

  public ICode Template { get; }
}
