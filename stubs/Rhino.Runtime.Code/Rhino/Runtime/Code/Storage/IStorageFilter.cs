// Stand-in for the host scripting core (Rhino.Runtime.Code): a filter of the storage entries a prompt offers (e.g. a file extension).

namespace Rhino.Runtime.Code.Storage;

public interface IStorageFilter
{
}
