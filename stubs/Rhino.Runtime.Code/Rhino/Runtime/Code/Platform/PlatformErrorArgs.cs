// Stand-in for the host scripting core (Rhino.Runtime.Code): an error a platform reports.

namespace Rhino.Runtime.Code.Platform;

public class PlatformErrorArgs : EventArgs
{
}
