// Stand-in for the host scripting core (Rhino.Runtime.Code): the tracers of the codes being traced, by code id.

namespace Rhino.Runtime.Code.Execution;

public sealed class TracerTrackerByCodeId
{
  readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, (Code Code, IExecTracer Tracer)> m_tracked =
    new System.Collections.Concurrent.ConcurrentDictionary<Guid, (Code, IExecTracer)>();

  public void BeginTrack(Code code, IExecTracer tracer) => m_tracked[code.Id] = (code, tracer);

  public void EndTrack(Code code) => m_tracked.TryRemove(code.Id, out _);

  public bool TryGetTracer(Guid id, out IExecTracer tracer)
  {
    tracer = m_tracked.TryGetValue(id, out var t) ? t.Tracer : null;
    return tracer is not null;
  }

  public bool TryGetCode(Guid id, out Code code)
  {
    code = m_tracked.TryGetValue(id, out var t) ? t.Code : null;
    return code is not null;
  }
}
