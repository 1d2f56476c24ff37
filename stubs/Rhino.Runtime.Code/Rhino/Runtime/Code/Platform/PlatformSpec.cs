// Stand-in for the host scripting core (Rhino.Runtime.Code): which platform a thing is meant for.

namespace Rhino.Runtime.Code.Platform;

public class PlatformSpec
{
  public static PlatformSpec Any { get; } = new PlatformSpec();
}
