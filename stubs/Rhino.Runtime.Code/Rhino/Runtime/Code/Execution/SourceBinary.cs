// Stand-in for the host scripting core (Rhino.Runtime.Code): a compiled binary of a code.

namespace Rhino.Runtime.Code.Execution;

public sealed class SourceBinary
{
  public SourceBinary(string title, byte[] data, TargetFramework targetFramework = null)
  {
    Title = title;
    Data = data;
    TargetFramework = targetFramework;
  }

  public string Title { get; }
  public byte[] Data { get; }
  public TargetFramework TargetFramework { get; }
}
