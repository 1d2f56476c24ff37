using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Testing;

namespace Rhino.Runtime.Code.Editor.Models
{
  /// <summary>
  /// Describes the result of a test run from the editor UI.
  /// </summary>
  public class StoredTestResult : RunResult
  {
    /// <summary>
    /// An empty result.
    /// </summary>
    public static StoredTestResult Empty { get; } = new StoredTestResult();

    /// <summary>
    /// How long the test took to run.
    /// </summary>
    public TimeSpan Duration { get; } = TimeSpan.Zero;

    /// <summary>
    /// Infrastructure.
    /// </summary>
    protected StoredTestResult() {}

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="result"></param>
    /// <param name="duration"></param>
    public StoredTestResult(RunResult result, TimeSpan duration)
      : base(result)
    {
      this.Duration = duration;
    }

    /// <summary>
    /// Returns a human readable string representation of the duration.
    /// </summary>
    public string GetDuration()
    {
      var builder = new StringBuilder();

      // Whole minutes are truncated from the total, so durations over an hour stay in minutes; 75
      // min 3.2 s gives "75m 3s 200ms".
      if (this.Duration.TotalMinutes >= 1)
      {
        builder.Append((long)this.Duration.TotalMinutes);
        builder.Append("m ");
      }

      // Zero seconds are left out, but milliseconds are always written, so 2 minutes exactly gives
      // "2m 0ms".
      if (this.Duration.Seconds > 0)
      {
        builder.Append(this.Duration.Seconds);
        builder.Append("s ");
      }

      builder.Append(this.Duration.Milliseconds);
      builder.Append("ms");

      return builder.ToString();
    }

    /// <summary>
    /// Returns the logical <b>and</b> of two results.
    /// </summary>
    public static StoredTestResult operator &(StoredTestResult left, StoredTestResult right) => new StoredTestResult((RunResult)left & (RunResult)right, left.Duration + right.Duration);
  }

  /// <summary>
  /// Represents a collection of tests.
  /// </summary>
  public class StoredTestShelf : LibraryShelf<StoredTestGroup, StoredTest> {

    /// <summary>
    /// Creates a new instance using the specified arguments.
    /// </summary>
    /// <param name="path"></param>
    /// <param name="paths"></param>
    /// <param name="codes"></param>
    public StoredTestShelf(StoredTestGroup path, IEnumerable<StoredTestGroup> paths, IEnumerable<StoredTest> codes) : base(path, paths, codes) {}
  }

  /// <summary>
  /// Organizes a collection of tests.
  /// </summary>
  public class StoredTestGroup : LibraryPath
  {
    /// <summary>
    /// Natural name of this group.
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Creates a new instance using the specified arguments.
    /// </summary>
    /// <param name="uri"></param>
    public StoredTestGroup(Uri uri) : base(uri)
    {
      this.Title = uri.GetEndpointTitle();
    }
  }

  /// <summary>
  /// A Script which can evaluate itself to a test result.
  /// </summary>
  public class StoredTest : StorageEntry
  {
    /// <summary>
    /// Infrastructure.
    /// </summary>
    protected readonly StoredTestCase[] m_testCases;

    /// <summary>
    /// Whether or not the test has any test cases.
    /// </summary>
    public bool HasTestCases { get; }

    /// <summary>
    /// The storage path of this test.
    /// </summary>
    public string Description { get; protected set; } = string.Empty;

    /// <summary>
    /// Creates a new test fixture using the specified arguments.
    /// </summary>
    /// <param name="uri"></param>
    public StoredTest(Uri uri) : base(uri)
    {
      this.m_testCases = Array.Empty<StoredTestCase>();
      this.Title = Path.GetFileNameWithoutExtension(this.Title);
      this.Description = this.Uri.ToPath();
      // Without test cases, the test runs as a whole.
      this.HasTestCases = this.m_testCases.Length > 0;
    }

    /// <summary>
    /// Creates a new test fixture using the specified arguments.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="testCases"></param>
    public StoredTest(Uri uri, StoredTestCase[] testCases) : base(uri)
    {
      this.m_testCases = testCases;
      // The title shows the case count, e.g. "test_area (3)". The array is kept by reference, not
      // copied.
      this.Title = $"{Path.GetFileNameWithoutExtension(this.Title)} ({testCases.Length})";
      this.Description = this.Uri.ToPath();
      this.HasTestCases = this.m_testCases.Length > 0;
    }

    /// <summary>
    /// Attempts to execute the test represented by this instance.<para/>
    /// If no test cases are defined, executes directly.
    /// </summary>
    /// <returns></returns>
    public virtual async Task<StoredTestResult> TryRunTestAsync(RunContext context)
    {
      var sw = new Stopwatch();
      sw.Start();

      var code = this.CreateCode();
      // The script's exec specs decide whether it runs asynchronously or synchronously; both paths
      // are timed.
      var result = code.Text.GetExecSpecs().GetAsyncOrDefault()
        ? await code.TryRunGetResultAsync(context)
        : code.TryRunGetResult(context);

      // Elapsed is read before Stop, so the time covers only code creation and the run.
      TimeSpan duration = sw.Elapsed;
      sw.Stop();
      return new StoredTestResult(result, duration);
    }

    /// <summary>
    /// Yields the test cases of this instance, if any exist.
    /// </summary>
    public IEnumerable<StoredTestCase> GetTestCases()
    {
      // Matches HasTestCases: with no case, nothing is yielded and the test runs as a
      // whole.
      if (this.m_testCases.Length > 0)
      {
        foreach (var testCase in this.m_testCases)
        {
          yield return testCase;
        }
      }
      // else -- skip
    }
  }

  /// <summary>
  /// A test case with a StoredTest.
  /// </summary>
  public class StoredTestCase : StoredTest
  {
    /// <summary>
    /// The evaluation context settings.
    /// </summary>
    public TestCase TestCase { get; }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public StoredTestCase(Uri uri, TestCase testCase) : base(uri)
    {
      this.TestCase = testCase;
      // Each case keeps the script's URI and is told apart by the case title, e.g. "test_area
      // (small)".
      this.Title = Path.GetFileNameWithoutExtension(this.Title) + " (" + this.TestCase.Title + ")";
      this.Description = this.Uri.ToPath();
    }

    /// <inheritdoc/>
    public override Task<StoredTestResult> TryRunTestAsync(RunContext context) => base.TryRunTestAsync(context.WithTestCase(this.TestCase));

    #region IEquatable
    /// <inheritdoc/>
    public override bool Equals(ICode other)
    {
      if (base.Equals(other))
      {
        if (other is StoredTestCase custom)
        {
          // Two cases of the same script are equal only when their TestCase values match, null
          // included.
          if (this.TestCase is null)
            return custom.TestCase is null;
          return this.TestCase.Equals(custom.TestCase);
        }
        return true;
      }
      return false;
    }
    #endregion IEquatable
  }

  /// <summary>
  /// Infrastructure.
  /// </summary>
  public class StoredTestsLibrary : StoredLibrary<StoredTestShelf, StoredTestGroup, StoredTest>, IStoredTestsLibrary
  {
    /// <summary>
    /// Creates a new instance using the specified arguments.
    /// </summary>
    /// <param name="site"></param>
    /// <param name="baseUri"></param>
    /// <param name="languageSpec"></param>
    public StoredTestsLibrary(IStorageSite site, Uri baseUri, LanguageSpec languageSpec) : base(site, baseUri, languageSpec) {}

    /// <summary>
    /// Creates a new instance over the specified site library.
    /// </summary>
    public StoredTestsLibrary(IStorageSiteLibrary library) : base(library) {}

    /// <inheritdoc/>
    public StoredTestFinder Finder { get; } = new StoredTestFinder();

    /// <inheritdoc/>
    public override IEnumerable<StoredTestGroup> GetPaths() {
      foreach (var path in this.m_library.GetPaths())
      {
        // The root is always kept, even without a "test_" prefix, so the tree has a top node.
        if (path.IsRoot)
        {
          yield return new StoredTestGroup(path.Uri);
        }
        else if (this.IsTestGroup(path))
        {
          yield return new StoredTestGroup(path.Uri);
        }
        // ...else -- skip
      }
    }

    /// <inheritdoc/>
    public override IEnumerable<StoredTestGroup> GetPaths(StoredTestGroup group) {
      foreach (var path in this.m_library.GetPaths(group))
      {
        if (path.IsRoot)
        {
          yield return new StoredTestGroup(path.Uri);
        }
        else if (this.IsTestGroup(path))
        {
          yield return new StoredTestGroup(path.Uri);
        }
        // ...else -- skip
      }
    }

    /// <inheritdoc/>
    public override IEnumerable<StoredTest> GetCodes() => this.GetTestFixtures(this.m_library.GetCodes());
    
    /// <inheritdoc/>
    public override IEnumerable<StoredTest> GetCodes(StoredTestGroup path) => this.GetTestFixtures(this.m_library.GetCodes(path));

    /// <inheritdoc/>
    public override StoredTestShelf Traverse() => this.CreateShelf(this.m_library.Traverse());

    /// <inheritdoc/>
    public override StoredTestShelf Traverse(StoredTestGroup path) => this.CreateShelf(this.m_library.Traverse(path));

    /// <inheritdoc/>
    public override StoredTestShelf Traverse(ILibraryFilter filter) => this.CreateShelf(this.m_library.Traverse(filter));

    /// <inheritdoc/>
    public override StoredTestShelf Traverse(StoredTestGroup path, ILibraryFilter filter) => this.CreateShelf(this.m_library.Traverse(path, filter));

    /// <inheritdoc/>
    public override StoredTest FindCode(ICode code) => this.m_library.FindCode(code) is { } found ? this.GetTestFixtures(found).FirstOrDefault() : null;

    /// <inheritdoc/>
    public override StoredTest FindCode(Guid id) => this.m_library.FindCode(id) is { } found ? this.GetTestFixtures(found).FirstOrDefault() : null;
    
    /// <summary>
    /// Yields the specified paths with types of <see cref="StoredTestGroup"/>.
    /// </summary>
    protected virtual IEnumerable<StoredTestGroup> GetTestGroups(IEnumerable<ILibraryPath> paths)
    {
      foreach (var path in paths)
      {
        // Unlike GetPaths, the root gets no exception here and is kept only when its title has the
        // prefix.
        if (IsTestGroup(path))
        {
          yield return new StoredTestGroup(path.Uri);
        }
        // else ... skip
      }
    }

    /// <summary>
    /// Yields the specified codes with types of <see cref="StoredTest"/>.
    /// </summary>
    protected virtual IEnumerable<StoredTest> GetTestFixtures(IEnumerable<ICode> codes)
    {
      foreach (var code in codes)
      {
        foreach (var fixture in this.GetTestFixtures(code))
        {
          yield return fixture;
        }
      }
    }

    /// <summary>
    /// Yields the specified codes with types of <see cref="StoredTest"/>.
    /// </summary>
    protected virtual IEnumerable<StoredTest> GetTestFixtures(ICode code)
    {
      if (this.IsTestFixture(code))
      {
        // Each condition must hold before the cases are expanded; any failure gives one plain
        // fixture that still runs as a whole.
        if (code.TryGetLanguage(out var language) && language.Capabilities.CanTest && code.TryGetCode(out var action) && action.HasTestCases)
        {
          yield return new StoredTest(code.Uri, action.GetTestCases().Select(tc => new StoredTestCase(code.Uri, tc)).ToArray());
        }
        else
        {
          yield return new StoredTest(code.Uri);
        }
      }
      // else .. skip
    }

    /// <summary>
    /// Creates a new <see cref="StoredTestShelf"/> from the specified shelf.
    /// </summary>
    protected virtual StoredTestShelf CreateShelf(ILibraryShelf shelf)
    {
      var myPath = new StoredTestGroup(shelf.Path.Uri);
      var myPaths = new List<StoredTestGroup>(this.GetTestGroups(shelf.GetPaths()));
      var myCodes = new List<StoredTest>(this.GetTestFixtures(shelf.GetCodes()));

      return new StoredTestShelf(myPath, myPaths, myCodes);
    }

    /// <summary>
    /// Determines if the path is a <see cref="StoredTestGroup"/>.
    /// </summary>
    protected virtual bool IsTestGroup(ILibraryPath path)
    {
      return path
        .Uri?
        .GetEndpointTitle()?
        .StartsWith("test_", StringComparison.InvariantCultureIgnoreCase) ?? false;
    }

    /// <summary>
    /// Determines if the specified code is a <see cref="StoredTest"/> fixture.
    /// </summary>
    protected virtual bool IsTestFixture(ICode code)
    {
      // A "test_" title prefix, in any letter case, is not enough; the code must also be
      // executable.
      return (code.Title?.StartsWith("test_", StringComparison.InvariantCultureIgnoreCase) ?? false) && code.IsExecutable();
    }
  }
}
