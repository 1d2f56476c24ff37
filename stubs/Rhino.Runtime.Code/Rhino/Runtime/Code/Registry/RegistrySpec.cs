// Stand-in for the host scripting core (Rhino.Runtime.Code): the spec of a registry entry (id and version).

namespace Rhino.Runtime.Code.Registry;

public class RegistrySpec
{
}
