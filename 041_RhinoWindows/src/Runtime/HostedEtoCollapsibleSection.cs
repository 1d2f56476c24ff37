namespace RhinoWindows.Runtime
{
  /// <summary>
  /// Eto collapsible sections hosted in the native core's section holders.
  /// </summary>
  static class HostedEtoCollapsibleSection
  {
    /// <summary>
    /// Gives the native core its hooks for hosted Eto sections. The core's side of these hooks is
    /// not in the repository, so none is set here.
    /// </summary>
    public static void SetCppHooks()
    {
    }
  }
}
