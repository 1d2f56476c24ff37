// Stand-in for the host scripting core (Rhino.Runtime.Code): the editing of one code in a code editor control.

namespace Rhino.Runtime.Code.Editing;

public interface ICodeEditContext : IEditContext
{
}
