using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Models;

/// <summary>
/// The tests of a storage site library whose folders and codes can be changed; the changes are
/// made in the underlying library.
/// </summary>
public class StoredTestsLibraryMutable : StoredTestsLibrary, IStorageSiteLibraryMutable
{
  protected readonly IStorageSiteLibraryMutable m_mutable;

  public StoredTestsLibraryMutable(IStorageSiteLibraryMutable library) : base(library)
  {
    m_mutable = library;
  }

  /// <inheritdoc/>
  public bool IsReadOnly => m_mutable.IsReadOnly;

  /// <inheritdoc/>
  public void Make(Uri uri) => m_mutable.Make(uri);

  /// <inheritdoc/>
  public IStorage Load(Uri uri) => m_mutable.Load(uri);

  /// <inheritdoc/>
  public void Move(Uri uri, Uri newUri) => m_mutable.Move(uri, newUri);

  /// <inheritdoc/>
  public void Remove(Uri uri) => m_mutable.Remove(uri);
}
