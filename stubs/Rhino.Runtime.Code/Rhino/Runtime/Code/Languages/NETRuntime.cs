// Stand-in for the host scripting core (Rhino.Runtime.Code): base of the .NET language runtimes.

namespace Rhino.Runtime.Code.Languages;

public abstract class NETRuntime : Runtime
{
}
