// Stand-in for the host scripting core (Rhino.Runtime.Code): the colours and fonts of a code editor.

namespace Rhino.Runtime.Code.Editing;

public class EditorTheme
{
}
