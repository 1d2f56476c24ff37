// Stand-in for the host scripting core (Rhino.Runtime.Code): options of a package query.

namespace Rhino.Runtime.Code.Environments;

public class EnvironQueryOptions
{
}
