using System.Text.RegularExpressions;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Storage;

using Yak;

using RhinoCodePlatform.PriviZa.Languages;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.PriviZa.Editor;
using RhinoCodePlatform.PriviZa.Projects;

using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.PriviZa;

/// <summary>
/// Rhino 3D platform.
/// </summary>
public partial class PriviZaPlatform : Platform
{
  #region Reserved
  protected class PriviZaLibrary : PlatformPackage
  {
    readonly bool m_netcore;

    public PriviZaLibrary(string id, Version version, string path, string description, bool netcore) : base(id, new PackageVersion(version), path, description)
    {
      m_netcore = netcore;
    }
 
    public override IEnumerable<string> GetLibraries(TargetFramework framework, TargetArchitecture architecture)
    {
      // A library marked netcore that is compiled against .NET Framework references is swapped for
      // its framework copy, located two directories above the library.
      if (m_netcore && UseNETFrameworkReferences(framework))
      {
        var directory = Path.GetDirectoryName(Path.GetDirectoryName(Location)); // root /path/to/platform/dev/lib
        var preferred = Path.Combine(directory, TargetFramework.LatestNETFramework.GetMoniker()); // /path/to/platform/dev/lib/net48
        // Without a folder named for the latest framework moniker, the file with the same id is
        // looked up in that parent directory itself. If neither exists, no library is returned.
        if (!Directory.Exists(preferred))
          return GetFile(directory); // fallback to /path/to/platform/dev/lib/RhinoCommon.dll or similar
        return GetFile(preferred);
      }
      return base.GetLibraries(framework, architecture);
    }

    /// <summary>
    /// Yields nothing when the file is missing, so callers can get an empty sequence.
    /// </summary>
    protected IEnumerable<string> GetFile(string path)
    {
      var file = Path.Combine(path, Id);
      if (File.Exists(file))
        yield return file;
    }
  }

  IEnumerable<string> LibraryFiles(string name, params IEnumerable<IStorageExtensionFilter> filters)
  {
    // A name that already has an extension is returned unchanged and is not expanded with filter
    // extensions.
    if (Path.HasExtension(name))
    {
      yield return name;
      yield break;
    }

    // The ".dll" candidate always comes first, followed by one candidate per extension of each
    // filter, in filter order.
    yield return $"{name}.dll";
    foreach (var filter in filters)
    foreach (var extension in filter.Extensions)
      yield return $"{name}.{extension}";
  }
  #endregion

  #region Methods
#if OTHER_VERSION // another version, and nothing calls it
  /// <summary>
  /// Gets the search path for assemblies for this platform.
  /// </summary>
  /// <returns>The collection of system-sorted directories that may contain the platform.</returns>
  public static IEnumerable<string> GetCandidatePlatformPaths()
  { 
    var roots = RhinoCode.GetSearchDirectories(RhinoCode.RhinoPlatformFlavor);
    return roots;
  }

  /// <summary>
  /// Gets the search path for plug-ins for this platform.
  /// </summary>
  /// <returns>The collection of system-sorted directories that may contain the platform.</returns>
  public static IEnumerable<string> GetCandidatePluginPaths()
  {
    var filter = RhinoCode.LanguagePathFilter(RhinoCode.Language);
    var rooted = RhinoCode.GetPluginDirectories().Select(d => Path.Combine(d, filter));
    var roots = RhinoCode.GetSearchDirectories(rooted, !FlagUtils.HasFlag(RhinoCode.RhinoFlavor, RhinoFlavor.Administrator));
    return roots;
  }

  /// <inheritdoc cref="Platform.GetPackages"/>
  public override IEnumerable<PlatformPackage> GetPackages()
  {
    var collected = new HashSet<string>();

    var platformPaths = GetCandidatePlatformPaths().ToArray();
    foreach (var package in GetPackages(platformPaths, collected, recursive: false))
      yield return package;

    // Plug-in directories that are also platform directories are dropped here, so the same folder
    // is not scanned twice, once flat and once recursively.
    var pluginPaths = GetCandidatePluginPaths().Except(platformPaths).ToArray();
    foreach (var package in GetPackages(pluginPaths, collected, recursive: true))
      yield return package;
  }
#endif

  protected static IEnumerable<PlatformPackage> GetPackages(IEnumerable<string> paths, ICollection<string> collected, bool recursive)
  {
    var options = new System.IO.EnumerationOptions
    {
      RecurseSubdirectories = recursive,
      AttributesToSkip = FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary
    };

    // Under the default runtime, files in net48 or netfx folders are skipped; under any other
    // runtime, files in netN.0 or netcore folders are skipped.
    var platform = RhinoCode.TargetRuntime == default(TargetRuntime) ? "(net48|netfx)" : @"(net\d\.0|netcore)";
    var rejected = new Regex($@"\{Path.DirectorySeparatorChar}{platform}");

    // Duplicate and missing directories are removed before scanning.
    var roots = paths.ToHashSet().Where(Directory.Exists);
    foreach (var root in roots)
    {
      var files = Directory.GetFiles(root, PlatformPackage.LIBRARY_SEARCH_FILTER, options);
      for (int i = 0; i < files.Length; i++)
      {
        var file = files[i];
        if (rejected.IsMatch(file)) continue;

        var id = Path.GetFileName(file);
        if (collected.Contains(id)) continue;
        // Files whose info cannot be read are skipped and are not recorded, so a later copy with
        // the same name can still be accepted.
        if (!TryGetFileInfo(file, out var version, out var author, out var netcore)) continue;

        // Ids are file names, so only the first file with a given name is kept. Platform paths are
        // scanned before plug-in paths, so a plug-in copy never replaces a host library of the
        // same name.
        collected.Add(id); // preference to Rhino install first
        yield return new PriviZaLibrary(id, version, file, author, netcore);
      }
    }
  }

  /// <summary>
  /// Gets references that are needed to compile a script anywhere in the platform.
  /// </summary>
  /// <param name="framework">The target framework.</param>
  /// <returns>An ordered set of references to be used when compiling.</returns>
  public static IEnumerable<CompileReference> GetCompileReferences(TargetFramework framework)
  {
    var netfx = UseNETFrameworkReferences(framework);
    foreach (var reference in RuntimeSupport.GetCompileReferences(netfx))
      yield return reference;
    foreach (var reference in Grasshopper1.GetGrasshopperReferences(framework))
      yield return reference;
    foreach (var reference in PriviZaProjectServer.GetCompileReferences(netfx))
      yield return reference;
  }
  #endregion

  #region Logic
  static async Task<bool> TryShowErrorInEditor(CodeReference reference, ExecuteException exception)
  {
    // The empty reference points at no document, so there is nothing to open.
    if (reference == CodeReference.Empty) return false;

    await PriviZaScriptEditor.OpenAsync();
    if (!PriviZaScriptEditor.TryGetModel(out var model)) return false;

    try
    {
      // entries need to be added to show in editor
      if (await model.Codes.TryAdd(new StorageEntry(reference.Uri)))
      {
        if (model.Codes.TryFind(reference, out var code))
        {
          var testing = code.Code.Throw(new RunContext(false, false), exception); // update code
          // A null result means the code could not be updated with the exception, and the error is
          // not shown.
          if (testing is null) return false;

          code.ResetResult(RunResult.Errored(ContextIdentity.Empty, default, testing));

          // The editor is opened a second time so that it shows the code whose result was just
          // reset to the error.
          await PriviZaScriptEditor.OpenAsync();
          return true;
        }
      }
      return false;
    }
    catch (Exception e)
    {
      // Failures are logged and reported as false rather than thrown, so a problem while showing
      // the error does not replace the original script error.
      RhinoCode.Logger.Error($"Error showing callback error in editor | {e}");
      return false;
    }
  }
  #endregion
}
