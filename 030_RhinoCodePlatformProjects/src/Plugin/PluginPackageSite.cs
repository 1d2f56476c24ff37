namespace RhinoCodePlatform.Projects.Plugin
{
  /// <summary>
  /// Indicates where content is placed in a plugin package.
  /// </summary>
  public enum PluginPackageSite
  {
    /// <summary>
    /// The base folder of the package.
    /// </summary>
    Base,

    /// <summary>
    /// The libraries folder of the package.
    /// </summary>
    Libraries,

    /// <summary>
    /// The shared folder of the package.
    /// </summary>
    Shared
  }
}
