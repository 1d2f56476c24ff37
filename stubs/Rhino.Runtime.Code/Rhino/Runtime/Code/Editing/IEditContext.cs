// Stand-in for the host scripting core (Rhino.Runtime.Code): the editing of one code in an editor control.

namespace Rhino.Runtime.Code.Editing;

public interface IEditContext
{
}
