/*
 * Publishes a build's Yak package, lists package servers and Rhino build targets, and builds the
 * tree of folder paths and code items for an editable project. Publishing requires a Yak server,
 * finds the package for the build under its build path, and pushes it while turning fractional
 * progress into localized percent reports. The root path yields a command folder, chosen by the
 * host version, and the components folder. The components folder yields one path per component
 * source, and each source yields one path per distinct subcategory. Code children of a subcategory
 * path are that source's editable components with the matching subcategory, each marked as
 * supported by this project.
 */
using System.Diagnostics.CodeAnalysis;

using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Serialization;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.Projects.Plugin;

namespace RhinoCodePlatform.PriviZa.Projects;

/// <summary>
/// Editable Rhino.Compute project type.
/// </summary>
public sealed partial class PriviZaProjectEditable : PriviZaProject
{
  #region yak publish handling
  /// <summary>
  /// Turns a 0-to-1 progress value into a ProgressReport; for example, 0.456 becomes 46 after
  /// rounding and is padded to three characters as " 46".
  /// </summary>
  private class YakProgressProxy(IProgress<ProgressReport> prog) : IProgress<float>
  {
    readonly IProgress<ProgressReport> m_prog = prog;

    public void Report(float value)
    {
      int percent = Convert.ToInt32(value * 100);
      var report = new ProgressReport(value,
        string.Format(Localization.LocalizeString("Publishing Yak Package {0}%", 45), $"{percent,3}"));
      m_prog.Report(report);
    }
  }
  /// <summary>
  /// Throws ProjectPublishException when the server is not a Yak server or no package file is found
  /// for the build; otherwise it awaits the push.
  /// </summary>
  private async Task CreatePackageAsync(IPackageServer server, ProjectPackageBuild build, CancellationToken token, IProgress<ProgressReport> progress)
  {
    if (server is IPriviZaYakServer yak)
    {
      if (PluginPackager.TryGetYak(GetBuildPath(build), build, out string pkg))
      {
        await yak.Push(pkg, new YakProgressProxy(progress));
      }
      else
      {
        throw new ProjectPublishException(string.Format(Localization.LocalizeString("Can not find yak package for {0}", 46), build));
      }
    }
    else
    {
      throw new ProjectPublishException(Localization.LocalizeString("Invalid Package Server", 47));
    }
  }
  public override IEnumerable<ProjectPackageServer> GetPackageServers()
  {
    // The two fixed remote servers come first, and each is yielded only when TryCreate succeeds.
    if (PriviZaYakRemoteServer.TryCreate(new Uri("https://yak.priviza.com/"), "teltera.yak.public", Localization.LocalizeString("TelteRa Yak Server (yak.priviza.com)", 45), out var rserv))
      yield return rserv;

    if (PriviZaYakRemoteServer.TryCreate(new Uri("https://test.yak.priviza.com/"), "teltera.yak.test", Localization.LocalizeString("TelteRa Yak Test Server (test.yak.priviza.com)", 46), out var rtest))
      yield return rtest;

    // Each semicolon-separated package manager source is offered as a local server, using the
    // source string as both its name and its URL. Sources rejected by TryCreate are skipped.
    var sources = ApplicationSettings.PackageManagerSettings.Sources.Split(';');
    foreach (var source in sources)
    {
      var name = source;
      var url = source;
      if (PriviZaYakLocalServer.TryCreate(source, url, name, out var server))
        yield return server;
    }
  }
  public override IEnumerable<ProjectPackageBuild> GetPackageBuildTargets()
  {
    // Targets are ordered from newest to oldest, from the running major version down to 8, and the
    // loop is skipped if the running major version is below 8. Only the first ten Rhino 7 targets
    // are kept, which are its two major-only targets plus the first four minor versions, since
    // each minor version adds two targets.
    for (int major = RhinoApp.Version.Major; major >= 8; major--)
    {
      foreach (var build in GetRhinoBuildTargets(major))
        yield return build;
    }

    foreach (var build in GetRhinoBuildTargets(7).Take(10))
      yield return build;
  }
  private static IEnumerable<ProjectPackageBuild> GetRhinoBuildTargets(int major)
  {
    var os = RhinoCode.TargetOS;
    yield return CreateBuildTarget(major);
    yield return CreateBuildTarget(major, RhinoCode.TargetOS);

    // The RhinoCommon versions for this major version are walked in reverse order, and minor 0 is
    // skipped. For example, 8.0, 8.1 and 8.2 yield 8.2, 8.2 with OS, 8.1, and 8.1 with OS.
    var versions = NuGetEnvirons.GetPackageVersions(new PackageSpec($"RhinoCommon=={major}"));
    foreach (var version in versions.Reverse())
    {
      if (version.Minor == 0)
        continue;

      yield return CreateBuildTarget(major, version.Minor);
      yield return CreateBuildTarget(major, version.Minor, os);
    }
  }
  #endregion
  #region internal & public paths
  private IEnumerable<PriviZaProjectPath> GetRootPaths()
  {
    // The command folder depends on the host version in the project's build settings, not on the
    // running Rhino.
    if (Settings.PackageBuild.Host.Version.Major >= 8)
    {
      yield return s_commandsPath;
    }
    else
    {
      yield return s_commandsPathR7;
    }
    yield return s_compsPath;
  }
  private IEnumerable<PriviZaProjectPath> GetComponentSourcePaths()
  {
    foreach (var source in GetComponentSources())
      yield return new PriviZaProjectPath(GrasshopperComponentSourceId, source.Uri, source.LanguageSpec, isRestricted: false, isDynamic: true);
  }
  private IEnumerable<PriviZaProjectPath> GetComponentSourceCategoryPaths(PriviZaProjectPath path)
  {
    // DistinctBy keeps the first component for each subcategory, so every subcategory gets exactly
    // one relative category path, with the source's URI added as a query value.
    if (GetComponentSourceAtPath(path) is { } template)
    {
      foreach (var comp in template.GetEditableComponents().DistinctBy(c => c.SubCategory))
      {
        yield return new PriviZaProjectPath(GrasshopperComponentCategoryId,
          new Uri($"{s_compsPath.Uri}{template.Uri.GetName()}/{comp.SubCategory}/?source={template.Uri}", UriKind.Relative),
          true, true);
      }
    }
  }
  private IEnumerable<PriviZaProjectPath> GetAssociatedPaths(PriviZaProjectPath path)
  {
    // The root path yields its own children plus every source and category path, flattened. The
    // components folder yields each source followed by that source's categories.
    if (path.IsRoot)
    {
      foreach (var item in GetRootPaths())
        yield return item;
    }

    if (path.Equals(s_compsPath) || path.IsRoot)
    {
      foreach (var item in GetComponentSourcePaths())
      {
        yield return item;

        foreach (var category in GetComponentSourceCategoryPaths(item))
          yield return category;
      }
    }

    if (IsComponentSourcePath(path))
    {
      foreach (var item in GetComponentSourceCategoryPaths(path))
        yield return item;
    }
  }
  private IEnumerable<PriviZaProjectPath> GetChildPaths(PriviZaProjectPath path)
  {
    // Only direct children are returned here, unlike GetAssociatedPaths. The root is detected by
    // comparing against m_rootUri.
    if (path.Uri.Equals(m_rootUri))
    {
      foreach (var item in GetRootPaths())
        yield return item;
    }
    else if (path.Equals(s_compsPath))
    {
      foreach (var item in GetComponentSourcePaths())
        yield return item;
    }
    else if (IsComponentSourcePath(path))
    {
      foreach (var item in GetComponentSourceCategoryPaths(path))
        yield return item;
    }
  }
  #endregion
  #region internal & public code
  /// <summary>
  /// Gets the editable project children.
  /// </summary>
  /// <returns>An enumeration of children <see cref="PriviZaProjectCode"/> instances.</returns>
  public override IEnumerable<PriviZaProjectCode> GetChildren()
  {
    // Editable commands are marked as supported before they are yielded, and other items pass
    // through unchanged.
    foreach (var item in GetEmbeddedCommands())
    {
      if (item is PriviZaCommandEditable cmd)
        cmd.SetSupported(this);

      yield return item;
    }
  }
  public override IEnumerable<PriviZaProjectCode> GetChildren(PriviZaProjectPath path)
  {
    // Only extensionless category paths have children, and their last segment is matched exactly
    // against each component's subcategory.
    if (String.IsNullOrEmpty(path.Uri.GetExtension()))
    {
      var subcategory = path.Uri.GetNameWithoutSeparator();
      if (GetComponentSourceAtPath(path) is { } folder)
      {
        var items = folder.GetEditableComponents();
        foreach (var item in items.Where(x => x.SubCategory == subcategory))
        {
          item.SetSupported(this);
          yield return item;
        }
      }
    }
  }
  #endregion
}
