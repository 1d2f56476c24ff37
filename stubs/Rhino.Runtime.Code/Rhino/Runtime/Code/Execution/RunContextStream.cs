// Stand-in for the host scripting core (Rhino.Runtime.Code): a stream that keeps what a run writes (UTF-8 text) for
// whoever reads it afterwards.

namespace Rhino.Runtime.Code.Execution;

public class RunContextStream : MemoryStream
{
  /// <summary>The text written so far.</summary>
  public string GetContents() => Encoding.UTF8.GetString(ToArray());

  /// <summary>Forgets what was written.</summary>
  public void Reset() => SetLength(0);
}
