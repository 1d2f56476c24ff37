/*
 * Loads embedded PNG images by name from this assembly's manifest resources.
 */
namespace RhinoWindows.Properties
{
  /// <summary>
  /// The assembly's images, embedded as RhinoWindows.Resources.&lt;name&gt;.png.
  /// </summary>
  internal static class Resources
  {
    /// <summary>
    /// Every call opens the stream anew and returns a new Bitmap for the caller to dispose.
    /// </summary>
    static System.Drawing.Bitmap Image(string name) =>
      new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("RhinoWindows.Resources." + name + ".png"));

    internal static System.Drawing.Bitmap nvidia_quardo_logo => Image("nvidia_quardo_logo");
  }
}
