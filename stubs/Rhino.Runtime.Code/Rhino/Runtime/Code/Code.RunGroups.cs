// Stand-in for the host scripting core (Rhino.Runtime.Code): runs of a code grouped under one scope (the node editors'
// script components run each solution inside a group); no debugger or profiler engine runs in the stand-in, so debug
// and profiled runs are plain runs.
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;

namespace Rhino.Runtime.Code;

public abstract partial class Code
{
  /// <summary>Begins <paramref name="group"/> on this code for runs of <paramref name="contextId"/>; disposing it ends it.</summary>
  public TGroup RunWith<TGroup>(TGroup group, ContextIdentity contextId) where TGroup : RunGroup
  {
    ContextTracker.CurrentContextId = contextId;
    group.Begin(this);
    return group;
  }

  /// <summary>Begins <paramref name="group"/> on this code for runs with <paramref name="context"/>.</summary>
  public TGroup RunWith<TGroup>(TGroup group, RunContext context) where TGroup : RunGroup => RunWith(group, context.Id);

  public DebugGroup DebugWith(DebugGroup group, ContextIdentity contextId) => RunWith(group, contextId);

  public DebugGroup DebugWith(DebugGroup group, DebugContext context) => RunWith(group, context.Id);

  public ProfileGroup ProfileWith(ProfileGroup group, ContextIdentity contextId) => RunWith(group, contextId);

  public ProfileGroup ProfileWith(ProfileGroup group, ProfileContext context) => RunWith(group, context.Id);

  /// <summary>Runs the code under the profiler; without a profiler engine this is a plain run.</summary>
  public void Profile(ProfileContext context) => Run(context);

  internal void BeginGroup(RunGroup group) => BeginRunGroup(group);

  internal void EndGroup(RunGroup group) => EndRunGroup(group);
}
