namespace Grasshopper2.Framework
{
  /// <summary>
  /// Flags enum, so one filter may combine the core, fringe and custom assembly kinds.
  /// </summary>
  [Flags]
  public enum PluginKind
  {
    None = 0,

    /// <summary>
    /// Represents the main Grasshopper.Kernel.dll.
    /// </summary>
    CoreAssembly = 0x001,

    /// <summary>
    /// Represents all other Grasshopper assemblies that ships with the installer.
    /// </summary>
    FringeAssembly = 0x002,

    /// <summary>
    /// Represents a third-party plugin or library.
    /// </summary>
    CustomAssembly = 0x004
  }
}
