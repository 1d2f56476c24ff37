// Stand-in for the host scripting core (Rhino.Runtime.Code): a text editor control of a code.

namespace Rhino.Runtime.Code.Editing;

public interface ITextEditor
{
}
