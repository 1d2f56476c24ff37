// Stand-in for the host scripting core (Rhino.Runtime.Code): the options of a code editor (white space, line numbers, completion...).

namespace Rhino.Runtime.Code.Editing;

public class EditorOptions
{
}
