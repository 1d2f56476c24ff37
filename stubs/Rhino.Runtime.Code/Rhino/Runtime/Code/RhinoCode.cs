// Stand-in for the host scripting core (Rhino.Runtime.Code): the scripting core's entry point, with its language registry, logger and script runner.
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code;

public static class RhinoCode
{
  static string s_directory = DefaultDirectory;

  /// <summary>Log of the scripting core; what is written can be read back from <see cref="Logger.Text"/>.</summary>
  public static Logger Logger { get; set; } = new Logger();

  /// <summary>Languages registered with the core.</summary>
  public static LanguageRegistry Languages { get; } = new LanguageRegistry();

  /// <summary>Storage sites (none are registered in the stand-in).</summary>
  public static StorageSiteRegistry StorageSites { get; } = new StorageSiteRegistry();

  /// <summary>Platforms (host programs) that add references to builds.</summary>
  public static PlatformRegistry Platforms { get; } = new PlatformRegistry();

  /// <summary>Project servers registered with the core.</summary>
  public static Rhino.Runtime.Code.Projects.ProjectServerRegistry ProjectServers { get; } = new Rhino.Runtime.Code.Projects.ProjectServerRegistry();

  public static TargetOS TargetOS { get; } =
    System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows) ? TargetOS.Windows :
    System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX) ? TargetOS.Mac :
    TargetOS.Linux;

  public static TargetRuntime TargetRuntime { get; } =
    System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework") ? TargetRuntime.FullFramework : TargetRuntime.CoreClr;

  /// <summary>The .NET Core framework scripts compile for: the one set when its reference assemblies are in the user's
  /// packages folder, else the running process's (part 003 sets the real host's .NET 8.0.14, whose reference packages
  /// no package source here serves; the stand-in host runs on the SDK's .NET).</summary>
  public static TargetFramework PreferredNETCoreFramework
  {
    get => s_preferredNETCore is { } preferred && Environments.NuGetEnvirons.HasNETReferenceAssemblies(preferred) ? preferred : s_runningNETCore;
    set => s_preferredNETCore = value;
  }
  static TargetFramework s_preferredNETCore;
  static readonly TargetFramework s_runningNETCore =
    new TargetFramework(TargetFrameworkKind.NETCore, Environment.Version.Major, Environment.Version.Minor, Environment.Version.Build);

  /// <summary>Removes package environment files not used for <paramref name="age"/> (the stand-in keeps none, so
  /// there is nothing to remove).</summary>
  public static Task RunPurgeAsync(TimeSpan age) => Task.CompletedTask;

  /// <summary>The parameter value converters registered with the core.</summary>
  public static Execution.ParamConverterRegistry ParamConverters { get; } = new Execution.ParamConverterRegistry();

  /// <summary>The framework builds target by default: the one the process runs on.</summary>
  public static TargetFramework GetPreferredTargetFramework()
    => TargetRuntime == TargetRuntime.FullFramework ? TargetFramework.LatestNETFramework : PreferredNETCoreFramework;

  public static TargetArchitecture TargetArchitecture { get; } =
    System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64 ? TargetArchitecture.Arm64 : TargetArchitecture.X64;

  public static string UserProfile => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

  /// <summary>Editor settings.</summary>
  public static bool CompleteBeforeTyping { get; set; }

  /// <summary>Language loading reports its progress on the host's command line (else to the object that asked).</summary>
  public static bool ReportProgressToConsole { get; set; }
  public static bool CompleteFittingKeywords { get; set; } = true;
  public static bool DetailedEditorDocsCSharp { get; set; }

  /// <summary>Whether the editor shows detailed documentation for the language family (a setting only C# has).</summary>
  public static bool GetDetailedEditorDocs(string family)
    => string.Equals(family, "csharp", StringComparison.OrdinalIgnoreCase) && DetailedEditorDocsCSharp;

  public static StagingArea Stage { get; } = new StagingArea();

  /// <summary>Whether the web can be reached; the stand-in has no web access.</summary>
  public static bool IsWebAccessible() => false;

  public static Task<bool> IsWebAccessibleAsync() => Task.FromResult(IsWebAccessible());

  /// <summary>Kinds of package environments registered with the core (hosts register them).</summary>
  public static EnvironsRegistry PackageEnvirons { get; } = new EnvironsRegistry();

  /// <summary>The text at <paramref name="uri"/> (a file, or fetched over the web), waiting at most <paramref name="timeoutSeconds"/>.</summary>
  public static async Task<string> GetStringAsync(Uri uri, int timeoutSeconds)
  {
    if (uri.IsAbsoluteUri && uri.IsFile)
    {
      using var reader = new StreamReader(uri.LocalPath);
      return await reader.ReadToEndAsync().ConfigureAwait(false);
    }

    using var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(timeoutSeconds) };
    return await client.GetStringAsync(uri).ConfigureAwait(false);
  }

  /// <summary>Runs a program and waits for it to exit (or for <paramref name="cancel"/>); its exit code.</summary>
  public static int RunProcess(string program, string arguments, CancellationToken cancel)
  {
    var info = new System.Diagnostics.ProcessStartInfo(program, arguments) { UseShellExecute = false, CreateNoWindow = true };
    using var process = System.Diagnostics.Process.Start(info);
    if (process is null) return -1;
    while (!process.WaitForExit(100))
    {
      if (cancel.IsCancellationRequested)
      {
        try { process.Kill(); } catch (InvalidOperationException) { }
        return -1;
      }
    }
    return process.ExitCode;
  }

  /// <summary>Data directory of the scripting core (under the temp directory here).</summary>
  public static string Directory
  {
    get
    {
      System.IO.Directory.CreateDirectory(s_directory);
      return s_directory;
    }
  }

  /// <summary>Moves the data directory (the platform does so at start from its RootPath setting).</summary>
  public static void SetDirectory(string directory) => s_directory = directory;

  /// <summary>The data directory the scripting core starts with.</summary>
  public static string DefaultDirectory => System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rhinocode");

  /// <summary>Base uri of the core's own storage.</summary>
  public static Uri Base => new Uri(Directory + System.IO.Path.DirectorySeparatorChar);

  /// <summary>
  /// Creates code for the script at <paramref name="uri"/> with the language whose specifiers
  /// claim the storage, loads the script and runs it in <paramref name="context"/>.
  /// </summary>
  public static Code RunScript(Uri uri, RunContext context)
  {
    var code = CreateCode(uri);
    code.Run(context);
    return code;
  }

  /// <summary>Runs <paramref name="code"/> in <paramref name="context"/>.</summary>
  public static Code RunScript(Code code, RunContext context)
  {
    code.Run(context);
    return code;
  }

  /// <summary>Creates code of the latest language that <paramref name="source"/>'s spec matches, with its text, and runs it in <paramref name="context"/>.</summary>
  public static Code RunScript(Execution.SourceCode source, RunContext context) => RunScript(source.CreateCode(), context);

  /// <summary>Creates code for the script stored at <paramref name="uri"/>.</summary>
  public static Code CreateCode(Uri uri)
  {
    var storage = uri.GetStorage();
    if (!Languages.TryResolveLanguage(storage, out var language))
      throw new LanguageMissingException(LanguageSpec.Any);

    var code = language.CreateCode();
    code.Load(storage);
    return code;
  }
}
