// Stand-in for the host scripting core (Rhino.Runtime.Code): what a platform allows.

namespace Rhino.Runtime.Code.Platform;

public sealed class PlatformOptions
{
  public bool CanAccessInternet { get; set; }
}
