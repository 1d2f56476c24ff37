// Another version of PriviZaPlatform's package search (moved out of PriviZaPlatform.2.cs; PriviZaPlatform.cs declares the built GetPackages and candidate paths).
using System.Text.RegularExpressions;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Registration;
using Rhino.Runtime.Code.Checkers;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Texts;
using Rhino.Runtime.Code.Languages.Syntax;

using Yak;

using RhinoCodePlatform.PriviZa.Languages;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.PriviZa.Editor;
using RhinoCodePlatform.PriviZa.Projects;
using RhinoCodePlatform.PriviZa.Serialization;
using RhinoCodePlatform.PriviZa.Resolvers;

using Yak.Core.Utilities;
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.PriviZa;
public partial class PriviZaPlatform : Platform
{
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
}
