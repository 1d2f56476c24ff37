// Stand-in for the host SDK: Rhino.Resources.ImageResources, the host's embedded images. The host's image
// resources are not part of the stand-in: no SVG is found for any id.
using System.Reflection;

namespace Rhino.Resources
{
  public static class ImageResources
  {
    public static string SvgFromResourceId(string resourceId, Assembly assembly) => null;
  }
}
