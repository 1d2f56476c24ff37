// Stand-in for the host scripting core (Rhino.Runtime.Code): a group of runs that share a context. A code begins it
// (Code.RunWith) and disposing it ends it on that code.

namespace Rhino.Runtime.Code.Execution;

public class RunGroup : IDisposable
{
  Code m_code;

  public RunGroup(bool hasContext, bool isTracing)
  {
    HasContext = hasContext;
    IsTracing = isTracing;
  }

  /// <summary>A group for runs of <paramref name="code"/> (the node editors' run groups derive from these).</summary>
  public RunGroup(Code code) : this(false, false) { }

  /// <summary>A group for runs of <paramref name="code"/> that share <paramref name="context"/>.</summary>
  public RunGroup(Code code, RunContext context) : this(true, false) { }

  public bool HasContext { get; }
  public bool IsTracing { get; }

  /// <summary>Begun on <paramref name="code"/> (its BeginRunGroup); Dispose ends it there.</summary>
  internal void Begin(Code code)
  {
    m_code = code;
    code.BeginGroup(this);
  }

  /// <summary>Ends the group on the code that began it (its EndRunGroup); nothing once ended.</summary>
  public void Dispose()
  {
    var code = m_code;
    m_code = null;
    code?.EndGroup(this);
  }
}
