// Stand-in for the host scripting core (Rhino.Runtime.Code): what a code's text specifies for its runs (search paths, options, async).

namespace Rhino.Runtime.Code.Statements;

public sealed class ExecSpecifierResult
{
  public static ExecSpecifierResult NotSpecified { get; } = new ExecSpecifierResult(null, null, null);

  readonly string[] m_searchPaths;
  readonly ReadOnlyContextOptions m_options;
  readonly bool? m_async;

  public ExecSpecifierResult(IEnumerable<string> searchPaths, ReadOnlyContextOptions options, bool? isAsync)
  {
    m_searchPaths = searchPaths?.ToArray();
    m_options = options;
    m_async = isAsync;
  }

  public bool TryGetSearchPaths(out IEnumerable<string> paths)
  {
    paths = m_searchPaths;
    return m_searchPaths is not null;
  }

  public bool TryGetContextOptions(out ReadOnlyContextOptions options)
  {
    options = m_options;
    return m_options is not null;
  }

  public bool GetAsyncOrDefault(bool defaultValue) => m_async ?? defaultValue;

  /// <summary>The package environ the text asks for (the stand-in reads none from the text).</summary>
  public string GetEnvironIdOrDefault(string defaultValue) => defaultValue;

  /// <summary>Whether the text asks for an async run (false when it does not say).</summary>
  public bool GetAsyncOrDefault() => GetAsyncOrDefault(false);
}
