// Stand-in for the host scripting core (Rhino.Runtime.Code): an error a platform reports.

namespace Rhino.Runtime.Code.Platform;

public class PlatformErrorArgs : EventArgs
{
  public PlatformErrorArgs(string reporter, PlatformErrorSource source, Exception exception)
  {
    Reporter = reporter;
    Source = source;
    Exception = exception;
  }

  /// <summary>Name of the host component that reported the error.</summary>
  public string Reporter { get; }

  /// <summary>What kind of code raised the error.</summary>
  public PlatformErrorSource Source { get; }

  public Exception Exception { get; }
}
