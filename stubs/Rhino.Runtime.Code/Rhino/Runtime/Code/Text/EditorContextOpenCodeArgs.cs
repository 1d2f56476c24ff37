// Stand-in for the host scripting core (Rhino.Runtime.Code): a request of a code editor to open a code.

namespace Rhino.Runtime.Code.Text;

public class EditorContextOpenCodeArgs : EventArgs
{
}
