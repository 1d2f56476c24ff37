// Stand-in for the host SDK: Rhino.UI.DrawingUtilities, drawing helpers of the host.
using System.Drawing;
using System.Reflection;

namespace Rhino.UI
{
  public static class DrawingUtilities
  {
    /// <summary>The image embedded under the resource name in the assembly (the calling one when null); null when there is none.</summary>
    public static Image ImageFromResource(string resourceName, Assembly assembly)
    {
      assembly = assembly ?? Assembly.GetCallingAssembly();
      using (var stream = assembly.GetManifestResourceStream(resourceName))
        return stream == null ? null : new Bitmap(Image.FromStream(stream));
    }
  }
}
