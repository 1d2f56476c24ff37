// Stand-in for the host scripting core (Rhino.Runtime.Code): CompileCache<T>, the result of a build kept for reuse while the code is unchanged.

namespace Rhino.Runtime.Code.Execution;

public abstract class CompileCache<T> : IDisposable
{
  readonly Code m_code;
  readonly string m_text;
  readonly TargetFramework m_framework;
  readonly BuildKind m_buildKind;

  protected CompileCache(Code code, T cachedObject, TargetFramework framework, BuildKind buildKind)
  {
    m_code = code;
    m_text = code.Text;
    m_framework = framework;
    m_buildKind = buildKind;
    CachedObject = cachedObject;
  }

  public T CachedObject { get; private set; }

  /// <summary>True while the cache was built from this code and its text has not changed.</summary>
  public virtual bool IsValid(Code code)
    => ReferenceEquals(code, m_code) && string.Equals((string)code.Text, m_text, StringComparison.Ordinal);

  public virtual bool IsValid(Code code, TargetFramework framework, BuildContext context)
    => IsValid(code) && Equals(framework, m_framework) && (context is null || context.BuildKind == m_buildKind);

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (disposing) CachedObject = default;
  }
}
