// Stand-in for the host scripting core (Rhino.Runtime.Code): the events a code raises when its title, storage, debugger, profiler or environment is set, and their arguments.
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;

namespace Rhino.Runtime.Code;

public abstract partial class Code
{
  public sealed class TitleSetEventArgs : EventArgs
  {
    public TitleSetEventArgs(string previous) { Previous = previous; }
    public string Previous { get; }
  }

  public sealed class TextChangedArgs : EventArgs
  {
    public static TextChangedArgs Empty { get; } = new TextChangedArgs();
  }

  public sealed class TextReadOnlySetEventArgs : EventArgs
  {
    public TextReadOnlySetEventArgs(bool isReadOnly) { IsReadOnly = isReadOnly; }
    public bool IsReadOnly { get; }
  }

  public sealed class DebugControlsSetEventArgs : EventArgs
  {
    public DebugControlsSetEventArgs(IDebugControls previous) { Previous = previous; }
    public IDebugControls Previous { get; }
  }

  public sealed class ProfilerSetEventArgs : EventArgs
  {
    public ProfilerSetEventArgs(IProfiler previous) { Previous = previous; }
    public IProfiler Previous { get; }
  }

  public sealed class EnvironSetEventArgs : EventArgs
  {
    public EnvironSetEventArgs(IEnviron previous) { Previous = previous; }
    public IEnviron Previous { get; }
  }

  public event Action<Code, TitleSetEventArgs> TitleSet;
  public event Action<Code, CodeStorageSetEventArgs> StorageSet;
  public event Action<Code, DebugControlsSetEventArgs> DebugControlsSet;
  public event Action<Code, ProfilerSetEventArgs> ProfilerSet;
  public event Action<Code, EnvironSetEventArgs> EnvironSet;
}
