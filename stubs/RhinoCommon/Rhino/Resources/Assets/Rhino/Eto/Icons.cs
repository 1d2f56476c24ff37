// Stand-in for the host SDK: Rhino.Resources.Assets.Rhino.Eto.Icons, the host's icon images. The host's
// image resources are not part of the stand-in: no icon is found.
using Eto.Drawing;

namespace Rhino.Resources.Assets.Rhino.Eto
{
  public static class Icons
  {
    public static Icon TryGet(string resourceId, Size size) => null;
    public static Icon TryGet(string resourceId, Size size, bool dark) => null;
  }
}
