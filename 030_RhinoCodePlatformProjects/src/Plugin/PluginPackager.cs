/*
 * Stages build outputs as files under the build folder (root, "libs" or "shared") and records
 * their full paths. Pack then writes manifest.yml and zips it together with every recorded file
 * into a .yak package. The package name is built from the project name, its version and a host
 * platform slug. Stage calls must come before Pack, since Pack reads m_files and m_hasIcon.
 * TryGetYak finds an existing package by the same slug.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Projects;
using RhinoCodePlatform.GH.Display;
using Yak;
using Localization = RhinoCodePlatform.Projects.UI.Localization;

namespace RhinoCodePlatform.Projects.Plugin
{
  public class PluginPackager
  {
    /// <summary>
    /// Full paths of staged files; the protected Stage rejects a path that is already present.
    /// </summary>
    protected readonly HashSet<string> m_files = new HashSet<string>();

    protected const string ICON_FILE = "icon.png";
    protected bool m_hasIcon = false;

    /// <summary>
    /// Returns the first .yak in the folder whose path contains the slug, e.g. "rh8_11-win"; this
    /// is a substring match, not an exact name match.
    /// </summary>
    public static bool TryGetYak(string buildPath, ProjectPackageBuild build, out string yakFile)
    {
      string target = GetPackageSlug(build);
      foreach (string file in Directory.GetFiles(buildPath, "*.yak"))
      {
        if (file.Contains(target))
        {
          yakFile = file;
          return true;
        }
      }

      yakFile = null;
      return false;
    }
    
    /// <summary>
    /// Base and any other unlisted site map to the build folder itself.
    /// </summary>
    public static string GetSitePath(string basepath, PluginPackageSite site)
    {
      switch (site)
      {
        case PluginPackageSite.Libraries:
          return Path.Combine(basepath, "libs");
        case PluginPackageSite.Shared:
          return Path.Combine(basepath, "shared");
      }
      return basepath;
    }

    public void Stage(BuildInfo buildInfo, BuildFile entry)
    {
      RhinoCode.Logger.Trace("Staging " + entry.Name);
      Stage(buildInfo, entry, PluginPackageSite.Base);
    }

    public void Stage(BuildInfo buildInfo, ProjectResource resource)
    {
      RhinoCode.Logger.Trace($"Staging {resource.Uri}");

      string localPath = resource.Uri.ToNormPath();
      // Resources already inside the build folder are recorded in place without being copied; any
      // others are copied into "shared".
      if (buildInfo.IsBaseOf(resource.Uri))
      {
        // Store a full path for base assemblies
        m_files.Add(localPath);
        return;
      }

      Stage(buildInfo, new BuildFile(localPath), PluginPackageSite.Shared);
    }

    public void Stage(BuildInfo buildInfo, RenderedSet icon)
    {
      // The icon is always written as icon.png in the build root, from the light variant, and the
      // manifest will then reference it.
      Stage(buildInfo, new BuildFile(ICON_FILE, icon.Light.Bytes), PluginPackageSite.Base);
      m_hasIcon = true;
    }
    
    public void Pack(BuildInfo buildInfo)
    {
      // With nothing staged, neither a manifest nor a package is written.
      if (m_files.Count == 0)
      {
        RhinoCode.Logger.Debug($"No files to be included in yak package");
        return;
      }

      string buildPath = Path.GetFullPath(buildInfo.Path);

      var buildUri = buildPath.ToNormDirectoryPath().ToUri();
      // The build part of the version is dropped before it is used in the manifest and the package
      // name.
      ProjectVersion version = buildInfo.Project.Identity.Version.WithNoBuild();

      //
      // authors
      List<string> authors = new List<string>();
      if (buildInfo.Project.Identity.Publisher is PublisherGroupIdentity publisherGroup)
      {
        // Add all publishers to the author collection
        authors.AddRange(
          publisherGroup.Members
            .Where(i => i.HasName)
            .Select(i => i.Name)
        );
      }
      else
      {
        // Add single org name, as Rhino 7 doesn't support multiple authors fallback
        // to single org
        authors.Add(buildInfo.Project.Identity.Publisher.Name);
      }

      //
      // Keywords
      //

      List<string> keywords = new List<string> (buildInfo.Project.Identity.Tags);
      // The project guid keyword always comes first, ahead of the identity tags.
      keywords.Insert(0, $"guid:{buildInfo.Project.Id}");
      
      // generate manifest
      var manifest = new Manifest
      {
        Name = buildInfo.Project.Identity.Name,
        Version = version.ToString(),
        Authors = authors,
        Description = buildInfo.Project.Identity.Description,
        License = buildInfo.Project.Identity.License,
        Icon = m_hasIcon ? ICON_FILE : null,
        Url = buildInfo.Project.Identity.Url.ToString(),
        Keywords = keywords
      };

      RhinoCode.Logger.Trace("Yak Manifest name: " + manifest.Name);
      RhinoCode.Logger.Trace("Yak Manifest version: " + manifest.Version);
      
      string manifestFile = Path.Combine(buildPath, "manifest.yml");
      
      manifest.WriteYaml(manifestFile);
      RhinoCode.Logger.Debug("Generated yak manifest @ " + manifestFile);
      
      // The ZipArchive is disposed before stream.ToArray, so the zip's central directory is
      // written before the bytes are read.
      using (var stream = new MemoryStream())
      {
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
          // Add manifest
          AddEntry(archive, buildUri, manifestFile.ToUri());
          RhinoCode.Logger.Trace("Added yak manifest to yak archive");

          // Add files
          foreach (var file in m_files)
          {
            AddEntry(archive, buildUri, file.ToUri());
            RhinoCode.Logger.Trace("Added entry " + file + " to yak archive");
          }
        }

        // For example, name "MyTool", version 1.2.0 and host 8.11 on Windows give
        // "mytool-1.2.0-rh8_11-win.yak"; only the name is lowercased.
        var yakFileName = new StringBuilder();
        yakFileName.Append(manifest.Name.ToLowerInvariant());
        yakFileName.Append('-');
        yakFileName.Append(manifest.Version);
        yakFileName.Append('-');
        yakFileName.Append(GetPackageSlug(buildInfo.Target));
        yakFileName.Append(".yak");
        RhinoCode.Logger.Trace($"Yak package name: {yakFileName}");

        string yakFile = Path.Combine(buildPath, yakFileName.ToString());

        RhinoCode.Logger.Debug("Generated yak package @ " + yakFile);
        File.WriteAllBytes(yakFile, stream.ToArray());
      }
    }

    // Performs staging by appending build-relative file location
    protected void Stage(BuildInfo buildInfo, BuildFile entry, PluginPackageSite site)
    {
      string filepath;
      // Base files go straight into the build folder; other sites get their subfolder created
      // first.
      if (site == PluginPackageSite.Base)
      {
        filepath = Path.Combine(buildInfo.Path, entry.Name);
      }
      else
      {
        string sitePath = GetSitePath(buildInfo.Path, site);
        sitePath.EnsureDirectory();
        filepath = Path.Combine(sitePath, entry.Name);
      }
     

      // A second Stage to the same path throws instead of overwriting the file.
      if (m_files.Contains(filepath))
      {
        RhinoCode.Logger.Error("File already staged for packaging " + filepath);
        throw new ProjectBuildException(
          Localization.LocalizeString("File already staged for packaging", 9));
      }

      try
      {
        // The path is recorded only after the write succeeds; any write failure becomes a
        // localized build error.
        File.WriteAllBytes(filepath, entry.Bytes);
        m_files.Add(filepath);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error staging entry {entry} | {e}");
        throw new ProjectBuildException(
          Localization.LocalizeString("Failed writing build file", 10));
      }
    }

    /// <summary>
    /// Host 8.11 on Mac gives "rh8_11-mac"; a version without a minor gives "rh8". An OS not listed
    /// adds no suffix.
    /// </summary>
    private static string GetPackageSlug(ProjectPackageBuild build)
    {
      StringBuilder platform = new StringBuilder();
      if (build.Host.Version.HasMinor)
      {
        platform.Append($"rh{build.Host.Version.Major}_{build.Host.Version.Minor}");
      }
      else
      {
        platform.Append($"rh{build.Host.Version.Major}");
      }

      switch (build.Host.OS)
      {
        case TargetOS.Any:
          platform.Append("-any");
          break;
        case TargetOS.Mac:
          platform.Append("-mac");
          break;
        case TargetOS.Windows:
          platform.Append("-win");
          break;
      }

      return platform.ToString();
    }

    private static void AddEntry(ZipArchive a, Uri buildUri, Uri entryUri)
    {
      // A file under the build folder is stored by its relative path, e.g. build "/b/" and file
      // "/b/shared/x.dll" give "shared/x.dll"; other files keep their full normalized path as the
      // entry name.
      string name = entryUri.ToNormPath();
      if(buildUri.IsBaseOf(entryUri))
      {
        name = buildUri.GetRelativeUri(entryUri).ToString();
      }

      var entry = a.CreateEntry(name);
      using (Stream entryStream = entry.Open())
      {
        var bytes = File.ReadAllBytes(entryUri.ToNormPath());
        entryStream.Write(bytes, 0, bytes.Length);
      }
    }
  }
}
