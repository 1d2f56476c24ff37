namespace RhinoWindows.Properties
{
  /// <summary>
  /// The assembly's resources (RhinoWindows.Properties.Resources.resources).
  /// </summary>
  internal static class Resources
  {
    static System.Resources.ResourceManager resourceMan;

    internal static System.Resources.ResourceManager ResourceManager =>
      resourceMan ?? (resourceMan = new System.Resources.ResourceManager("RhinoWindows.Properties.Resources", typeof(Resources).Assembly));

    internal static System.Drawing.Bitmap nvidia_quardo_logo => (System.Drawing.Bitmap)ResourceManager.GetObject("nvidia_quardo_logo");
  }
}
