namespace Grasshopper2.Framework
{
  /// <summary>
  /// Defines distinct types of failure during the loading of plugins.
  /// </summary>
  public enum FailureKind
  {
    /// <summary>
    /// Unknown failure has occurred, this should not normally occur.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Plugin was not yet scoped. Failures can only lie in the scoped plugins. Scoping takes place at the very start of a session.
    /// </summary>
    NotYetScoped = 1,

    /// <summary>
    /// Plugin was already loaded. If you are loading a plugin yourself, you should ensure you are not loading the same plugin twice.
    /// </summary>
    AlreadyLoaded = 2,

    /// <summary>
    /// Plugin already failed. Scoped plugins may not be loaded repeatedly, once their <see cref="FailureReport"/> has been established.
    /// </summary>
    AlreadyFailed = 3,

    /// <summary>
    /// Plugin has a scoped file, but the file was removed since the scoping phase.
    /// </summary>
    MissingFile = 4,

    /// <summary>
    /// Plugin file cannot be opened for reading.
    /// </summary>
    NoFileAccess = 5,

    /// <summary>
    /// Plugin assembly could not be opened, because the assembly name is null. This should not normally occur.
    /// </summary>
    AssemblyNull = 6,

    /// <summary>
    /// Plugin assembly could not be loaded fully, because a reflection-only load was used instead. This generally should not occur.
    /// </summary>
    AssemblyReflectionOnly = 7,

    /// <summary>
    /// Plugin assembly is missing a manifest file. This generally should not occur.
    /// </summary>
    MissingAssemblyManifest = 8,

    /// <summary>
    /// Plugin assembly is missing plugin information metadata.
    /// </summary>
    MissingPluginInfo = 9,

    /// <summary>
    /// Plugin assembly is missing plugin export metadata.
    /// </summary>
    NotAGrasshopperPlugin = 10,

    /// <summary>
    /// Plugin could not provide plugin information to the loader. This generally should not occur.
    /// </summary>
    ExceptedPluginInfo = 11,

    /// <summary>
    /// Plugin could not export any types to the loader. This generally should not occur.
    /// </summary>
    ExceptedTypeHarvest = 12,

    /// <summary>
    /// Plugin has explicitly announced itself with the same id as another plugin, which is already loaded.
    /// </summary>
    ConflictingPluginId = 13,

    /// <summary>
    /// Plugin expects a Grasshopper version that is newer than the active environment version.
    /// </summary>
    VersioningMismatch = 14,

    /// <summary>
    /// Plugin has trial or explicit licensing and its license has expired.
    /// </summary>
    ExpiredLicense = 15,
    /// <summary>
    /// Plugin was already scoped, so it cannot be scoped again.
    /// </summary>
    AlreadyScoped = 16,
    /// <summary>
    /// Plugin was built for a .NET runtime that the host is not running.
    /// </summary>
    WrongRuntime = 17,
    /// <summary>
    /// Plugin crashed while completing its loading process.
    /// </summary>
    LoadAborted = 18,
    /// <summary>
    /// No failure: the plugin loaded, or is compliant.
    /// </summary>
    None = 19
  }
}
