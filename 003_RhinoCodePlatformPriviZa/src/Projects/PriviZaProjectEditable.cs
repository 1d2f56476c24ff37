using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Serialization.Json;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Display;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.Projects.Toolbars;

namespace RhinoCodePlatform.PriviZa.Projects
{
  /// <summary>
  /// Represents an editable Rhino 3D project.
  /// </summary>
  public sealed class PriviZaProjectEditable : RhinoCodePlatform.Projects.PriviZaProject
  {
    #region static methods and fields

    private static readonly string s_noDeletePaths;
    private static readonly string s_onlyGHFiles;

    private static readonly RhinoCodePlatform.Projects.PriviZaProjectPath s_commandsPath;
    private static readonly RhinoCodePlatform.Projects.PriviZaProjectPath s_commandsPathR7;
    private static readonly RhinoCodePlatform.Projects.PriviZaProjectPath s_compsPath;

    #endregion

    #region Rhino7 classes

    private abstract class BitmapGrid : Eto.Drawing.Bitmap
    {
      protected readonly Eto.Drawing.Size m_tileSize = Eto.Drawing.Size.Empty;

      protected readonly int m_columns = 1;
      protected readonly int m_tileCount = 1;

      /// <summary>
      /// The bitmap size is the tile grid: for example, 3 rows by 50 columns of 24-pixel tiles
      /// gives 1200 x 72 pixels.
      /// </summary>
      protected BitmapGrid(int rows, int columns, Eto.Drawing.Size tileSize, Eto.Drawing.PixelFormat pixelFormat) : base(
        (tileSize.Width * columns), ((tileSize.Height * rows)), pixelFormat)
      {
        m_columns = columns;
        m_tileSize = tileSize;
        m_tileCount = rows * columns;
      }

      /// <summary>
      /// Draws <paramref name="image"/> into the tile at <paramref name="index"/>, tiles counted row by row.
      /// </summary>
      protected void AddImage(Eto.Drawing.Image image, int index)
      {
        using var graphics = new Eto.Drawing.Graphics(this);
        graphics.DrawImage(image, (index % m_columns) * m_tileSize.Width, (index / m_columns) * m_tileSize.Height, m_tileSize.Width, m_tileSize.Height);
      }
    }

    private sealed class Rhino7IconSection : BitmapGrid, ILegacyBitmapSection
    {
      private const int MAX_COLS = 50;

      #region static properties

      public static Rhino7IconSection Empty { get; } = new Rhino7IconSection();

      #endregion

      private Rhino7IconSection() : base(1, 1, new Eto.Drawing.Size(1, 1), Eto.Drawing.PixelFormat.Format32bppRgba)
      { }
      /// <summary>
      /// Lays out up to MAX_COLS tiles per row. For example, count 120 gives 3 rows of 50 columns
      /// and count 7 gives 1 row of 7. When count is an exact multiple of 50 an extra empty row is
      /// still allocated. A count of 0 would give a 0-wide bitmap, which is why callers check count
      /// &gt; 0.
      /// </summary>
      public Rhino7IconSection(int count, int size) : base(
        (count / MAX_COLS) + 1,
        ((((count / MAX_COLS) + 1) > 1) ? MAX_COLS : count),
        new Eto.Drawing.Size(size, size),
        Eto.Drawing.PixelFormat.Format32bppRgba)
      { }

      public void AddImage(Bitmap bitmap, int index)
      {
        base.AddImage(new Eto.Drawing.Bitmap(bitmap.Bytes), index);
      }

      public byte[] GetData()
      {
        return this.ToByteArray(Eto.Drawing.ImageFormat.Png);
      }

      public void Write(IWriter writer)
      {
        new LegacyBitmapSection(this).Write(writer);
      }

      // The section is only written into a Rhino 7 plug-in's toolbar; nothing reads one back.
      void ISerializable.Read(IReader reader) => throw new NotSupportedException("A Rhino 7 icon section is only written");
    }

    private sealed class Rhino7IconGroup : LegacyBitmapGroup<Rhino7IconSection>
    {
      #region static fields and properties

      public static Rhino7IconGroup Empty { get; } = new Rhino7IconGroup();

      #endregion

      [DataConstructor]
      private Rhino7IconGroup() : base(Rhino7IconSection.Empty, Rhino7IconSection.Empty, Rhino7IconSection.Empty) { }
      public Rhino7IconGroup(int count)
      {
        S = new Rhino7IconSection(count, LegacyBitmapGroup<Rhino7IconSection>.Size_S);
        N = new Rhino7IconSection(count, LegacyBitmapGroup<Rhino7IconSection>.Size_N);
        L = new Rhino7IconSection(count, LegacyBitmapGroup<Rhino7IconSection>.Size_L);
      }
    }

    private sealed class Rhino7ImageSet : ImageSet<Rhino7IconGroup, Rhino7IconGroup>, ILegacyBitmapSet
    {
      #region static fields and properties

      public static Rhino7ImageSet Empty { get; } = new Rhino7ImageSet();

      #endregion

      #region interface implementers

      bool ILegacyBitmapSet.HasImage => base.HasImage;

      ILegacyBitmapGroup ILegacyBitmapSet.Light => (ILegacyBitmapGroup)Light;
      ILegacyBitmapGroup ILegacyBitmapSet.Dark => (ILegacyBitmapGroup)Dark;

      #endregion

      [DataConstructor]
      private Rhino7ImageSet() : base(Rhino7IconGroup.Empty, Rhino7IconGroup.Empty) { }
      public Rhino7ImageSet(Rhino7IconGroup light, Rhino7IconGroup dark) : base(light, dark) { }

      public override void Read(IReader reader)
      {
        if (reader.TryRead<Rhino7IconGroup>("light", out var light))
        {
          Light = light;
        }
        if (reader.TryRead<Rhino7IconGroup>("dark", out var dark))
        {
          Dark = dark;
        }
      }
      /// <summary>
      /// Groups without images are skipped, so Read must tolerate either key being absent; it then
      /// keeps the empty defaults.
      /// </summary>
      public override void Write(IWriter writer)
      {
        if (Light.HasImage)
        {
          writer.Write("light", Light);
        }
        if (Dark.HasImage)
        {
          writer.Write("dark", Dark);
        }
      }
    }

    #endregion

    #region Project overrides

    public override IProjectServer Server
    {
      get => PriviZaProjectServer.Instance;
    }

    #endregion

    /// <summary>
    /// Defaults target the running Rhino major version, labelled for example "PriviZa (8.*)" with
    /// the tag "rh8", and the public Yak server.
    /// </summary>
    [DataConstructor]
    public PriviZaProjectEditable() : base()
    {
      Host = new Host("PriviZa", new HostVersion(RhinoApp.Version));
      Settings = new PriviZaProjectSettings(
        new ProjectPackageBuild(
          $"PriviZa ({RhinoApp.Version.Major}.*)",
          "PriviZa",
          new HostVersionSpec(RhinoApp.Version.Major),
          default,
          default,
          $"rh{RhinoApp.Version.Major}"),
        PriviZaYakRemoteServer.Empty("teltera.yak.public", Localization.LocalizeString("TelteRa Yak Server (yak.priviza.com)", 44)));
    }

    static PriviZaProjectEditable()
    {
      s_noDeletePaths = Localization.LocalizeString("Can not delete project path.", 122);
      s_onlyGHFiles = Localization.LocalizeString("Only Grasshopper files are supported under this path.", 123);

      s_commandsPath = new PriviZaProjectPath(
        RhinoCommandsPathId,
        new Uri($"{Localization.LocalizeString("Commands", 55)}/", UriKind.Relative),
        s_rhpLangSpecs_8,
        true,
        false);
      s_commandsPathR7 = new PriviZaProjectPath(
        RhinoCommandsPathId,
        new Uri($"{Localization.LocalizeString("Commands", 56)}/", UriKind.Relative),
        s_rhpLangSpecs_7,
        true,
        false);
      s_compsPath = new PriviZaProjectPath(
        GrasshopperPathId,
        new Uri($"{Localization.LocalizeString("Components", 57)}/", UriKind.Relative),
        ScriptSpecs.Grasshopper1,
        true,
        false);
    }

    #region ILibrary implementation (overriden Project)

    public override PriviZaProjectCode Add(PriviZaProjectCode code)
    {
      // Incoming codes are always stored as editable commands. Plain commands are wrapped, and any
      // other code is wrapped with a default command argument.
      var codeEditable = code is PriviZaCommandEditable cmdEditable
        ? cmdEditable
        : code is RhinoCodePlatform.Projects.PriviZaCommand cmd
          ? new PriviZaCommandEditable(cmd)
          : new PriviZaCommandEditable(default, code);
      // Titles must be unique across all codes; a duplicate throws before anything is added.
      if (GetCodes().Any(ce => ce.Title == codeEditable.Title))
      {
        throw new LibraryCodeExistsException(codeEditable);
      }
      LockAndAdd(codeEditable);

      return codeEditable;
    }
    /// <summary>
    /// Only Grasshopper-language code may be added under the components path. Any other path falls
    /// through to the command Add.
    /// </summary>
    public override PriviZaProjectCode Add(PriviZaProjectPath path, PriviZaProjectCode code)
    {
      if (s_compsPath.Equals(path))
      {
        if (ScriptSpecs.Grasshopper.Matches(code.LanguageSpec))
        {
          var source = new PriviZaComponentSourceEditable(code);
          LockAndAdd(source);
          return source;
        }
        else throw new ProjectException(s_onlyGHFiles);
      }

      return Add(code);
    }
    public override PriviZaProjectCode Relink(Guid id, Uri uri)
    {
      var code = FindCode(id);
      if (code is null)
      {
        throw new LibraryCodeMissingException(id);
      }
      code.Relink(uri);
      return code;
    }
    public override PriviZaProjectCode Remove(Guid id)
    {
      var code = FindCode(id);
      if (code is null)
      {
        throw new LibraryCodeMissingException(id);
      }
      LockAndRemove(id);
      return code;
    }
    /// <summary>
    /// Only component source paths can be removed. Other paths throw, and a source path with no
    /// matching source does nothing.
    /// </summary>
    public void Remove(PriviZaProjectPath path)
    {
      if (IsComponentSourcePath(path))
      {
        var code = GetComponentSourceAtPath(path);
        if (code is not null)
        {
          Remove(code.Id);
          return;
        }
      }
      else
      {
        throw new ProjectException(s_noDeletePaths);
      }
    }

    protected override IEnumerable<RhinoCodePlatform.Projects.PriviZaProjectPath> SafeGetPaths()
    {
      yield return m_rootPath;
    }
    protected override IEnumerable<RhinoCodePlatform.Projects.PriviZaProjectPath> SafeGetPaths(PriviZaProjectPath path)
    {
      var isRoot = path.IsRoot;
      if (isRoot)
      {
        foreach (var cp in GetRootPaths())
          yield return cp;
      }
      // Expanding the root or the components path also yields every category path of every source,
      // so the whole component tree appears at once.
      var isCompPath = s_compsPath.Equals(path);  // components wants all category paths when expanded
      if (isRoot || isCompPath)
      {
        foreach (var cp in GetComponentSourcePaths())
        {
          yield return cp;
          foreach (var scp in GetComponentSourceCategoryPaths(cp))
          {
            yield return scp;
          }
        }
      }
      if (IsComponentSourcePath(path))
      {
        foreach (var scp in GetComponentSourceCategoryPaths(path))
        {
          yield return scp;
        }
      }
    }

    /// <summary>
    /// Commands are marked with their support state each time codes are enumerated, so the state
    /// follows the current build settings.
    /// </summary>
    protected override IEnumerable<RhinoCodePlatform.Projects.PriviZaProjectCode> SafeGetCodes()
    {
      //any code, that is a command,
      //will receive update information when
      //the platform is SupportedBy the current platform
      //and marked as IsSupported - this IS a bit fuzzy, but executables are exactly this
      foreach (var code in base.SafeGetCodes())
      {
        if (code is PriviZaCommandEditable command)
        {
          command.SetSupported(this);
        }
        yield return code;
      }
    }
    protected override IEnumerable<PriviZaProjectCode> SafeGetCodes(PriviZaProjectPath path)
    {
      if (s_commandsPath.Equals(path))
        return SafeGetCodes().OfType<PriviZaCommandEditable>();
      if (s_compsPath.Equals(path))
      {
        // The sequences are materialised with ToArray, so the source and category lists are fixed
        // before the components are enumerated.
        return GetComponentSourcePaths().ToArray().SelectMany(cp => GetComponentSourceCategoryPaths(cp)).ToArray().SelectMany(cp => GetComponentsAt(cp));
      }
      if (IsComponentSourcePath(path))
      {
        return GetComponentSourceCategoryPaths(path).ToArray().SelectMany(cp => GetComponentsAt(cp));
      }
      if (IsCategoryPath(path))
      {
        return GetComponentsAt(path);
      }
      return Enumerable.Empty<PriviZaProjectCode>();
    }

    protected override IEnumerable<PriviZaProjectPath> SafeTraversePaths(PriviZaProjectPath path)
    {
      if (path.Uri.Equals(m_rootUri))
      {
        foreach (var p in GetRootPaths())
          yield return p;
      }
      else if (s_compsPath.Equals(path))
      {
        foreach (var cp in GetComponentSourcePaths())
          yield return cp;
      }
      else if (IsComponentSourcePath(path))
      {
        foreach (var cp in GetComponentSourceCategoryPaths(path))
          yield return cp;
      }
    }
    protected override IEnumerable<PriviZaProjectCode> SafeTraverseCodes(PriviZaProjectPath path)
    {
      if (s_commandsPath.Equals(path))
        return GetCodes().OfType<Projects.PriviZaCommandEditable>();
      if (IsCategoryPath(path))
      {
        return GetComponentsAt(path);
      }
      return Enumerable.Empty<PriviZaProjectCode>();
    }

    protected override void OnEventsEnabled()
    {
      base.OnEventsEnabled();

      //we need to ensure, that all already added sources watch,
      //for updates - see RH-55206
      foreach (var source in GetCodes().OfType<PriviZaComponentSourceEditable>())
      {
        source.BeginWatch();
      }
    }
    protected override void OnEventsDisabled()
    {
      base.OnEventsDisabled();

      //the project has disabled eventing,
      //so we need to disable all watches for
      //all added sources - see RH-55206
      foreach (var source in GetCodes().OfType<PriviZaComponentSourceEditable>())
      {
        source.EndWatch();
      }
    }

    private IEnumerable<PriviZaProjectPath> GetRootPaths()
    {
      // Hosts from major version 8 on use the R8 commands path and language specs; older hosts use
      // the R7 variant.
      if (Settings.PackageBuild.Host.Version.Major >= 8)
        yield return s_commandsPath;
      else
        yield return s_commandsPathR7;

      yield return s_compsPath;
    }
    private IEnumerable<PriviZaProjectPath> GetComponentSourcePaths()
    {
      foreach (var source in GetComponentSources())
      {
        yield return new PriviZaProjectPath(
          GrasshopperComponentSourceId,
          source.Uri,
          source.LanguageSpec,
          false,
          true);
      }
    }
    private IEnumerable<PriviZaProjectPath> GetComponentSourceCategoryPaths(PriviZaProjectPath path)
    {
      var code = GetComponentSourceAtPath(path);
      if (code is not null)
      {
        foreach (var component in code.GetEditableComponents().DistinctBy(c => c.SubCategory))
        {
          //this looks a bit funky, but we need the correct component category path
          //for which the component is added.
          var cpath = new PriviZaProjectPath(
            GrasshopperComponentCategoryId,
            new Uri($"{s_compsPath.Uri}{code.Uri.GetName()}/{component.SubCategory}/?source={code.Uri}", UriKind.Relative),
            true,
            true);
          yield return cpath;
        }
      }
    }

    /// <summary>
    /// Category paths carry the source URI after "source=". Only the text after the first '=' is
    /// used, so a source URI that itself contains '=' will not match.
    /// </summary>
    public PriviZaComponentSourceEditable? GetComponentSourceAtPath(PriviZaProjectPath path)
    {
      var uriStr = path.Uri.ToString();
      if (uriStr.Contains("source="))
      {
        uriStr = uriStr.Split('=')[1];
      }

      var scode = GetComponentSources().FirstOrDefault(c => c.Uri.ToString() == uriStr);
      if (scode is PriviZaComponentSourceEditable x)
      {
        return x;
      }

      return null;
    }

    private IEnumerable<PriviZaProjectCode> GetComponentsAt(PriviZaProjectPath path)
    {
      // Category paths end in "/", so they have no extension. A path with an extension, such as a
      // .gh source, yields no components here.
      if (string.IsNullOrEmpty(path.Uri.GetExtension()))
      {
        var subcategory = path.Uri.GetNameWithoutSeparator();
        var code = GetComponentSourceAtPath(path);
        if (code is not null)
        {
          foreach (var component in code.GetEditableComponents().Where(s => subcategory == s.SubCategory))
          {
            component.SetSupported(this);
            yield return component;
          }
        }
      }
    }

    private static bool IsComponentSourcePath(PriviZaProjectPath path)
    {
      return GH_ArchiveIO.IsGrasshopperArchive(path.Uri);
    }
    private static bool IsCategoryPath(PriviZaProjectPath path)
    {
      return path.Uri.ToString().Contains("source=");
    }

    #endregion

    #region PackageProject implementation

    /// <summary>
    /// Gets the collection of system-wide existing Rhino 3D build targets.
    /// </summary>
    public override IEnumerable<ProjectPackageBuild> PackageBuilds
    {
      get
      {
        try
        {
          return GetBuildTargets();
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error querying build targets from NuGet | {ex}");
          throw;
        }
      }
    }
    /// <summary>
    /// Gets the collection of user-wide defined package server destinations
    /// from Rhino's GeneralSettings AND publicly available Yak servers like test server.
    /// </summary>
    public override IEnumerable<ProjectPackageServer> PackageServers
    {
      get
      {
        if (PriviZaYakRemoteServer.TryCreate(new Uri("https://yak.priviza.com/"), "teltera.yak.public", Localization.LocalizeString("TelteRa Yak Server (yak.priviza.com)", 45), out var server))
        {
          yield return server;
        }

        if (PriviZaYakRemoteServer.TryCreate(new Uri("https://test.yak.priviza.com/"), "teltera.yak.test", Localization.LocalizeString("TelteRa Yak Test Server (test.yak.priviza.com)", 46), out var testServer))
        {
          yield return testServer;
        }

        // Package manager sources are separated by ';'. Entries that TryCreate rejects, such as
        // empty ones, are skipped.
        foreach (var source in Rhino.ApplicationSettings.PackageManagerSettings.Sources.Split(';'))
        {
          if (PriviZaYakLocalServer.TryCreate(source, source, source, out var localserver))
            yield return localserver;
        }
      }
    }

    public override void Preview(
      Host host,
      ProjectPackageBuild build,
      IProgress<ProgressReport> progress)
    {
      var buildPath = GetBuildPath(build);

      var pkgPath = System.IO.Path.Combine(buildPath, $"{Identity.Name}.rhp");
      var compPath = System.IO.Path.Combine(buildPath, $"{Identity.Name}.Components.gha");

      if (!PriviZaProjectServer.Instance.TryPreview(
        pkgPath, compPath))
      {
        throw new ProjectPreviewException($"Error previewing {Identity.Name} build at {pkgPath}");
      }
    }
    public override async Task Publish(
      Host host,
      ProjectPackageBuild build,
      ProjectPackageServer server,
      IProgress<ProgressReport> progress)
    {
#if OTHER_VERSION
      // create yak package and share
      progress.Report(new ProgressReport("Create yak package.", 100 / 5));
      NodeReport report;
      Uri[] uris;
      try
      {
        var (rep, paths) = BuildPackage(host, build, server, progress);
        (report, uris) = (rep, paths);
      }
      catch (Exception ex)
      {
        throw new ProjectException($"Project build failed.", ex);
      }

      progress.Report(new ProgressReport("Push yak package.", 100 / 5));
      // A non-zero exit code from the push is raised with the push's standard output as the
      // detail, and the first package path is shown in the status bar.
      if (report.ExitCode != 0)
      {
        RhinoCode.RhinoStatus = $"{uris[0].LocalPath}";
        throw new ProjectException("Yak Push failed.", DumpReport(report));
      }

      progress.Report(new ProgressReport("Pushed yak package.", 100 / 5));

      return;

      static string DumpReport(NodeReport report)
      {
        var lines = report.StdOut;
        return string.Join("\n", lines);
      }
#else
      await Task.CompletedTask;
      throw new ProjectPublishException("Publishing a package is not in this build: its package builder (BuildPackage, NodeReport) is of another version.");
#endif
    }

    /// <summary>
    /// Lists targets from the running major version down to 8, then at most ten version-7 targets.
    /// If the running version is below 8, only the version-7 targets appear.
    /// </summary>
    private static IEnumerable<ProjectPackageBuild> GetBuildTargets()
    {
      for (var major = RhinoApp.Version.Major; major >= 8; major--)
      {
        foreach (var target in GetRhinoBuildTargets(major))
          yield return target;
      }
      foreach (var target in GetRhinoBuildTargets(7).Take(10))
      {
        yield return target;
      }
    }

    /// <summary>
    /// For each major version this yields a generic target and an OS-specific one, then pairs for
    /// each minor version found among the RhinoCommon NuGet packages, in reverse order. Minor 0 is
    /// skipped because it duplicates the generic target.
    /// </summary>
    private static IEnumerable<ProjectPackageBuild> GetRhinoBuildTargets(int major)
    {
      var os = RhinoCode.TargetOS;

      yield return CreateBuildTarget(major);
      yield return CreateBuildTarget(major, RhinoCode.TargetOS);

      var pkgs = NuGetEnvirons.GetPackageVersions(new PackageSpec($"RhinoCommon=={major}"));
      foreach (var version in pkgs.Reverse())
      {
        if (version.Minor != 0)
        {
          yield return CreateBuildTarget(major, version.Minor);
          yield return CreateBuildTarget(major, version.Minor, os);
        }
      }
    }

    #endregion

    #region Storage

    protected override RhinoCodePlatform.Projects.PriviZaProject CreateSerializationProject() => new PriviZaProjectEditable();
    protected override RhinoCodePlatform.Projects.PriviZaProject DeserializeProject(StorageCharData charData) => JsonStream.Read<PriviZaProjectEditable>(charData.Characters);

    protected override StorageData Write(StorageState currentState, StorableSerializerContext context)
    {
      // create images according the the new image api
      var pkgImages = RenderedSet.Empty;
      var pkgImagesRhinoAssembly = RenderedSet.Empty;

      var categoryImages = RenderedSet.Empty;

      // Images that fail to render stay Bitmap.Empty, so an image set may be partly empty. Only
      // the light Rhino-assembly image becomes the ICO.
      if (Identity.Image.HasImage)
      {
        var pkgImgLight = Bitmap.Empty;
        var pkgImgDark = Bitmap.Empty;
        var pkgImgLightRhinoAssembly = Bitmap.Empty;
        var pkgImgDarkRhinoAssembly = Bitmap.Empty;

        var categoryImgLight = Bitmap.Empty;
        var categoryImgDark = Bitmap.Empty;

        if (Identity.Image.Light is Svg svgLight)
        {
          _ = PriviZaProjectServer.TryRenderSvg(svgLight, YakPackageIconSize, out pkgImgLight);
          _ = PriviZaProjectServer.TryRenderSvg(svgLight, RhinoAssemblyIconSize, out pkgImgLightRhinoAssembly);

          _ = PriviZaProjectServer.TryRenderSvg(svgLight, GH1CategoryIconSize, out categoryImgLight);
        }

        if (Identity.Image.Dark is Svg svgDark)
        {
          _ = PriviZaProjectServer.TryRenderSvg(svgDark, YakPackageIconSize, out pkgImgDark);
          _ = PriviZaProjectServer.TryRenderSvg(svgDark, RhinoAssemblyIconSize, out pkgImgDarkRhinoAssembly);

          _ = PriviZaProjectServer.TryRenderSvg(svgDark, GH1CategoryIconSize, out categoryImgDark);
        }

        pkgImages = new RenderedSet(pkgImgLight, pkgImgDark);
        pkgImagesRhinoAssembly = new RenderedSet(pkgImgLightRhinoAssembly, pkgImgDarkRhinoAssembly, CreateICOStream(pkgImgLightRhinoAssembly));

        categoryImages = new RenderedSet(categoryImgLight, categoryImgDark);
      }

      var legacyIcons = Rhino7ImageSet.Empty;

      if (IsLegacyHost(Settings.PackageBuild.Host))
      {
        // get a definitive host version
        var hostVersion = Settings.PackageBuild.Host.Version;

        // there could be tooling categories and there could be command icons
        var cmds = GetVisibleCommands().ToArray();
        var count = cmds.Length;
        if (Identity.Image.HasImage && Identity.Image.Light is Svg)
        {
          // The package icon takes one tile in addition to the commands, so the strip sizes must
          // include it before the group is created.
          count++; // fit in package icon
        }
        // Only build a legacy icon strip when there is at least one tile. Otherwise the empty set
        // is kept and Rhino7ImageSet.Write emits nothing.
        if (count > 0) // we have icons to render
        {
          var group = new Rhino7IconGroup(count);

          if (((ImageSet)Identity.Image).HasImage)
          {
            if (((ImageSet)Identity.Image).Light is Svg svg)
            {
              if (PriviZaProjectServer.TryRenderSvg(svg, LegacyBitmapGroup<Rhino7IconSection>.Size_S, out var s)
                && PriviZaProjectServer.TryRenderSvg(svg, LegacyBitmapGroup<Rhino7IconSection>.Size_N, out var n)
                && PriviZaProjectServer.TryRenderSvg(svg, LegacyBitmapGroup<Rhino7IconSection>.Size_L, out var l))
              {
                // The package icon goes in first, keyed by the project Id, ahead of the command
                // icons.
                _ = group.TryAddImage(Id,
                  new(s, Bitmap.Empty),
                  new(n, Bitmap.Empty),
                  new(l, Bitmap.Empty));
              }
            }
          }

          foreach (var cmd in cmds)
          {
            // create R7 icon set
            var cmdSvg = cmd.Image.Light as Svg;
            if (cmdSvg is not null
              && PriviZaProjectServer.TryRenderSvg(cmdSvg, LegacyBitmapGroup<Rhino7IconSection>.Size_S, out var cs)
              && PriviZaProjectServer.TryRenderSvg(cmdSvg, LegacyBitmapGroup<Rhino7IconSection>.Size_N, out var cn)
              && PriviZaProjectServer.TryRenderSvg(cmdSvg, LegacyBitmapGroup<Rhino7IconSection>.Size_L, out var cl))
            {
              _ = group.TryAddImage(cmd.Id,
                  new(cs, Bitmap.Empty),
                  new(cn, Bitmap.Empty),
                  new(cl, Bitmap.Empty));
            }
            else if (TryGetLanguageIcon(hostVersion, cmd.LanguageSpec, LegacyBitmapGroup<Rhino7IconSection>.Size_S, out var ls)
              && TryGetLanguageIcon(hostVersion, cmd.LanguageSpec, LegacyBitmapGroup<Rhino7IconSection>.Size_N, out var ln)
              && TryGetLanguageIcon(hostVersion, cmd.LanguageSpec, LegacyBitmapGroup<Rhino7IconSection>.Size_L, out var ll))
            {
              _ = group.TryAddImage(cmd.Id,
                  new(ls, Bitmap.Empty),
                  new(ln, Bitmap.Empty),
                  new(ll, Bitmap.Empty));
            }
          }

          // Only a light legacy strip is produced; the dark group stays empty and is therefore not
          // written.
          legacyIcons = new Rhino7ImageSet(group, Rhino7IconGroup.Empty);
        }
      }

      //set images
      Identity.Image = new PriviZaProjectIdentityImageSet(
        Identity.Image,
        pkgImages, pkgImagesRhinoAssembly, categoryImages, legacyIcons);

      return base.Write(currentState, context);
    }
    /// <summary>
    /// After the base read, each stored command and component source is replaced by an editable
    /// wrapper and announced through OnCodeAdded. Codes of any other type are dropped from m_codes.
    /// </summary>
    protected override void Read(StorageState currentState)
    {
      base.Read(currentState);
      var codes = new List<PriviZaProjectCode>();
      foreach (var code in m_codes)
      {
        if (code is RhinoCodePlatform.Projects.PriviZaCommand cmd)
        {
          var ceditable = new PriviZaCommandEditable(cmd);
          OnCodeAdded(ceditable);
          codes.Add(ceditable);
        }
        else if (code is PriviZaComponentSource src)
        {
          var srcEditable = new PriviZaComponentSourceEditable(src);
          OnCodeAdded(srcEditable);
          codes.Add(srcEditable);
        }
      }
      m_codes = codes;
    }

    /// <summary>
    /// Wraps a single rendered bitmap as a one-entry ICO file with PNG-compressed image data. The
    /// header and entry table are written first so the PNG starts at offset 22. The stream is
    /// rewound so readers start at the header.
    /// </summary>
    private static MemoryStream CreateICOStream(Bitmap bitmap)
    {
      var bitmapEto = new Eto.Drawing.Bitmap(bitmap.Bytes);
      var output = new MemoryStream();
      Write_ICONDIR(output, 1);

      var png = bitmapEto.ToByteArray(Eto.Drawing.ImageFormat.Png);
      var size = png.Length;
      int width = (int)bitmapEto.Width;
      int height = (int)bitmapEto.Height;

      Write_ICONDIRENTRY(output, 0, (byte)width, (byte)height, size);

      foreach (var s in png)
      {
        output.WriteByte(s);
      }

      // Rewound so the caller reads from the ICONDIR header rather than from the end.
      output.Seek(0, SeekOrigin.Begin);
      return output;
    }
    /// <summary>
    /// Writes the 6-byte ICONDIR header (reserved, type 1, count, each as little-endian 16-bit
    /// values). It then reserves 16 zero bytes per entry so Write_ICONDIRENTRY can fill them in
    /// place later.
    /// </summary>
    private static void Write_ICONDIR(MemoryStream stream, byte count)
    {
      stream.WriteByte(0);
      stream.WriteByte(0); // reserved must be 0
      stream.WriteByte(0x01); // image type 1=ico
      stream.WriteByte(0);
      stream.WriteByte(count);// count
      stream.WriteByte(0);

      for (var i = 0; i < count; i++)
      {
        for (var j = 0; j < 16; j++)
        {
          stream.WriteByte(0);
        }
      }
    }
    /// <summary>
    /// Patches the 16-byte directory entry at 6 + index*16, then seeks back to the end. The current
    /// stream position is taken as the image data offset, so call it right after the entry table is
    /// reserved and before the image bytes are written. For one entry that offset is 6 + 16 = 22.
    /// </summary>
    private static void Write_ICONDIRENTRY(MemoryStream stream, int index, byte width, byte height, long size)
    {
      // need to store for later
      var postOut = stream.Position;

      //jump to this entry
      stream.Seek(6 + (index * 16), SeekOrigin.Begin);

      // Width and height are stored as single bytes, so a 256-pixel image wraps to 0, which ICO
      // reads as 256. Larger sizes are truncated by the casts in the caller.
      stream.WriteByte(width);
      stream.WriteByte(height);

      stream.WriteByte(0);    // 256 colors = 0
      stream.WriteByte(0);    // reserved must be 0
      stream.WriteByte(0x01); // color planes, must be 0 or 1
      stream.WriteByte(0);
      stream.WriteByte(0x20); // 24/32bit
      stream.WriteByte(0);
      // Image byte size, little-endian over four bytes, taken from the PNG length.
      stream.WriteByte((byte)size);        // byte size
      stream.WriteByte((byte)(size >> 8));
      stream.WriteByte((byte)(size >> 16));
      stream.WriteByte((byte)(size >> 24));
      // Image data offset, little-endian. It is the stream position on entry to this method, not
      // the position after the patch.
      stream.WriteByte((byte)postOut);        // stream out
      stream.WriteByte((byte)(postOut >> 8));
      stream.WriteByte((byte)(postOut >> 16));
      stream.WriteByte((byte)(postOut >> 24));

      //stream out again
      stream.Seek(0, SeekOrigin.End);
    }
    #endregion
  }
}
