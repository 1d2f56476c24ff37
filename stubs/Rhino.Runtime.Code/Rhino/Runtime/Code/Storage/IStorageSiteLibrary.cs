// Stand-in for the host scripting core (Rhino.Runtime.Code): a library a storage site holds.

namespace Rhino.Runtime.Code.Storage;

public interface IStorageSiteLibrary : ILibrary
{
  /// <summary>Lists hidden folders and files too.</summary>
  bool EnumerateHidden { get; set; }
}
