// Stand-in for the host scripting core (Rhino.Runtime.Code): what kind of code raised a platform error.

namespace Rhino.Runtime.Code.Platform;

public enum PlatformErrorSource
{
  None,
  Script,
  Display,
}
