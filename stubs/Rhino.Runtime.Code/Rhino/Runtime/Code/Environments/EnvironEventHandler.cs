// Stand-in for the host scripting core (Rhino.Runtime.Code): EnvironEventHandler<T>, handler of an environment's events.

namespace Rhino.Runtime.Code.Environments;

public delegate void EnvironEventHandler<T>(IEnviron environ, T args);
