// Stand-in for the host scripting core (Rhino.Runtime.Code): a request of a code editor to open a code (e.g. a link in the text), with the template of the code to open.

namespace Rhino.Runtime.Code.Text;

public class EditorContextOpenCodeArgs : EventArgs
{
  public EditorContextOpenCodeArgs(ICode template) { Template = template; }

  public ICode Template { get; }
}
