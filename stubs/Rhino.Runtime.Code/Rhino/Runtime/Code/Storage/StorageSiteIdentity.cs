// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of a storage site.

namespace Rhino.Runtime.Code.Storage;

public class StorageSiteIdentity
{
}
