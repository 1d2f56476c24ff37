// Stand-in for the host scripting core (Rhino.Runtime.Code): a storage filter by file extensions.

namespace Rhino.Runtime.Code.Storage;

public interface IStorageExtensionFilter : IStorageFilter
{
  string[] Extensions { get; }
}
