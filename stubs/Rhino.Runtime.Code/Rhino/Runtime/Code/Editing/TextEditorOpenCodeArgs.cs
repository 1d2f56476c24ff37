// Stand-in for the host scripting core (Rhino.Runtime.Code): a request of a text editor to open a code.

namespace Rhino.Runtime.Code.Editing;

public class TextEditorOpenCodeArgs : EventArgs
{
}
