/*
 * Base for the plugin builders. It takes the project id, name and version from the build info,
 * then loads host-specific template text from embedded resources and writes output files under the
 * build path. It also escapes text for C# literals and XML, and compiles C# sources plus an
 * optional project icon into assembly bytes. The compile references come from .NET Framework 4.8
 * reference assemblies and from RhinoCommon and Grasshopper, taken from NuGet or the local
 * install. Failures are logged in full and rethrown as ProjectBuildException with a localized
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Roslyn;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using RhinoCodePlatform.GH.Display;

namespace RhinoCodePlatform.Projects.Plugin
{
  abstract class BaseBuilder
  {
    /// <summary>
    /// This assembly supplies both the embedded template resources and the folder used to locate
    /// local reference assemblies.
    /// </summary>
    protected static readonly Assembly s_assm = typeof(BaseBuilder).Assembly;
    
    /// <summary>
    /// Holds the output path, target, host and project that every other member reads.
    /// </summary>
    protected readonly BuildInfo m_buildInfo;

    public Guid AssemblyId { get; protected set; }

    public string AssemblyName { get; protected set; }

    public Version AssemblyVersion { get; protected set; }

    public BaseBuilder(BuildInfo buildInfo)
    {
      m_buildInfo = buildInfo;

      // Identity defaults come straight from the project and build version; subclasses may
      // reassign them through the protected setters.
      AssemblyId = m_buildInfo.Project.Id;
      AssemblyName = m_buildInfo.Project.Identity.Name;
      AssemblyVersion = m_buildInfo.Version;
    }

    protected string GetTemplateSource(string name)
    {
      // The resource name picks the V7 folder for a legacy target host and V8 otherwise, so name
      // "X" resolves to "<assembly name>.Plugin.V7.X" for a legacy host.
      string resource_name = $"{s_assm.GetName().Name}.Plugin.V{(PriviZaProject.IsLegacyHost(m_buildInfo.Target.Host) ? 7 : 8)}.{name}";

      using (Stream stream = s_assm.GetManifestResourceStream(resource_name))
      {
        StreamReader reader = new StreamReader(stream);

        return reader.ReadToEnd();
      }
    }

    protected void WriteFile(string filename, string text)
    {
      // The filename is relative to the build path and may contain subfolders.
      string file = Path.Combine(m_buildInfo.Path, filename);
      // File.WriteAllText does not create missing folders, so the containing directory goes
      // through EnsureDirectory first.
      Path.GetDirectoryName(file).EnsureDirectory();
      File.WriteAllText(file, text);
    }

    protected void WriteFile(string filename, byte[] data)
    {
      string file = Path.Combine(m_buildInfo.Path, filename);
      Path.GetDirectoryName(file).EnsureDirectory();
      // File.Create overwrites any existing file, so repeated builds replace earlier output.
      using (FileStream fs = File.Create(file))
      {
        fs.Write(data, 0, data.Length);
      }
    }

    ///// <summary>
    ///// Escapes backslashes, double quote chars and line breaks for a C# string literal.
    ///// </summary>
    protected static string GetSafeString(string text)
    {
      // Null becomes an empty string; for example, the text say "hi" comes out as say \"hi\", and
      // a line break comes out as \r\n written as four literal characters.
      text = text ?? string.Empty;
      // Backslashes are escaped first, so the backslashes added for the others are not doubled.
      return text.Replace(@"\", @"\\").Replace(@"""", @"\""").Replace("\r", @"\r").Replace("\n", @"\n");
    }

    /// <summary>
    /// Replaces all special characters for xaml in the input text.
    /// </summary>
    protected static string GetXMLSafeString(string text)
    {
      text = text ?? string.Empty;
      // The ampersand must be replaced first, otherwise the ampersands of the entities added later
      // would be escaped again; "<a&b>" becomes "&lt;a&amp;b&gt;".
      return text.Replace("&", "&amp;")
                  .Replace("<", "&lt;")
                  .Replace(">", "&gt;")
                  .Replace("\"", "&quot;")
                  .Replace("'", "&apos;");
    }

    protected byte[] CompilePlugin(string name, IEnumerable<CompileSource> sources, IEnumerable<CompileResource> resources, out PluginIcon iconResource)
    {
      // The out value stays null unless the project icon has non-empty ICO data.
      iconResource = null;

      RenderedSet iconSet = m_buildInfo.Project.Identity.Image.ProjectIcon;
      if (iconSet.HasImage && iconSet.ICOData.Length > 0)
      {
        iconResource = new PluginIcon(name, iconSet.ICOData);
        // The icon goes to the front of the resource list that is compiled into the assembly.
        resources = resources.Prepend(new PluginIcon(name, iconSet.ICOData));
      }

      // GenerateReferenceAssemblies is an iterator, so its lookups and its exceptions happen only
      // when the references are enumerated.
      IEnumerable<CompileReference> references = GenerateReferenceAssemblies(m_buildInfo.Target).Select(CompileReference.FromPath);

      var request = new CSharpCompileRequest(new BuildOptions(), name, sources, references, resources, true, false);

      try
      {
        return CSharpCompiler.Compile(request);
      }
      catch (Exception e)
      {
        // The full exception goes only to the log; the caller sees only the localized generic
        // message.
        RhinoCode.Logger.Error($"Error compiling plugin | {e}");
        throw new ProjectBuildException(UI.Localization.LocalizeString("Error compiling plugin", 1));
      }
    }

    ///// <summary>
    ///// Generates paths to the reference assemblies for RhinoCommon, GH and framework.
    ///// </summary>
    ///// <returns>The paths to the reference assemblies.</returns>
    protected IEnumerable<string> GenerateReferenceAssemblies(ProjectPackageBuild target)
    {
      // The .NET Framework reference assemblies come first, then the Rhino and Grasshopper
      // libraries from one of two sources chosen below.
      IEnumerable<string> references = Enumerable.Empty<string>();
      // This is the running host's version. The NuGet branch replaces it, but only the
      // local-install branch compares against it.
      HostVersion runtimeVersion = m_buildInfo.Host.Version;

      // Attempt to get the reference assemblies installed on the machine.
      try
      {
        // The suffix match is case-insensitive on full paths, so only files whose names end with
        // an entry of s_referencedAssemblies are kept.
        references = NuGetEnvirons.GetNETFrameworkReferenceAssemblies(4, 8, true)
          .Where(p => s_referencedAssemblies.Any(n => p.EndsWith(n, StringComparison.InvariantCultureIgnoreCase)));
        references = references.Concat(NuGetEnvirons.User.AddPackage(new PackageSpec("System.Runtime"))
          ?.GetLibraries(TargetFramework.LatestNETFramework));
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error getting netframework reference assemblies | {e}");
        throw new ProjectBuildException(UI.Localization.LocalizeString("Failed getting .NET Framework reference assemblies", 2));
      }

      foreach (string reference in references)
        yield return reference;

      // Both packages must resolve; if either fails, the NuGet route is skipped altogether.
      if (TryGetPackageSpec(target, "RhinoCommon", out PackageSpec rhinoCommonSpec) && TryGetPackageSpec(target, "Grasshopper", out PackageSpec ghCommonSpec))
      {
        IEnumerable<string> libraries = Enumerable.Empty<string>();

        try
        {
          NuGetPackage rhinoPackage = NuGetEnvirons.User.AddPackage(rhinoCommonSpec);
          NuGetPackage grasshopperPackage = NuGetEnvirons.User.AddPackage(ghCommonSpec);
          libraries = rhinoPackage.GetLibraries(TargetFramework.LatestNETFramework);
          libraries = libraries.Concat(grasshopperPackage.GetLibraries(TargetFramework.LatestNETFramework));

          // After this point in the NuGet branch, runtimeVersion is not read again.
          runtimeVersion = new HostVersion(rhinoPackage.NuGetVersion.Version);
        }
        catch (ProjectBuildException)
        {
          // ProjectBuildException is passed through so that it is not wrapped a second time by the
          // handler below.
          throw;
        }
        catch (Exception e)
        {
          RhinoCode.Logger.Error($"Error installing nuget package | {e}");
          throw new ProjectBuildException(UI.Localization.LocalizeString("Failed getting Rhino NuGet package", 3), e);
        }

        foreach (string library in libraries)
          yield return library;
      }
      else if (target.Host.Version.Major == runtimeVersion.Major)
      {
        // Reached only when the packages did not resolve and the target's major version equals the
        // running host's major version; otherwise no Rhino or Grasshopper references are yielded.
        yield return GetNETFrameworkReferenceLibrary("RhinoCommon.dll");
        yield return GetNETFrameworkReferenceLibrary("Rhino.UI.dll");
        yield return GetNETFrameworkReferenceLibrary("Plug-ins/Grasshopper/Grasshopper.dll");
        yield return GetNETFrameworkReferenceLibrary("Plug-ins/Grasshopper/GH_IO.dll");
      }
    }

    /// <summary>
    /// Each entry is matched as a file-name suffix of a reference-assembly path.
    /// </summary>
    readonly static string[] s_referencedAssemblies = new[]
    {
      "mscorlib.dll",
      "System.Core.dll",
      "System.Linq.dll",
      "System.Reflection.dll",
      "System.Runtime.InteropServices.dll",
      "System.Numerics.dll",
      "System.Drawing.dll",
      "System.Drawing.Common.dll",
      "System.Windows.Forms.dll",
      "Microsoft.CSharp.dll"
    };

    /// <summary>
    /// Finds a NuGet spec that matches the target host version. It returns false with a null spec
    /// when the package server lists no versions.
    /// </summary>
    static bool TryGetPackageSpec(ProjectPackageBuild target, string packageName, out PackageSpec packageSpec)
    {
      packageSpec = null;

      // A minor version of 0 or lower lets any release of that major version be used. Target 8.0
      // builds "RhinoCommon==8.*", while target 8.5 builds "RhinoCommon==8.5".
      bool isUpdateable = target.Host.Version.Minor <= 0;

      string versionRange = $"{target.Host.Version.Major}" + (isUpdateable ? ".*" : $".{target.Host.Version.Minor}");
      PackageSpec spec = new PackageSpec($"{packageName}==" + versionRange);

      RhinoCode.Logger.Debug($"Getting nuget packages: {spec}");

      var versions = NuGetEnvirons.GetPackageVersions(spec).ToArray();
      if (versions.Length > 0)
      {
        if (isUpdateable)
        {
          // The wildcard spec is pinned to the first version that GetPackageVersions returns, so
          // later lookups use an exact version.
          var latest = versions.First();
          packageSpec = new PackageSpec($"{packageName}=={latest}");
        }
        else
          packageSpec = spec;

        return true;
      }

      RhinoCode.Logger.Debug($"Failed getting nuget packages: {spec}");
      return false;
    }

    static string GetNETFrameworkReferenceLibrary(string assemblyPath)
    {
      // The reference paths are resolved relative to the folder of this assembly.
      string path = Path.GetDirectoryName(s_assm.Location);

      if (path.Contains("netcore"))
      {
        // this is the development environment when running in RhinoCommon (ie. 'netcore' folder) next to 'net48'
        path = Path.GetDirectoryName(path);
      }

      TargetOS os = RhinoCode.TargetOS;
      switch (os)
      {
        // Windows and Mac fall through to the ref/net48 layout below, and so does any other
        // TargetOS value.
        case TargetOS.Windows:
        case TargetOS.Mac:
          break;
        // Linux looks for the relative path, subfolders included, first beside the base folder and
        // then one level up; if neither exists it returns an empty string.
        case TargetOS.Linux:
          {
            string filePath = Path.Combine(path, assemblyPath);

            if (File.Exists(filePath))
              return filePath;
            
            filePath = Path.Combine(Path.GetDirectoryName(path), assemblyPath);
            if (File.Exists(filePath))
              return filePath;

            return string.Empty;
          }
      }

      // Only the file name is kept, so "Plug-ins/Grasshopper/GH_IO.dll" becomes
      // <base>/ref/net48/GH_IO.dll.
      return Path.Combine(path, "ref", "net48", Path.GetFileName(assemblyPath));
    }
  }
}
