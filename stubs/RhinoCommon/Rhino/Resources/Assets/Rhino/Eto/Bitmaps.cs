// Stand-in for the host SDK: Rhino.Resources.Assets.Rhino.Eto.Bitmaps, the host's bitmap images. The host's
// image resources are not part of the stand-in: no bitmap is found.
using Eto.Drawing;

namespace Rhino.Resources.Assets.Rhino.Eto
{
  public static class Bitmaps
  {
    public static Bitmap TryGet(string resourceId, Size size, bool dark) => null;
  }
}
