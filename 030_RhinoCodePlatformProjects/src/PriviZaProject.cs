/*
 * Describes a script project that is built into plugin packages. It keeps a host, a toolbar, an
 * identity and settings alongside the base project's codes, libraries and resources. Static
 * helpers turn target spec strings or host versions into ProjectPackageBuild targets with a title
 * and slug, load generic language icons from embedded resources, and base64-encode serialized
 * projects. Package first clones the project into a build project inside a freshly recreated build
 * folder. It then runs the Rhino plugin builder and the Grasshopper 1 builder, stages resources
 * and the icon, and packs. Storage is JSON for .rhproj, with paths made relative on write and
 * absolute on read; the XML .rhc format can only be imported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Xml;

using LanguageSpecs = RhinoCodePlatform.GH.ScriptSpecs;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Serialization.Json;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.Projects.Plugin;

using Yak.Helpers;

using GH_IO.Serialization;

using Localization = RhinoCodePlatform.Projects.UI.Localization;

namespace RhinoCodePlatform.Projects
{
  /// <summary>
  /// Represents a complete Rhino script project. It contains information about which target
  /// Rhino version to build plugins for, plugin info, custom rhinocommands, etc.
  ///
  /// The format for project files is `.rhproj` extension. This project implementation also
  /// supports loading projects from the RhinoScriptCompiler format (`.rhc` extension).
  /// </summary>
  public class PriviZaProject
    : Project<PriviZaProjectCode, PriviZaProjectPath, PriviZaProjectIdentity,
              PriviZaProjectSettings, PriviZaProjectProxyLibraries,
              ProjectResources>
  {
    #region STATIC CLASS MEMBERS

    /// <summary>
    /// Used as the appName of every build target and as the leading word of each target title, for
    /// example "PriviZa (8.*)".
    /// </summary>
    public const string TARGET_APPNAME = "PriviZa";

    /// <summary>
    /// Each OS has a display name and a slug. TryParseTargetSpec accepts either one as the suffix
    /// of a spec, and CreateBuildTarget puts the name in the title and the slug in the slug.
    /// </summary>
    public const string TARGET_OS_WINDOWS = "Windows";
    public const string TARGET_OS_SLUG_WINDOWS = "win";

    public const string TARGET_OS_MACOS = "macOS";
    public const string TARGET_OS_SLUG_MACOS = "mac";

    public const string TARGET_GH1_ASSEMBLY_POSTFIX = ".Components";

    public const uint FIRST_SUPPORTED_RHINO = 8;

    /// <summary>
    /// Source of the embedded icon resources; its simple name is the prefix of every resource path
    /// built in TryGetLanguageIcon.
    /// </summary>
    protected static readonly Assembly s_assembly = typeof(PriviZaProject).Assembly;

    /// <summary>
    /// Identifies the RhinoCommand sources folder in a project.
    /// </summary>
    public static Guid RhinoCommandsPathId { get; } = new Guid("2F194CFA-FF71-461F-B882-0C5C68A002D2");

    /// <summary>
    /// Identifies the Grasshopper windows sources folder in a project.
    /// </summary>
    public static Guid GrasshopperPathId { get; } = new Guid("9A92B0F4-AC5E-4116-A5AF-17C3BA99B5A8");

    /// <summary>
    /// Identifies the primary Grasshopper component source folder in a project.
    /// </summary>
    public static Guid GrasshopperComponentSourceId { get; } = new Guid("DC07F7E5-12CB-40D3-8CC3-A0F3D32C73E2");

    public static Guid GrasshopperComponentCategoryId { get; } = new Guid("54B8A584-B746-4854-BE8D-B546B582EA6D");

    public static int YakPackageIconSize { get; } = 64; // 64x64

    public static int RhinoAssemblyIconSize { get; } = 24; // 24x24

    public static int RhinoCommandIconSize { get; } = 24; // 24x24

    public static int GH1CategoryIconSize { get; } = 16; // 16x16

    public static int GH1ComponentIconSize { get; } = 24; // 24x24

    /// <summary>
    /// Commands for Rhino 8 and later may be in any language, while commands for a legacy target
    /// must match Grasshopper 1 or Python 2 (an Or condition). GetSupportedCommandSpecs chooses
    /// between the two.
    /// </summary>
    protected static readonly LanguageSpec s_rhpLangSpecs_8 = LanguageSpec.Any;

    protected static readonly LanguageSpec s_rhpLangSpecs_7 = new MultiLanguageSpec(MultiLanguageSpecCondition.Or,
      LanguageSpecs.Grasshopper1, LanguageSpec.Python2);

    /// <summary>
    /// Component scripts follow the same split: any language for Rhino 8 and later, only Python 2
    /// for legacy targets. GetSupportedComponentSpecs chooses between them.
    /// </summary>
    protected static readonly LanguageSpec s_ghaLangSpecs_8 = LanguageSpec.Any;

    protected static readonly LanguageSpec s_ghaLangSpecs_7 = LanguageSpec.Python2;

    /// <summary>
    /// Same title, app name, host, OS, architecture and slug that CreateBuildTarget(7) would
    /// produce. LoadLegacyProject assigns it when an imported .rhc project declares a minimum Rhino
    /// major version of 7.
    /// </summary>
    protected static readonly ProjectPackageBuild s_r7Target = new ProjectPackageBuild(
      title: "PriviZa (7.*)", appName: TARGET_APPNAME,
      hostVersion: new HostVersionSpec(7), os: TargetOS.Any,
      arch: TargetArchitecture.Any, slug: "rh7"
    );

    /// <summary>
    /// Returns true when the HostSpec refers to an older than Rhino 8 host.
    /// </summary>
    public static bool IsLegacyHost(HostSpec host) =>
      IsLegacyHost(host.Version);

    /// <summary>
    /// Returns true when the HostVersionSpec refers to an older than Rhino 8 host.
    /// </summary>
    public static bool IsLegacyHost(HostVersionSpec hostVersion) => hostVersion.Major < 8;

    /// <summary>
    /// Selects the OS from the end of the spec and hands the whole string, suffix included, to
    /// HostVersionSpec for the version. A spec ending in "mac" or "macOS" gives a Mac target, one
    /// ending in "win" or "Windows" gives a Windows target, and anything else gives a target for
    /// any OS. EndsWith here uses the default culture-sensitive, case-sensitive comparison.
    /// </summary>
    public static bool TryParseTargetSpec(string targetSpec, out ProjectPackageBuild buildTarget)
    {
      // Mac is tested first. "macOS" does not end in "mac", so both spellings are listed.
      if (targetSpec.EndsWith(TARGET_OS_MACOS) || targetSpec.EndsWith(TARGET_OS_SLUG_MACOS))
      {
        return TryCreateBuildTarget(new HostVersionSpec(targetSpec), TargetOS.Mac, out buildTarget);
      }
      else if (targetSpec.EndsWith(TARGET_OS_WINDOWS) || targetSpec.EndsWith(TARGET_OS_SLUG_WINDOWS))
      {
        return TryCreateBuildTarget(new HostVersionSpec(targetSpec), TargetOS.Windows, out buildTarget);
      }
      else
      {
        // No OS suffix was recognised, so the result carries TargetOS.Any and a slug without an OS
        // part.
        return TryCreateBuildTarget(new HostVersionSpec(targetSpec), out buildTarget);
      }
    }

    /// <summary>
    /// A negative Major is treated as a version that could not be used: the method returns false
    /// and buildTarget stays null. A negative Minor gives a major-only wildcard target instead of a
    /// pinned major.minor one.
    /// </summary>
    public static bool TryCreateBuildTarget(HostVersionSpec versionSpec, out ProjectPackageBuild buildTarget)
    {
      buildTarget = null;

      if (versionSpec.Major >= 0)
      {
        if (versionSpec.Minor >= 0)
        {
          buildTarget = CreateBuildTarget(versionSpec.Major, versionSpec.Minor);
          return true;
        }
        else
        {
          buildTarget = CreateBuildTarget(versionSpec.Major);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Same decision as the overload above, but the chosen OS is carried into the title and slug.
    /// </summary>
    public static bool TryCreateBuildTarget(HostVersionSpec versionSpec, TargetOS os, out ProjectPackageBuild buildTarget)
    {
      buildTarget = null;

      if (versionSpec.Major >= 0)
      {
        if (versionSpec.Minor >= 0)
        {
          buildTarget = CreateBuildTarget(versionSpec.Major, versionSpec.Minor, os);
          return true;
        }
        else
        {
          buildTarget = CreateBuildTarget(versionSpec.Major, os);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Wildcard target for a whole major release. For example, major 8 gives the title "PriviZa
    /// (8.*)" and the slug "rh8".
    /// </summary>
    public static ProjectPackageBuild CreateBuildTarget(int major)
    {
      var message = $"{TARGET_APPNAME} ({major}.*)";
      var spec = new HostVersionSpec(major);
      var slug = $"rh{major}";
      return new ProjectPackageBuild(message, TARGET_APPNAME, spec, TargetOS.Any, TargetArchitecture.Any, slug);
    }

    public static ProjectPackageBuild CreateBuildTarget(int major, TargetOS os)
    {
      // Every value other than Mac, including Any, takes the Windows name and slug.
      string msgOS = TargetOS.Mac == os ? TARGET_OS_MACOS : TARGET_OS_WINDOWS;
      string slugOS = TargetOS.Mac == os ? TARGET_OS_SLUG_MACOS : TARGET_OS_SLUG_WINDOWS;

      // For example, 8 with Mac gives "PriviZa (8.* - macOS)" and the slug "rh8-mac". A hyphen
      // separates the OS part of the slug.
      var message = $"{TARGET_APPNAME} ({major}.* - {msgOS})";
      var spec = new HostVersionSpec(major);
      var slug = $"rh{major}-{slugOS}";
      return new ProjectPackageBuild(message, TARGET_APPNAME, spec, os, TargetArchitecture.Any, slug);
    }

    public static ProjectPackageBuild CreateBuildTarget(int major, int minor)
    {
      // For example, 8 and 9 give "PriviZa (8.9)" and the slug "rh8_9". An underscore separates
      // major from minor, so slugs stay distinct from the OS hyphen form.
      var message = $"{TARGET_APPNAME} ({major}.{minor})";
      var spec = new HostVersionSpec(major, minor);
      var slug = $"rh{major}_{minor}";
      return new ProjectPackageBuild(message, TARGET_APPNAME, spec, TargetOS.Any, TargetArchitecture.Any, slug);
    }

    public static ProjectPackageBuild CreateBuildTarget(int major, int minor, TargetOS os)
    {
      string msgOS = TargetOS.Mac == os ? TARGET_OS_MACOS : TARGET_OS_WINDOWS;
      string slugOS = TargetOS.Mac == os ? TARGET_OS_SLUG_MACOS : TARGET_OS_SLUG_WINDOWS;

      // For example, 8, 9 and Windows give "PriviZa (8.9 - Windows)" and the slug "rh8_9-win".
      var message = $"{TARGET_APPNAME} ({major}.{minor} - {msgOS})";
      var spec = new HostVersionSpec(major, minor);
      var slug = $"rh{major}_{minor}-{slugOS}";
      return new ProjectPackageBuild(message, TARGET_APPNAME, spec, os, TargetArchitecture.Any, slug);
    }

    /// <summary>
    /// SVG icons exist only for Rhino 8 and later, so legacy hosts get false. The same generic
    /// light and dark SVG pair is read from the assembly's ".Plugin.V8.Icons" resources and wrapped
    /// in an SvgSet.
    /// </summary>
    public static bool TryGetLanguageIcon(HostVersionSpec hostVersion, LanguageSpec a, out SvgSet image)
    {
      image = null;

      if (IsLegacyHost(hostVersion))
      {
        return false;
      }

      var markResource = s_assembly.GetName().Name + ".Plugin.V8.Icons.generic.svg";
      var darkModeResource = s_assembly.GetName().Name + ".Plugin.V8.Icons.generic_dark.svg";

      using (Stream markStream = s_assembly.GetManifestResourceStream(markResource))
      using (Stream darkModeStream = s_assembly.GetManifestResourceStream(darkModeResource))
      {
        // Both streams are required. If either resource is missing the result is false and image
        // stays null, and the using blocks dispose whichever stream did open.
        if (markStream == null || darkModeStream == null)
        {
          return false;
        }

        var markSource = new StreamReader(markStream).ReadToEnd();
        var darkSource = new StreamReader(darkModeStream).ReadToEnd();
        var mark = new Svg(markSource);
        var dark = new Svg(darkSource);
        image = new SvgSet(mark, dark);
      }

      return true;
    }

    /// <summary>
    /// PNG variant for both host generations: the resource folder is V7 for legacy hosts and V8
    /// otherwise, and the bitmap is always created at size 24.
    /// </summary>
    public static bool TryGetLanguageIcon(HostVersionSpec hostVersion, LanguageSpec a, out Bitmap bitmap)
    {
      bitmap = null;

      // For example, a 7.x host reads "<assembly>.Plugin.V7.Icons.generic.png", and an 8.x host
      // reads the V8 file.
      int hostMajor = IsLegacyHost(hostVersion) ? 7 : 8;

      var resource = $"{s_assembly.GetName().Name}.Plugin.V{hostMajor}.Icons.generic.png";
      using (Stream iconStream = s_assembly.GetManifestResourceStream(resource))
      {
        if (iconStream == null)
        {
          return false;
        }

        // The manifest stream is copied into memory because the Bitmap constructor used here takes
        // a byte array.
        using (MemoryStream ms = new MemoryStream())
        {
          iconStream.CopyTo(ms);
          bitmap = new Bitmap(ms.ToArray(), 24);
          return true;
        }
      }
    }

    /// <summary>
    /// Sized PNGs exist only for legacy hosts, so this returns false for Rhino 8 and later. The
    /// size selects the file: 16 reads "generic_16x16.png", which matches GH1CategoryIconSize.
    /// </summary>
    public static bool TryGetLanguageIcon(HostVersionSpec hostVersion, LanguageSpec a, int size, out Bitmap bitmap)
    {
      bitmap = null;

      if (!IsLegacyHost(hostVersion))
      {
        return false;
      }

      var resource = $"{s_assembly.GetName().Name}.Plugin.V7.Icons.generic_{size}x{size}.png";
      using (Stream iconStream = s_assembly.GetManifestResourceStream(resource))
      {
        if (iconStream == null)
        {
          return false;
        }

        using (MemoryStream ms = new MemoryStream())
        {
          iconStream.CopyTo(ms);
          bitmap = new Bitmap(ms.ToArray(), size);
        }
      }

      return true;
    }

    /// <summary>
    /// Converts text with StorageCharData.ToBase64. Decrypt reads text in that form back through
    /// StringFromBase64Chars.
    /// </summary>
    public static string Encrypt(string serialized)
    {
      return StorageCharData.ToBase64(serialized);
    }

    public static string Decrypt(string serialized)
    {
      return StorageCharData.StringFromBase64Chars(serialized);
    }

    /// <summary>
    /// Order matters: the project is serialized to JSON first and the JSON text is then encoded.
    /// DecryptProject applies the same two steps in reverse.
    /// </summary>
    public static string EncryptProject<TSerializable>(TSerializable project)
      where TSerializable : ISerializable
    {
      return Encrypt(JsonStream.Write(project));
    }

    /// <summary>
    /// Plain base64 of raw bytes. DecryptData uses Convert.FromBase64String, which throws
    /// FormatException for text that is not valid base64.
    /// </summary>
    public static string EncryptData(byte[] data)
    {
      return System.Convert.ToBase64String(data);
    }

    public static TSerializable DecryptProject<TSerializable>(string serialized)
      where TSerializable : ISerializable
    {
      return JsonStream.Read<TSerializable>(Decrypt(serialized));
    }

    public static byte[] DecryptData(string serialized)
    {
      return System.Convert.FromBase64String(serialized);
    }

    #endregion

    /// <summary>
    /// Cache for GetLibraryReferences. Null means not computed yet; once assigned, even to an empty
    /// array, it is returned unchanged. In this class it is only assigned inside that method.
    /// </summary>
    protected Tuple<ILanguageLibrary, CompileReference>[] m_compiledLibReferences;

    /// <summary>
    /// Cache for GetAssemblyReferences, with the same null-means-not-computed rule.
    /// </summary>
    protected CompileReference[] m_compiledResReferences;

    /// <summary>
    /// Host software specification of the Rhino release that saved the project.
    /// </summary>
    public Host Host { get; protected set; } = Host.None;

    /// <summary>
    /// Contains UI resources for the commands such as TOOLBAR metadata.
    /// </summary>
    public PriviZaUIBar Bar { get; protected set; } = new PriviZaUIBar(Guid.NewGuid());

    /// <summary>
    /// Provides description resources for the package. This may include display
    /// images, package name, description text, etc.
    ///
    /// The Identity for PriviZaProject includes Icon and Banner display resources
    /// suitable for listing to a package server.
    /// </summary>
    public override PriviZaProjectIdentity Identity { get; protected set; } = new PriviZaProjectIdentity();

    /// <summary>
    /// Configures how the project should be packaged to yak packages or how
    /// the script should be compiled.
    /// </summary>
    public override PriviZaProjectSettings Settings { get; protected set; } = new PriviZaProjectSettings();

    #region  CONSTRUCTORS

    /// <summary>
    /// Constructs an empty Rhino script project instance.
    /// </summary>
    [DataConstructor]
    public PriviZaProject()
    { }

    /// <summary>
    /// Codes are not passed here, so the project starts with whatever the base constructor sets up
    /// for the id. Settings is the given instance, not a copy.
    /// </summary>
    public PriviZaProject(Guid id, PriviZaProjectSettings settings) :
      base(id)
    {
      Settings = settings;
    }

    /// <summary>
    /// The base class receives the codes. CreateRhinoProject uses this overload to keep only a
    /// filtered subset.
    /// </summary>
    public PriviZaProject(Guid id, PriviZaProjectSettings settings, IEnumerable<PriviZaProjectCode> codes)
      : base(id, codes)
    {
      Settings = settings;
    }
    #endregion
    #region CREATE

    /// <inheritdoc/>
    protected override PriviZaProjectCode CreateCode(ICode code) => new PriviZaCommand(code);

    /// <summary>
    /// Create a path relative to this project
    /// </summary>
    /// <param name="uri"></param>
    /// <returns></returns>
    protected override sealed PriviZaProjectPath CreatePath(Uri uri) => new PriviZaProjectPath(Id, uri);

    #endregion

    #region CODES

    /// <summary>
    /// The choice depends on the host in Settings.PackageBuild, not on the host that saved the
    /// project. A major version below 8 selects the restricted legacy set.
    /// </summary>
    public LanguageSpec GetSupportedCommandSpecs()
    {
      if (!IsLegacyHost(Settings.PackageBuild.Host))
      {
        return s_rhpLangSpecs_8;
      }

      return s_rhpLangSpecs_7;
    }

    /// <summary>
    /// Mirrors GetSupportedCommandSpecs for Grasshopper component scripts.
    /// </summary>
    public LanguageSpec GetSupportedComponentSpecs()
    {
      if (!IsLegacyHost(Settings.PackageBuild.Host))
      {
        return s_ghaLangSpecs_8;
      }

      return s_ghaLangSpecs_7;
    }

    /// <summary>
    /// A lazy iterator: the supported specs are read when enumeration starts, so a later change to
    /// Settings.PackageBuild affects the next enumeration.
    /// </summary>
    public IEnumerable<PriviZaCommand> GetCommands()
    {
      LanguageSpec supportedSpecs = GetSupportedCommandSpecs();
      // Exposure is compared by enum order, so only values ordered before Private pass. The
      // language check uses the target's specs, so legacy targets drop commands in other
      // languages.
      foreach (PriviZaCommand command in GetCodes().OfType<PriviZaCommand>()
        .Where(c => c.Exposure < ProjectCodeExposure.Private)
        .Where(c => supportedSpecs.Matches(c.LanguageSpec)))
      {
        yield return command;
      }
    }

    public IEnumerable<PriviZaCommand> GetVisibleCommands()
    {
      // Removes commands whose kind is Hidden from the commands GetCommands already filtered.
      return GetCommands().Where(c => c.Kind != PriviZaCommandKind.Hidden);
    }

    /// <summary>
    /// Returns every component source, with no exposure or language filter. GetComponentScripts
    /// applies the language filter per script.
    /// </summary>
    public IEnumerable<PriviZaComponentSource> GetComponentSources()
    {
      return GetCodes().OfType<PriviZaComponentSource>();
    }

    /// <summary>
    /// Flattens the scripts of all component sources, asking each source only for scripts that
    /// match the target's component specs.
    /// </summary>
    public IEnumerable<IScriptArchive> GetComponentScripts()
    {
      LanguageSpec supportedSpecs = GetSupportedComponentSpecs();
      foreach (PriviZaComponentSource source in GetComponentSources())
      {
        foreach (IScriptArchive script in source.GetScripts(supportedSpecs))
        {
          yield return script;
        }
      }
    }

    #endregion

    #region BUILD

    /// <inheritdoc/>
    [SuppressMessage("ReSharper", "ExceptionNotDocumented", Justification = "Do not care.")]
    public override void Package(Host host, ProjectPackageBuild build, System.IProgress<ProgressReport> progress)
    {
      // Host stays None when the stored project had no "host" entry (see Read(IReader)). Such
      // projects are refused before any build work starts.
      if (Host.None == Host)
      {
        throw new ProjectBuildException(Localization.LocalizeString(
          "Project file is saved on Rhino 8.9 or earlier. Please re-save the project in Rhino 8.11 or above", 12
        ));
      }

      // Legacy targets are checked up front so the build fails before a build folder is deleted
      // and recreated.
      if (IsLegacyHost(build.Host))
      {
        // Every code must match Python 2 or Grasshopper; a single other code aborts the build.
        if (GetCodes().Any(c => !LanguageSpec.Python2.Matches(c.LanguageSpec)
          && !LanguageSpecs.Grasshopper.Matches(c.LanguageSpec)))
        {
          throw new ProjectBuildException(Localization.LocalizeString(
            "Rhino 7 projects can only contain Python 2 or Grasshopper commands", 13
          ));
        }
        // Every library must match Python 2.
        if (Libraries.Any(l => !LanguageSpec.Python2.Matches(l.LanguageSpec)))
        {
          throw new ProjectBuildException(Localization.LocalizeString(
            "Rhino 7 projects can only contain Python 2 libraries", 14
          ));
        }
      }

      // Progress runs 0, 0.1, 0.2, 0.5, 0.6, 0.9 and 1. The 0.21 and 0.51 reports mark the skipped
      // or failed plugin steps.
      progress.Report(new ProgressReport(0, Localization.LocalizeString("Preparing project", 15)));

      RhinoCode.Logger.Debug("Creating build project");
      // Note: Build project includes cloning libraries and so forth
      PriviZaProject build_rhp = CreateBuildProject(host, build);

      progress.Report(new ProgressReport(0.1f, Localization.LocalizeString("Preparing build path", 16)));

      // Ties the host, the target and the cloned build project together. Both builders and every
      // packager call receive this same instance.
      var buildInfo = new BuildInfo(host, build, build_rhp);
      RhinoCode.Logger.Debug($"Plugin build version: {buildInfo.Version}");

      // The solution is shared by both builders and is only written out by Create at the end,
      // after packing.
      var solution = new PluginSolution(buildInfo, "src");

      // Collects staged outputs from both builders, the resources and the icon. Pack then turns
      // the staged set into the package.
      var packager = new PluginPackager();
      // Library generation by plugin type
      // this part differs among plugin environment types, so we require a builder impl for that

      progress.Report(new ProgressReport(0.2f, Localization.LocalizeString(
        "Preparing plugin assembly", 17
      )));

      var plugin_builder = new PluginBuilder(buildInfo);

      // A NoPluginContentException means there is nothing to build, so the step is reported and
      // packaging continues. Any other exception is reported and rethrown, which ends Package.
      try
      {
        RhinoCode.Logger.Debug($"Building Rhino plugin");
        plugin_builder.Build(solution, out var build_result, out var build_present);
        packager.Stage(buildInfo, build_result);
        // The builder's second output is optional and is staged only when it is non-null.
        if (build_present != null)
        {
          packager.Stage(buildInfo, build_present);
        }
      }
      catch (Exceptions.NoPluginContentException)
      {
        var msg = Localization.LocalizeString(
          "The are no commands in this project. Skipping Rhino plugin.", 18
        );
        progress.Report(new ProgressReport(0.21f, msg));
      }
      catch (System.Exception)
      {
        var msg = Localization.LocalizeString(
          "Error building Rhino plugin. Skipping.", 26
        );
        progress.Report(new ProgressReport(0.21f, msg));
        throw;
      }

      progress.Report(new ProgressReport(0.5f, Localization.LocalizeString(
        "Preparing grasshopper plugin assembly", 19
      )));

      // Same pattern as the Rhino plugin step: having no components skips this step, and other
      // errors are reported and rethrown.
      var plugin_builder_grasshopper1 = new PluginBuilder_Grasshopper1(buildInfo);
      try
      {
        RhinoCode.Logger.Debug($"Building Grasshopper plugin");
        plugin_builder_grasshopper1.Build(solution, out var build_result);
        packager.Stage(buildInfo, build_result);
      }
      catch (Exceptions.NoPluginContentException)
      {
        var msg = Localization.LocalizeString(
          "The are no GH components in this project. Skipping Grasshopper 1 plugin.", 20
        );
        progress.Report(new ProgressReport(0.51f, msg));
      }
      catch (System.Exception)
      {
        var msg = Localization.LocalizeString(
          "Error building Rhino plugin. Skipping.", 27
        );
        progress.Report(new ProgressReport(0.51f, msg));
        throw;
      }

      progress.Report(new ProgressReport(0.6f, Localization.LocalizeString(
        "Adding shared resources", 21
      )));

      RhinoCode.Logger.Debug($"Staging project resources");
      // Resources come from the build project. For legacy targets these are the library archives
      // made by CreateBuildResources; otherwise they are this project's own resources.
      foreach (ProjectResource resource in build_rhp.Resources)
      {
        packager.Stage(buildInfo, resource);
      }

      // Stage the package icon
      var build_rhp_display_resource = build_rhp.Identity.Image.PackageIcon;
      // A package icon equal to RenderedSet.Empty is treated as having no icon and is not staged.
      if (build_rhp_display_resource != RhinoCodePlatform.GH.Display.RenderedSet.Empty)
      {
        packager.Stage(buildInfo, build_rhp_display_resource);
      }

      progress.Report(new ProgressReport(0.9f, Localization.LocalizeString(
        "Creating yak package", 22
      )));

      RhinoCode.Logger.Debug($"Creating yak package");
      // Pack runs only after every Stage call above, so all outputs are in the package.
      packager.Pack(buildInfo);

      // The solution files are created after the package is packed.
      solution.Create();

      progress.Report(new ProgressReport(1, Localization.LocalizeString(
        "Completed", 23
      )));
    }

    /// <inheritdoc/>
    public override void Preview(Host host, ProjectPackageBuild build, System.IProgress<ProgressReport> progress)
    {
      // Preview is not supported for this project type and always throws NotSupportedException.
      throw new System.NotSupportedException();
    }

    /// <inheritdoc/>
    public override System.Threading.Tasks.Task Publish(Host host, ProjectPackageBuild build, ProjectPackageServer server, System.IProgress<ProgressReport> progress)
    {
      // Publish is not supported either and throws before any Task is returned, rather than
      // returning a faulted Task.
      throw new System.NotSupportedException();
    }

    /// <inheritdoc />
    public override bool ContainsCode(ICode code)
    {
      // A code counts as contained if it equals one of the project's codes, or if that project
      // code has a URI and EqualsUri matches. This lets a different instance that points at the
      // same source be found.
      foreach (var c in GetCodes())
      {
        if (c.Equals(code))
        {
          return true;
        }

        if (c.HasUri())
        {
          if (c.EqualsUri(code))
          {
            return true;
          }
        }
      }

      return false;
    }
    #endregion

    #region STORAGE COMMAND PROJECT

    /// <summary>
    /// Creates a copy of the current project that only contains the executable public
    /// rhinocommand scripts. This project copy is created to enable local command
    /// development and debugging.
    /// </summary>
    /// <returns></returns>
    public PriviZaProject CreateRhinoProject()
    {
      // Only executable Public commands are passed in; component sources and other code types are
      // dropped. Settings, Bar, Identity and Libraries are the same instances as this project's.
      // Resources are rebuilt to point under Base.
      return new PriviZaProject(Id, Settings,
        GetCodes().OfType<PriviZaCommand>().Where(c => c.CanExecute && c.Exposure == ProjectCodeExposure.Public))
      {
        Host = Host,
        Bar = Bar,
        Identity = Identity,
        Libraries = Libraries,
        Resources = CreateRelativeResources(),
      };
    }

    /// <summary>
    /// Creates a copy of the current project without any codes, sharing the settings,
    /// identity and libraries and using relative resources.
    /// </summary>
    /// <returns></returns>
    public PriviZaProject CreateGrasshopper1Project()
    {
      // Carries the same shared instances as CreateRhinoProject but no codes at all.
      return new PriviZaProject(Id, Settings)
      {
        Host = Host,
        Bar = Bar,
        Identity = Identity,
        Libraries = Libraries,
        Resources = CreateRelativeResources(),
      };
    }

    #endregion

    #region SHARED RUNTIME SUPPORT

    /// <summary>
    /// Returns an empty string when there are no libraries or when the cache folder cannot be
    /// created; a failure is logged as a warning and not thrown. The folder is the Libraries site
    /// under the directory of the plugin type's assembly.
    /// </summary>
    public string GetLibraryBuildPath(System.Type pluginType)
    {
      // Catch when there are no libraries to compile
      if (Libraries.Count == 0)
      {
        return string.Empty;
      }

      string pluginCache = Path.GetDirectoryName(pluginType.Assembly.Location);
      string buildCachePath = PluginPackager.GetSitePath(pluginCache, PluginPackageSite.Libraries);

      try
      {
        buildCachePath.EnsureDirectory();
        return buildCachePath;
      }
      catch (System.Exception ex)
      {
        RhinoCode.Logger.Warn($"Error creating libs cache: {buildCachePath} | {ex}");
      }

      return string.Empty;
    }

    /// <summary>
    /// Get the set of platform assemblies for compiled library resources.
    /// </summary>
    public IEnumerable<Tuple<ILanguageLibrary, CompileReference>> GetLibraryReferences(
      System.Type pluginType, ProgressReporter reporter
    )
    {
      if (m_compiledLibReferences != null)
      {
        return m_compiledLibReferences;
      }

      // Counts the libraries by materialising them. An empty project caches an empty array and
      // skips the build.
      if (Libraries.ToArray().Length == 0)
      {
        return (m_compiledLibReferences = Array.Empty<Tuple<ILanguageLibrary, CompileReference>>());
      }

      // Libraries are built as Debug for the preferred target framework. BuildPath can be empty
      // when GetLibraryBuildPath could not prepare the cache folder.
      var build_context = new LibraryBuildContext(
        RhinoCode.GetPreferredTargetFramework(), BuildKind.Debug
      ) {
        ProgressReporter = reporter,
        BuildPath = GetLibraryBuildPath(pluginType)
      };

      var build_libs = new List<Tuple<ILanguageLibrary, CompileReference>>();
      // A library that fails TryBuild is logged with its diagnostics and left out. The result can
      // therefore be shorter than Libraries, and this partial list is what gets cached.
      foreach (var library in Libraries)
      {
        if (library.TryBuild(build_context, out var cr, out var diag))
        {
          build_libs.Add(new Tuple<ILanguageLibrary, CompileReference>(library, cr));
        }
        else
        {
          RhinoCode.Logger.Error($"Error building project library {library} | {diag}");
        }
      }

      m_compiledLibReferences = build_libs.ToArray();
      return m_compiledLibReferences;
    }

    /// <summary>
    /// Get the set of platform assemblies for compiled library resources.
    /// </summary>
    public IEnumerable<CompileReference> GetAssemblyReferences(System.Type pluginType)
    {
      // Nothing is compiled here. Each resource library maps to a path named by its Title under
      // the Shared site beside the plugin assembly, and the files are not checked for existence.
      if (m_compiledResReferences != null)
      {
        return m_compiledResReferences;
      }

      // Catch when there are no binary resources to get assembly references to
      if (Resources.ToArray().Length == 0)
      {
        return (m_compiledResReferences = Array.Empty<CompileReference>());
      }

      string pluginCache = Path.GetDirectoryName(pluginType.Assembly.Location);
      string cachePath = PluginPackager.GetSitePath(pluginCache, PluginPackageSite.Shared);

      var cached_resources = new List<CompileReference>();
      foreach (ProjectResource library in Resources.GetResourceLibraries())
      {
        cached_resources.Add(CompileReference.FromPath(Path.Combine(cachePath, library.Title)));
      }

      return (m_compiledResReferences = cached_resources.ToArray());
    }

    /// <summary>
    /// Creates a set of relative project resources from the current files. This makes it possible
    /// to load resources from the EMBED path while building projects locally.
    /// </summary>
    protected ProjectResources CreateRelativeResources()
    {
      // Each copy keeps its resource Id, while its URI becomes Base, a slash and the resource
      // Title. Resources can then be loaded from beside the project during local builds.
      var relativeResourceSet = new ProjectResources();
      foreach (ProjectResource resource in Resources)
      {
        relativeResourceSet.Add(new ProjectResource(
          resource.Id, new Uri($"{Base}/{resource.Title}")
        ));
      }

      return relativeResourceSet;
    }
    #endregion

    #region PACK & PREVIEW

    /// <summary>
    /// Order matters: the build folder is wiped and recreated first, because CreateBuildResources
    /// archives into it for legacy targets. Settings are copied with absolute layout, tests and
    /// build paths. Libraries, resources and codes are then cloned into a new project that still
    /// shares Bar and Identity.
    /// </summary>
    protected PriviZaProject CreateBuildProject(Host host, ProjectPackageBuild build)
    {
      // Prepare project build path
      string buildPath = CreateBuildPath(GetBuildPath(build));
      // buildPath already ends in the target slug, for example ".../rh8-win", so each target
      // builds in its own folder.
      RhinoCode.Logger.Debug("Build path " + buildPath);

      // Copy and adapt settings for the build project
      var buildSettings = new PriviZaProjectSettings(Settings)
      {
        LayoutFile = HasStorage ? Storage.TryGetAbsolute(Settings.LayoutFile) : Settings.LayoutFile,
        TestsPath = HasStorage ? Storage.TryGetAbsolute(Settings.TestsPath) : Settings.TestsPath,
        BuildPath = buildPath.ToUri()
      };

      RhinoCode.Logger.Trace($"Project host {host}");
      RhinoCode.Logger.Trace($"Project id {Id}");

      // Load libraries from local resource set
      RhinoCode.Logger.Debug("Preparing build libraries");
      // Legacy targets get an empty library set here; their libraries reach the package as
      // archived resources instead.
      PriviZaProjectLibraries clonedLibraries = CreateBuildLibraries(build);

      // Copy binary files to the libs folder
      RhinoCode.Logger.Debug("Creating build resources");
      // Legacy targets get a new set of library archives, and other targets get this project's
      // Resources instance.
      ProjectResources clonedResources = CreateBuildResources(build, buildPath);

      // Host is the host passed to Package, not the host that saved the project.
      var buildProject = new PriviZaProject
      {
        Id = Id,
        Host = host,
        Bar = Bar,
        Identity = Identity,
        Settings = buildSettings,
        Libraries = clonedLibraries,
        Resources = clonedResources
      };

      // Now create clones for code resources that will point to
      // their script source file in a relative manner
      RhinoCode.Logger.Debug("Creating build commands");
      // Codes are added straight to m_codes, so they keep the order of GetCodes.
      foreach (PriviZaProjectCode code in GetCodes())
      {
        // Commands are replaced by the clone from CreateBuildCommand. The URI, or an empty string
        // when it is null, is used only for logging.
        if (code is PriviZaCommand command)
        {
          var id = command.Uri?.ToString() ?? string.Empty;
          RhinoCode.Logger.Trace($"Packing command \"{id}\"");
          buildProject.m_codes.Add(command.CreateBuildCommand());
          continue;
        }

        // Component sources are replaced by the clone from CreateBuildComponentSource.
        if (code is PriviZaComponentSource cmpSrc)
        {
          var id = cmpSrc.Uri?.ToString() ?? string.Empty;
          RhinoCode.Logger.Trace($"Packing components \"{id}\"");
          buildProject.m_codes.Add(cmpSrc.CreateBuildComponentSource());
          continue;
        }

        // Any other code type is added as the same instance, not a clone.
        buildProject.m_codes.Add(code);
      }

      return buildProject;
    }

    /// <summary>
    /// Creates a set of source libraries from the project language libraries
    /// for non-legacy build targets.
    /// </summary>
    protected PriviZaProjectLibraries CreateBuildLibraries(ProjectPackageBuild build)
    {
      // Legacy targets get no source libraries.
      if (IsLegacyHost(build.Host))
      {
        return new PriviZaProjectLibraries();
      }

      var libraries = new PriviZaProjectLibraries();

      // Creates a independently stored set of library source code files
      foreach (ILanguageLibrary lib in Libraries.GetLanguageLibraries())
      {
        RhinoCode.Logger.Trace($"Creating source library \"{lib.Name}\"");
        // A source library is used as is, and a stored library is converted with
        // CreateSourceLibrary. Any other library type gives null and is skipped with a trace
        // message, so the result can hold fewer libraries than the project.
        LanguageSourceLibrary src = (lib as LanguageSourceLibrary)
          ?? (lib as LanguageStoredLibrary)?.CreateSourceLibrary();
        if (src == null)
        {
          RhinoCode.Logger.Trace($"Error creating source library \"{lib.Name}\"");
          continue;
        }

        RhinoCode.Logger.Trace($"Added source library \"{lib.Name}\"" +
          $" with { lib.GetCodes().Count() } codes");
        libraries.Add(src);
      }

      return libraries;
    }

    /// <summary>
    /// Creates the project resources used by the build project. For legacy targets the
    /// libraries are archived to the build site.
    /// </summary>
    protected ProjectResources CreateBuildResources(ProjectPackageBuild build, string buildPath)
    {
      // For legacy targets the result holds only the library archives, each created under the
      // Libraries site of the build path. The project's own resources are not carried over, and a
      // library that fails to archive is traced and left out.
      if (IsLegacyHost(build.Host))
      {
        // This method archives the library contents to the build site at library build path.
        // This is only used to produce library binaries on Rhino 7 projects.
        string libraryBuildPath = PluginPackager.GetSitePath(buildPath, PluginPackageSite.Libraries);

        RhinoCode.Logger.Debug("Packing resources for Rhino 7 @ " + libraryBuildPath);
        libraryBuildPath.EnsureDirectory();

        var archivedResources = new ProjectResources();
        foreach (ILanguageLibrary lib in Libraries)
        {
          RhinoCode.Logger.Trace("Packing library \"" + lib.Name + "\"");
          if (lib.TryArchive(libraryBuildPath, out string archivedResource))
          {
            RhinoCode.Logger.Trace("Packed library \"" + lib.Name + "\" @ " + archivedResource);
            archivedResources.Add(archivedResource);
          }
          else
          {
            RhinoCode.Logger.Trace("Error packing library \"" + lib.Name + "\"");
          }
        }

        return archivedResources;
      }

      // Non-legacy targets reuse this project's resource set unchanged.
      return Resources;
    }

    /// <summary>
    /// With storage, the build path is resolved to an absolute path through the storage and the
    /// target slug is appended, for example "&lt;absolute build path&gt;/rh8-win". Without storage,
    /// only an absolute Settings.BuildPath is accepted; a relative one throws ProjectBuildException
    /// naming the combined path.
    /// </summary>
    protected string GetBuildPath(ProjectPackageBuild build)
    {
      if (HasStorage)
      {
        var storageAbsPath = Storage.TryGetAbsolute(Settings.BuildPath);
        return Path.Combine(storageAbsPath.ToNormPath(), build.Slug);
      }

      var unsafePath = Path.Combine(Settings.BuildPath.ToNormPath(), build.Slug);
      if (Settings.BuildPath.IsAbsoluteUri)
      {
        return unsafePath;
      }

      // There is no storage to build into and the build path is relative
      throw new ProjectBuildException(
        string.Format(Localization.LocalizeString(
          "Build path is not an absolute path: {0}", 28
        ), unsafePath)
      );
    }

    /// <summary>
    /// Any existing folder is deleted recursively, so earlier output for the same slug is lost. Any
    /// IO failure is logged with its details and rethrown as a ProjectBuildException that carries
    /// only the localized message.
    /// </summary>
    protected static string CreateBuildPath(string path)
    {
      try
      {
        if (Directory.Exists(path))
        {
          Directory.Delete(path, true);
        }
        Directory.CreateDirectory(path);
        return path;
      }
      catch (System.Exception ex)
      {
        RhinoCode.Logger.Error($"Error preparing build directory | {ex}");
        throw new ProjectBuildException(Localization.LocalizeString("Error preparing build directory", 24));
      }
    }
    #endregion

    #region READ & WRITE

    /// <summary>
    /// Overridable factory for the instance that Write fills and serializes.
    /// </summary>
    protected virtual PriviZaProject CreateSerializationProject() => new PriviZaProject();

    /// <summary>
    /// Overridable so a subclass can deserialize into its own project type; Read uses the result as
    /// the source of every field.
    /// </summary>
    protected virtual PriviZaProject DeserializeProject(StorageCharData charData)
    {
      return JsonStream.Read<PriviZaProject>(charData.Characters);
    }

    /// <summary>
    /// Only URIs matching the .rhproj filter are serialized; any other URI, including .rhc,
    /// produces StorageData.Empty. The written copy shares Settings, Identity and Bar with this
    /// project, but libraries, resources and codes are rewritten relative to the project's folder.
    /// </summary>
    protected override StorageData Write(StorageState currentState, StorableSerializerContext context)
    {
      if (BasePriviZaProjectServer.RHProjStorageFilter.Matches(currentState.Uri))
      {
        // Prepare a copy of the @this project that is adapted for serialization
        // with paths relative to the project location.
        var projectLocation = currentState.Uri.GetParentUri();
        var serialized_prog = CreateSerializationProject();

        serialized_prog.Id = Id;
        serialized_prog.Host = Host;
        serialized_prog.Bar = Bar;
        serialized_prog.Identity = Identity;
        serialized_prog.Settings = Settings;
        serialized_prog.Libraries = Libraries.ToRelative(projectLocation);
        serialized_prog.Resources = Resources.ToRelativeResources(projectLocation);
        // Each code is made relative, and the cast requires ToRelativeCode to return a
        // PriviZaProjectCode; any other type throws InvalidCastException.
        serialized_prog.m_codes = GetCodes()
          .Select(c => ((PriviZaProjectCode)c.ToRelativeCode(projectLocation))).ToList();

        return new StorageCharData(JsonStream.Write(serialized_prog));
      }

      // Other path types are not written
      return StorageData.Empty;
    }

    /// <summary>
    /// A .rhproj source replaces this project's fields and codes with the deserialized ones, turned
    /// back into absolute paths. A .rhc source is imported through LoadLegacyProject, which adds to
    /// the current state. Any other URI leaves the project unchanged.
    /// </summary>
    protected override void Read(StorageState currentState)
    {
      // These values are used for updating relationships
      // among project resource and script codes.
      var projectLocation = currentState.Uri.GetParentUri();

      // The raw storage data is wrapped once and used by both format branches.
      var readerData = new StorageCharData(currentState.Data);

      if (BasePriviZaProjectServer.RHProjStorageFilter.Matches(currentState.Uri))
      {
        PriviZaProject deserialized_prog = DeserializeProject(readerData);

        Id = deserialized_prog.Id;
        Host = deserialized_prog.Host;
        Bar = deserialized_prog.Bar;
        Identity = deserialized_prog.Identity;
        Settings = deserialized_prog.Settings;
        Libraries = deserialized_prog.Libraries.ToAbsolute(projectLocation);
        Resources = deserialized_prog.Resources.ToAbsoluteResources(projectLocation);

        // Existing codes are cleared first so that reading replaces the code list instead of
        // appending to it.
        m_codes.Clear();
        foreach (var codeEntry in deserialized_prog.m_codes
          .Select(c => ((PriviZaProjectCode)c.ToAbsoluteCode(projectLocation))))
        {
          m_codes.Add(codeEntry);
        }
      }
      else if (BasePriviZaProjectServer.RHCStorageFilter.Matches(currentState.Uri))
      {
        LoadLegacyProject(projectLocation, readerData);
      }
    }

    // Create a special end user exception when writing to the legacy format.
    protected override ProjectReadOnlyStorageException
      CreateReadOnlyFilterException(IStorageFilter filter)
    {
      // Recognises the legacy filter by the "*.rhc" text in its description. Other filters fall
      // back to the base exception.
      if (filter.Description.Contains("*.rhc"))
      {
        return new ProjectReadOnlyStorageException(filter, Localization.LocalizeString(
          "Can not write legacy *.rhc format. Save as *.rhproj", 30
        ));
      }

      return base.CreateReadOnlyFilterException(filter);
    }

    /// <summary>
    /// Helper method to import the RhinoScriptCompiler properties into this project.
    /// </summary>
    protected void LoadLegacyProject(Uri projectUri, StorageCharData data)
    {
      // With a null XmlResolver, no external DTDs or entities are fetched while the document
      // loads. LoadXml throws XmlException on malformed text.
      var projectXML = new XmlDocument { XmlResolver = null };
      projectXML.LoadXml(data.Characters);
      // The RhinoScriptCompilerProject root element is required. The Plugin and Commands sections
      // below are both optional.
      XmlNode? projectNode = projectXML.SelectSingleNode("RhinoScriptCompilerProject");
      if (projectNode == null)
      {
        throw new StorageException(Localization.LocalizeString(
          "Bad RhinoScriptCompiler project format", 60
        ));
      }

      XmlNode? pluginNode = projectNode.SelectSingleNode("Plugin");
      XmlNode? commandsNode = projectNode.SelectSingleNode("Commands");

      if (pluginNode != null)
      {
        XmlNode? nameNode = pluginNode.SelectSingleNode("PluginName");
        if (nameNode != null)
        {
          // Each identity field is overwritten only when its node is present, so missing nodes
          // keep the current values.
          Identity.Name = nameNode.InnerText;
        }

        XmlNode? descriptionNode = pluginNode.SelectSingleNode("Description");
        if (descriptionNode != null)
        {
          Identity.Description = descriptionNode.InnerText;
        }

        XmlNode? urlNode = pluginNode.SelectSingleNode("URL");
        if (urlNode != null)
        {
          // The URL is applied only when its text converts to a Uri.
          Uri? uri = urlNode.InnerText.ToUri();
          if (uri != null) Identity.Url = uri;
        }

        XmlNode? copyrightNode = pluginNode.SelectSingleNode("CopyrightMessage");
        if (copyrightNode != null)
        {
          Identity.Copyright = copyrightNode.InnerText;
        }

        // Load publisher identity for the plugin. The only piece
        // of information that is required is the author's email
        // since otherwise the package cannot be pushed as is.
        string pubEmail = string.Empty;
        // The other publisher fields default to empty strings and the website to null.
        string pubName = string.Empty;
        string pubTel = string.Empty;
        string pubAddress = string.Empty;
        string pubCountry = string.Empty;
        Uri? pubUrl = null;

        XmlNode? authorEmNode = pluginNode.SelectSingleNode("AuthorEmail");
        if (authorEmNode != null) pubEmail = authorEmNode.InnerText;

        XmlNode? authorNameNode = pluginNode.SelectSingleNode("AuthorName");
        if (authorNameNode != null) pubName = authorNameNode.InnerText;

        XmlNode? authorTelNode = pluginNode.SelectSingleNode("AuthorPhone");
        if (authorTelNode != null) pubTel = authorTelNode.InnerText;

        XmlNode? authorAddressNode = pluginNode.SelectSingleNode("AuthorAddress");
        if (authorAddressNode != null) pubAddress = authorAddressNode.InnerText;

        XmlNode? authorCountryNode = pluginNode.SelectSingleNode("AuthorCountry");
        if (authorCountryNode != null) pubCountry = authorCountryNode.InnerText;

        XmlNode? authorWebsiteNode = pluginNode.SelectSingleNode("AuthorWebsite");
        if (authorWebsiteNode != null)
        {
          Uri? uri = authorWebsiteNode.InnerText.ToUri();
          if (uri != null) pubUrl = uri;
        }

        XmlNode? versionNode = pluginNode.SelectSingleNode("SemanticVersion");
        // A SemanticVersion that does not parse leaves Identity.Version unchanged.
        if (versionNode != null && VersionNumber.TryParse(versionNode.InnerText, out var ver))
        {
          int major = ver.Major;
          int minor = ver.Minor;
          int patch = ver.Patch;
          string prerelease = ver.Prerelease;
          int build = ver.Build;

          ProjectVersion version_project;
          // A negative component counts as absent: a non-negative build gives the full five-part
          // version, a non-negative patch without a build gives four parts, and otherwise only
          // major.minor is kept.
          if (build >= 0)
            version_project = new ProjectVersion(major, minor, patch, prerelease, build);
          else if (patch >= 0)
            version_project = new ProjectVersion(major, minor, patch, prerelease);
          else
            version_project = new ProjectVersion(major, minor);

          Identity.Version = version_project;
        }

        // The publisher is replaced whenever a Plugin section exists, even if none of the author
        // nodes were present.
        Identity.Publisher = new PublisherIdentity(
          pubEmail, pubName, null, pubTel, pubAddress, pubCountry, pubUrl
        );

        // In RhinoScriptCompiler v3+ this setting can make the plugin Rhino 7
        // compatible. We set this for re-saved projects.
        XmlNode? minVersionNode = pluginNode.SelectSingleNode("MinimumRhinoVersion");
        // System.Version throws on text it cannot parse. Only major 7 switches the target; any
        // other major keeps the current PackageBuild.
        if (minVersionNode != null && new Version(minVersionNode.InnerText).Major == 7)
        {
          Settings.PackageBuild = s_r7Target;
        }
      }

      if (commandsNode != null)
      {
        // A Command entry without a Path, or with a Path that does not convert to a Uri, is
        // skipped without error.
        XmlNodeList? commands = commandsNode.SelectNodes("Command");
        if (commands != null)
        {
          foreach (XmlNode commandNode in commands)
          {
            XmlNode? pathNode = commandNode.SelectSingleNode("Path");
            XmlNode? nameNode = commandNode.SelectSingleNode("Name");
            XmlNode? typeNode = commandNode.SelectSingleNode("Type");

            if (pathNode != null)
            {
              if (pathNode.InnerText.ToUri(UriKind.RelativeOrAbsolute) is Uri path)
              {
                if (!path.IsAbsoluteUri)
                {
                  // A relative command path is resolved against projectUri, which Read passes as
                  // the folder containing the .rhc file.
                  path = new Uri(projectUri, path);
                }

                string? commandName = nameNode?.InnerText;

                var kind = PriviZaCommandKind.Normal;
                // The text maps to a command kind; a missing or unrecognised Type keeps Normal.
                switch (typeNode?.InnerText)
                {
                  case "Hidden":
                    kind = PriviZaCommandKind.Hidden;
                    break;
                  case "Transparent":
                    kind = PriviZaCommandKind.Transparent;
                    break;
                  case "TransparentAndHidden":
                    kind = PriviZaCommandKind.TransparentAndHidden;
                    break;
                }

                PriviZaCommand command;

                // A missing or empty Name uses the constructor without a name.
                if (string.IsNullOrEmpty(commandName))
                {
                  command = new PriviZaCommand(kind, path);
                }
                else
                {
                  command = new PriviZaCommand(kind, path, commandName);
                }

                // Commands detected as Python are pinned to Python 2.
                if (LanguageSpec.Python.Matches(command.LanguageSpec))
                {
                  command.SetLanguageSpec(LanguageSpec.Python2);
                }

                // Add appends to the codes already present, so importing into a non-empty project
                // keeps its existing codes.
                Add(command);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Host and bar are both optional. A missing "host" entry leaves Host as None, which Package
    /// later rejects. The base class reads the remaining project data afterwards.
    /// </summary>
    public override void Read(IReader reader)
    {
      // BUILD: HOST
      if (reader.TryRead<Host>("host", out Host host))
      {
        Host = host;
      }

      // UI: BAR
      if (reader.TryRead<PriviZaUIBar>("bar", out var bar))
      {
        Bar = bar;
      }

      base.Read(reader);
    }

    /// <summary>
    /// Host is written only when it is not None and the bar only when it differs from
    /// PriviZaUIBar.None. This matches the optional TryRead calls in Read(IReader).
    /// </summary>
    public override void Write(IWriter writer)
    {
      if (Host.None != Host)
      {
        writer.Write("host", Host);
      }
      if (PriviZaUIBar.None != Bar)
      {
        writer.Write("bar", Bar);
      }

      base.Write(writer);
    }
    #endregion
  }
}
