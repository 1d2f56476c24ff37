using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Testing;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Provides a test aspect that includes a result filter.
  /// </summary>
  public class TestsFilterAspect : SiteFiltersAspect<ITestsAspect>,
    ITestsFiltersAspect
  {
    #region Properties

    /// <inheritdoc />
    public override bool IsFiltering => base.IsFiltering ||
      HasResultFilter;

    /// <inheritdoc />
    public bool HasResultFilter => m_kind != null;

    /// <inheritdoc />
    public TestsFilterKind? Kind
    {
      get => m_kind;
      set
      {
        if (m_kind == value)
          return;

        // Setting the same value returns early, so no change notifications are raised.
        m_kind = value;

        OnPropertyChanged(nameof(Kind));
        // IsFiltering and HasResultFilter both derive from the kind, so bindings on them are told
        // to refresh too.
        OnPropertyChanged(nameof(IsFiltering));
        OnPropertyChanged(nameof(HasResultFilter));
      }
    }

    #endregion

    #region Data
    protected TestsFilterKind? m_kind;
    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="TestsFilterAspect"/>
    /// class.
    /// </summary>
    /// <param name="testsAspect">
    /// The aspect being filtered.
    /// </param>
    public TestsFilterAspect(ITestsAspect testsAspect)
      : base(testsAspect, EnumerateProjectKind.Exclude) { }

    #endregion

    #region Methods

    /// <inheritdoc />
    public override IEnumerable<ILibraryPath> Filter(
      IEnumerable<ILibraryPath> paths)
    {
      // With a result filter active, a folder path is kept only if its shelf still has a matching
      // subfolder or test somewhere below it.
      if (m_kind != null)
      {
        var library = m_aspect.Library;
        var orderedPaths = paths.OrderBy(
          p => p,
          new LibraryPathComparer());
        foreach (var path in orderedPaths)
        {
          var shelf = library.Traverse(path);
          // Recursive call: each nested shelf is filtered the same way, so the whole subtree is
          // walked once per path.
          var shelfPaths = Filter(shelf.GetPaths())
            .ToArray();
          var codes = Filter(shelf.GetCodes())
            .ToArray();
          if (shelfPaths.Length > 0 || codes.Length > 0)
            yield return path;
        }
      }
      else
      {
        foreach (var path in base.Filter(paths))
          yield return path;
      }

      // Without a result filter the path filtering is left entirely to the base class.
      yield break;
    }

    /// <inheritdoc />
    public override IEnumerable<ICode> Filter(IEnumerable<ICode> codes)
    {
      var filter = m_kind.GetValueOrDefault();
      // With a result filter, only StoredTest items can pass, so other code kinds are dropped from
      // the output.
      var orderedCodes = m_kind != null
        ? base.Filter(codes)
          .OfType<StoredTest>()
          .Where(t => PassesResultFilter(t, filter))
        : base.Filter(codes);

      // Results are always sorted by title, whether or not a result filter is set.
      return orderedCodes.OrderBy(c => c.Title);
    }

    /// <inheritdoc />
    public override void Reset()
    {
      // Clearing the kind first raises its notifications before the base clears the site filters.
      Kind = default;
      base.Reset();
    }

    /// <summary>
    /// Determines if the specified test result passes the filter kind
    /// </summary>
    /// <param name="test">
    /// The test to filter.
    /// </param>
    /// <param name="filter">
    /// The kind of test filter to pass.
    /// </param>
    /// <returns>
    /// True if the test passes the filter, false otherwise.
    /// </returns>
    protected bool PassesResultFilter(StoredTest test,
      TestsFilterKind filter)
    {
      if (m_aspect.TryGetResult(test, out var result))
      {
        if (TestsFilterKind.Passed == filter)
          return result.Success;

        if (TestsFilterKind.Failed == filter)
          return result.Failure;

        if (TestsFilterKind.UnTested == filter)
          return result.Skipped;
      }

      // A test with no recorded result counts as untested, so it passes only the UnTested filter.
      return TestsFilterKind.UnTested == filter;
    }

    #endregion
  }
}
