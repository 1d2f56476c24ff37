// Stand-in for the host scripting core (Rhino.Runtime.Code): a value the debugger shows.

namespace Rhino.Runtime.Code.Execution.Debugging;

public interface IValueItem
{
}
