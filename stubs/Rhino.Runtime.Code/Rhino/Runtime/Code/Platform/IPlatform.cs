// Stand-in for the host scripting core (Rhino.Runtime.Code): a host program the scripting core runs in.

namespace Rhino.Runtime.Code.Platform;

public interface IPlatform
{
  PlatformIdentity Id { get; }
  IPlatformDocument ActiveDocument { get; }

  /// <summary>Raised when the host is idle.</summary>
  event Action<IPlatform> Idle;
}
