/*
 * Turns a code library into a test browser. Folders and code files whose names start with "test_"
 * become test groups and fixtures, and each fixture yields its runnable test cases.
 * StoredTestsLibrary wraps an underlying library and rewraps every path, shelf and lookup from it
 * into these test types. Running a case gives a TestResult with its duration. SetResults stores
 * that result for the case and folds it into every enclosing group, so the browser can show both
 * per-case and per-group outcomes until ClearResults is called.
 */
using System.Diagnostics;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

/// <summary>
/// Holds the outcome of one test run. Equality and hashing look only at the run result, so two
/// results with different contexts or durations compare equal when their run results do.
/// </summary>
sealed class TestResult
{
    /// <summary>
    /// Shared start value for accumulating group results: no context, an empty run result and zero
    /// duration.
    /// </summary>
    public static TestResult Empty { get; } = new();

    readonly RunContext _runContext;
    readonly RunResult _runResult = RunResult.Empty;

    TestResult() { }

    public TestResult(RunContext context, RunResult result, TimeSpan duration)
    {
        _runContext = context;
        _runResult = result;
        Duration = duration;
    }

    public bool Success => _runResult.Success;

    public TimeSpan Duration { get; } = TimeSpan.Zero;

    public bool TryGetException(out ExecuteException exception) => _runResult.TryGetException(out exception);

    public static TestResult operator &(TestResult left, TestResult right) =>
        new(left._runContext, left._runResult & right._runResult, TimeSpan.Zero);

    public static bool operator !=(TestResult left, TestResult right) => !(left == right);

    public static bool operator ==(TestResult left, TestResult right) =>
        left is not null ? left.Equals(right) : right is null;

    public bool Equals(TestResult other)
    {
        if (other is null)
            return false;

        return _runResult == other._runResult;
    }

    public override bool Equals(object obj) => Equals(obj as TestResult);

    public override int GetHashCode() => _runResult.GetHashCode();
}

abstract class StoredTestGroup : LibraryPath
{
    /// <summary>
    /// The title is given explicitly here, while the URI-only constructor below derives it from the
    /// URI's endpoint.
    /// </summary>
    protected StoredTestGroup(LanguageSpec languageSpec, Uri uri, string title) : base(languageSpec, uri) =>
        Title = title;

    protected StoredTestGroup(Uri uri) : base(uri) =>
        Title = uri.GetEndpointTitle();

    public string Title { get; }
}

sealed class StoredTestPath(ILibraryPath path) : StoredTestGroup(path.Uri);

/// <summary>
/// A single code file that passed CheckIsTestFixture and is treated as a group of its test cases.
/// </summary>
sealed class StoredTestFixture(ICode code) : StoredTestGroup(code.LanguageSpec, code.Uri, code.Title)
{
    /// <summary>
    /// Yields exactly one case per fixture, the case that stands for the whole file.
    /// </summary>
    public IEnumerable<StoredTestCase> GetTestCases()
    {
        yield return new StoredTestCase(this);
    }
}

sealed class StoredTestCase : StorageEntry
{
    public StoredTestCase(StoredTestFixture test) : base(test.Uri)
    {
        // Strips the extension from the title the base entry set, so "test_math.py" becomes
        // "test_math".
        Title = Path.GetFileNameWithoutExtension(Title);
        Description = Uri.ToPath();
    }

    public StoredTestCase(StoredTestFixture test, string testCase) : base(test.Uri)
    {
        TestCase = testCase;
        // For example, file "test_math.py" with case "add" gets the title "test_math (add)".
        Title = Path.GetFileNameWithoutExtension(Title) + " (" + TestCase + ")";
        Description = Uri.ToPath();
    }

    public string Description { get; } = string.Empty;
    public string TestCase { get; } = string.Empty;

    public async Task<TestResult> TryRunTestAsync(ContextProgressReporter progressReporter = null)
    {
        // The run writes to its own streams and records no document undo. It rents cached builds,
        // restores packages and does not save the code back.
        var ctx = new RunContext(false, false)
        {
            ExclusiveStreams = true,
            RecordDocumentUndo = false,
            CachePolicy = CachePolicy.Rent,
            RestorePackages = true,
            SaveCode = false,
            ProgressReporter = progressReporter
        };
        
        var code = CreateCode();
        RunResult result;
        var sw = new Stopwatch();
        sw.Start();
        // The code text's exec specs decide whether the run is awaited. When the specs say nothing
        // about async, the synchronous path is taken.
        if (code.Text.GetExecSpecs().GetAsyncOrDefault(false))
            result = await code.TryRunGetResultAsync(ctx);
        else
            result = code.TryRunGetResult(ctx);

        // Elapsed is read before Stop, so the duration covers only the run itself, whichever path
        // was taken.
        var elapsed = sw.Elapsed;
        sw.Stop();
        return new TestResult(ctx, result, elapsed);
    }
}

/// <summary>
/// Adapts the underlying m_library so that browsing shows only test groups, fixtures and cases, and
/// keeps the last results per case and per group.
/// </summary>
sealed class StoredTestsLibrary : StoredLibrary<LibraryShelf<StoredTestGroup, StoredTestCase>, StoredTestGroup, StoredTestCase>
{
    public StoredTestsLibrary(IStorageSite site, Uri baseUri, LanguageSpec languageSpec) : base(site, baseUri,
        languageSpec) { }

    /// <summary>
    /// True once any single case has a result, since group results are only filled in through
    /// SetResults.
    /// </summary>
    public bool HasResults => _caseResultCache.Any();

    /// <summary>
    /// Built lazily by GetPaths and reset by OnLibraryChanged. Until then the same group instances
    /// are returned, which lets them serve as result cache keys.
    /// </summary>
    StoredTestGroup[] _groupsCache;

    readonly Dictionary<StoredTestGroup, TestResult> _groupResultCache = new();
    readonly Dictionary<StoredTestCase, TestResult> _caseResultCache = new();

    public bool TryGetLastResults(StoredTestGroup testGroup, out TestResult cached) =>
        _groupResultCache.TryGetValue(testGroup, out cached);

    public bool TryGetLastResults(StoredTestCase testCase, out TestResult cached) =>
        _caseResultCache.TryGetValue(testCase, out cached);

    /// <summary>
    /// Any earlier result for the case is replaced. The result is then ANDed into each group whose
    /// absolute URI is a base of the case URI, so every ancestor folder is updated, not only the
    /// nearest. A group with no earlier result starts from TestResult.Empty.
    /// </summary>
    public void SetResults(StoredTestCase testCase, TestResult result)
    {
        _caseResultCache[testCase] = result;

        foreach (var testGroup in GetPaths())
        {
            if (testGroup.ToAbsolute(this).IsBaseOf(testCase.Uri))
            {
                var cache = TestResult.Empty;
                if (_groupResultCache.TryGetValue(testGroup, out var cachedResult))
                    cache = cachedResult;
                cache &= result;
                _groupResultCache[testGroup] = cache;
            }
        }
    }

    /// <summary>
    /// Both caches are cleared together, so HasResults is false afterwards.
    /// </summary>
    public void ClearResults()
    {
        _groupResultCache.Clear();
        _caseResultCache.Clear();
    }

    public override IEnumerable<StoredTestGroup> GetPaths() =>
        _groupsCache ??= m_library.GetPaths().Select(p => new StoredTestPath(p)).ToArray();

    public override IEnumerable<StoredTestCase> GetCodes() => GetTestCases(m_library.GetCodes());

    public override IEnumerable<StoredTestCase> GetCodes(StoredTestGroup path) =>
        GetTestCases(m_library.GetCodes(path));

    public override LibraryShelf<StoredTestGroup, StoredTestCase> Traverse() => CreateShelf(m_library.Traverse());

    public override LibraryShelf<StoredTestGroup, StoredTestCase> Traverse(StoredTestGroup path) =>
        path is StoredTestFixture testFixture ? CreateShelf(testFixture) : CreateShelf(m_library.Traverse(path));

    public override LibraryShelf<StoredTestGroup, StoredTestCase> Traverse(ILibraryFilter filter) =>
        CreateShelf(m_library.Traverse(filter));

    public override LibraryShelf<StoredTestGroup, StoredTestCase> Traverse(StoredTestGroup path, ILibraryFilter filter) =>
        path is StoredTestFixture testFixture ? CreateShelf(testFixture) : CreateShelf(m_library.Traverse(path, filter));

    /// <summary>
    /// Gives null when the found code is missing or is not a test fixture, because no cases are
    /// produced to take the first of.
    /// </summary>
    public override StoredTestCase FindCode(ICode code) => GetTestCases(m_library.FindCode(code)).FirstOrDefault();

    public override StoredTestCase FindCode(Guid id) => GetTestCases(m_library.FindCode(id)).FirstOrDefault();

    protected override void OnLibraryChanged()
    {
        // Dropping the group cache makes the next GetPaths reflect the changed library. The result
        // caches are kept.
        _groupsCache = null;
        base.OnLibraryChanged();
    }

    #region static methods

    /// <summary>
    /// Filters one underlying shelf down to test folders and test fixtures. The shelf's own path is
    /// wrapped without any check.
    /// </summary>
    static LibraryShelf<StoredTestGroup, StoredTestCase> CreateShelf(ILibraryShelf shelf)
    {
        var path = new StoredTestPath(shelf.Path);
        var paths = new List<StoredTestGroup>();
        var codes = new List<StoredTestCase>();

        foreach (var p in shelf.GetPaths())
        {
            if (CheckIsTestGroup(p))
            {
                var t = new StoredTestPath(p);
                paths.Add(t);
            }
        }

        foreach (var c in shelf.GetCodes())
        {
            if (CheckIsTestFixture(c))
            {
                var t = new StoredTestFixture(c);
                var tests = t.GetTestCases().ToArray();
                // A fixture with several cases is listed as a group so its cases can be opened
                // beneath it. Otherwise its single case is listed directly. Because GetTestCases
                // yields one case, tests[0] is always present.
                if (tests.Length > 1)
                    paths.Add(t);
                else
                    codes.Add(tests[0]);
            }
        }
        
        return new LibraryShelf<StoredTestGroup, StoredTestCase>(path, paths, codes);
    }

    static LibraryShelf<StoredTestGroup, StoredTestCase> CreateShelf(StoredTestFixture testFixture) =>
        new(testFixture, [], testFixture.GetTestCases());

    /// <summary>
    /// A case-insensitive match, so "Test_Utils" qualifies. A null URI or title yields false.
    /// </summary>
    static bool CheckIsTestGroup(ILibraryPath path) => path.Uri?.GetEndpointTitle()?.StartsWith("test_", StringComparison.InvariantCultureIgnoreCase) ?? false;

    /// <summary>
    /// A fixture needs the "test_" title prefix and a specific language rather than
    /// LanguageSpec.Any. At least one registered language that matches the spec must also be able
    /// to execute code.
    /// </summary>
    static bool CheckIsTestFixture(ICode code) => code.Title?.StartsWith("test_", StringComparison.InvariantCultureIgnoreCase) == true
                                                  && code.LanguageSpec != LanguageSpec.Any
                                                  && RhinoCode.Languages.QueryRegistered().WherePasses(code.LanguageSpec).WhereExecuteCapable().Any();

    /// <summary>
    /// Flattens the cases of every code. Codes that are not fixtures add nothing.
    /// </summary>
    static IEnumerable<StoredTestCase> GetTestCases(IEnumerable<ICode> codes)
    {
        foreach (var code in codes)
        foreach (var i in GetTestCases(code))
            yield return i;
    }

    static IEnumerable<StoredTestCase> GetTestCases(ICode code)
    {
        if (CheckIsTestFixture(code))
        {
            var testFixture = new StoredTestFixture(code);
            foreach (var testCase in testFixture.GetTestCases())
                yield return testCase;
        }
    }

    #endregion
}
