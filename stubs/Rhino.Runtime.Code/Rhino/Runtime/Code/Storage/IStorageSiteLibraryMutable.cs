// Stand-in for the host scripting core (Rhino.Runtime.Code): a storage site library whose folders and codes can be made, moved and removed.

namespace Rhino.Runtime.Code.Storage;

public interface IStorageSiteLibraryMutable : IStorageSiteLibrary
{
  bool IsReadOnly { get; }

  /// <summary>Makes the folder at <paramref name="uri"/>.</summary>
  void Make(Uri uri);

  /// <summary>The storage of the code at <paramref name="uri"/> (made when it does not exist).</summary>
  IStorage Load(Uri uri);

  void Move(Uri uri, Uri newUri);
  void Remove(Uri uri);
}
