using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Testing;

/// <summary>
/// A library of the tests (codes named "test_...") a storage site holds.
/// </summary>
public interface IStoredTestsLibrary : IStorageSiteLibrary<StoredTestShelf, StoredTestGroup, StoredTest>
{
  /// <summary>Tells and makes the names of test files.</summary>
  StoredTestFinder Finder { get; }
}
