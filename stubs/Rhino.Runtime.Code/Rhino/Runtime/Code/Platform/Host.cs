// Stand-in for the host scripting core (Rhino.Runtime.Code): a host program the editor runs in (name and version).

namespace Rhino.Runtime.Code.Platform;

public class Host
{
  public static Host None { get; } = new Host();
}
