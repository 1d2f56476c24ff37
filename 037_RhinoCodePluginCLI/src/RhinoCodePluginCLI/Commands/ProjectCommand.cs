/*
 * Builds plugins from a .rhproj project: it resolves the path to a storage URI, loads the project
 * through the surrogate project server, applies optional version, target and output-path
 * overrides, and packages it. Language surrogates and a console file storage site are registered
 * in the constructor, before any build runs. The process exits with code 0 after a successful
 * package and 1 after a failure.
 */
using System;
using System.Linq;
using System.IO;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Logging;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Storage.Local;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.Projects.Surrogates;

namespace RhinoCodePluginCLI.Commands
{
  [Id("project", "Manage and publish PriviZa projects")]
  sealed class ProjectCommand : Command
  {
    /// <summary>
    /// Program builds every command once in a static array, so these registrations happen whenever
    /// that array is created, whichever command is then run.
    /// </summary>
    public ProjectCommand() : base()
    {
      RhinoCode.Languages.Register(new SurrogateCSharp());
      RhinoCode.Languages.Register(new SurrogatePython3());
      RhinoCode.Languages.Register(new SurrogatePython2());
      RhinoCode.StorageSites.Register(new ConsoleFileStorageSite());
    }

    public override void PrintUsage()
    {
      var build = "build";
      if (RhinoCode.TargetOS != TargetOS.Windows)
        build = $"\x1b[;1m{build}\x1b[0m";

      Console.WriteLine($@"Usages:
  rhinocode {Name} build <PATH> [--buildversion <BUILD-VERSION>] [--buildtarget <BUILD-TARGET>] [--buildpath <BUILD-PATH>]

{Description}

Commands:
  {build}             Generate Rhino and Grasshopper plugins from given project

Arguments:
  <PATH>            Full path of project (*.rhproj)

Options:
  -bv, --buildversion <BUILD-VERSION>  Build version formatted as <major>.<minor>
                                       with optional <patch>, <prerelease>, and <build> numbers
                                       formatted as <major>.<minor>.<patch>-<prerelease>+<build>
                                       Examples: 0.1
                                                 0.1.1234
                                                 0.1.1234-beta
                                                 0.1.1234+8989
                                                 0.1.1234-beta+8989

  -bt, --buildtarget <BUILD-TARGET>    Target Rhino version formatted as <major>.<minor>
                                       with optional <operating-system>
                                       formatted as <major>.<minor>-<operating-system>
                                       Examples: 8.*
                                                 8.10
                                                 8.8-macOS
                                                 8.9-mac

  -bp, --buildpath <BUILD-PATH>        Absolute or relative build path
                                       Examples: ./MyBuild
                                                 C:\Users\me\Downloads\MyBuild

Examples:
  > rhinocode project build ./MyPlugins.rhproj --buildversion 0.1.5
");
    }

    public override void Execute(ExecArgs execArgs, string[] args)
    {
      // Needs a subcommand and a project path; a first argument other than "build" returns without
      // any output.
      if (args.Length < 2)
      {
        PrintUsage();
        return;
      }

      if (args[0] == "build")
      {
        ProjectBuild(execArgs, args.Skip(1).ToArray());
        return;
      }
    }

    #region Build

    void ProjectBuild(ExecArgs execArgs, string[] args)
    {
      // Expect project path as first arg
      if (args.Length < 1)
      {
        PrintUsage();
        return;
      }
      string projectPath = args[0];

      // Resolve project path to uri, and storage site
      var uri = projectPath.ToUri(UriKind.RelativeOrAbsolute);
      // Relative paths are combined with the current directory as the base URI; absolute ones are
      // used as given.
      if (!uri.IsAbsoluteUri)
        uri = new Uri(Environment.CurrentDirectory.ToUri().ToCollectionUri(), uri);

      // Create the project storage to start reading/writing project data
      var storage = RhinoCode.StorageSites.CreateStorage(uri);
      // The project is loaded next, outside the try block further down, so a load failure or
      // failed cast is not reported as a build error or mapped to exit code 1.
      RhinoCode.Logger.Trace($"Project storage: {storage.Uri}");

      // Load project
      var project = (PriviZaProject)new SurrogateProjectServer().CreateProject(storage);

      // Parse remaining args...
      ProjectVersion buildVersion = ProjectVersion.Zero;
      // A null target and an empty path, like the Zero version above, mean no override.
      ProjectPackageBuild buildTarget = null;
      string buildPath = string.Empty;

      // The loop starts at index 0, the project path itself, and does not skip option values, so
      // each value is visited again as a plain argument and fails parsing only if it starts with
      // '-'. For "x.rhproj --buildversion 0.1.5": i=1 sets the version, then i=2 "0.1.5" falls to
      // default and is ignored.
      if (args.Length > 1)
      {
        for (int i = 0; i < args.Length; i++)
        {
          int j = i + 1;
          string arg = args[i];

          switch (arg)
          {
            case "-bv":
            case "--buildversion":
            {
              if (j >= args.Length)
                goto failedParse;
              
              buildVersion = new ProjectVersion(args[j]);
              continue;
            }

            case "-bt":
            case "--buildtarget":
            {
              if (j >= args.Length)
                goto failedParse;

              ProjectPackageBuild proj = default;
              // An unparsable target spec jumps to usage without building.
              if (!PriviZaProject.TryParseTargetSpec(args[j], out proj))
                goto failedParse;

              buildTarget = proj;
              continue;              
            }

            case "-bp":
            case "--buildpath":
            {
              // Unlike the other options, a trailing --buildpath without a value is ignored rather
              // than treated as a parse error.
              if (j >= args.Length)
                continue;

              buildPath = args[j];
              continue;
            }

            default:
              break;
          }

          // Any unrecognised argument starting with '-' aborts to usage.
          if (arg.Length > 0 && arg[0] == '-')
            goto failedParse;
        }
      }

      // Build version
      RhinoCode.Logger.Trace($"Project build version: {project.Identity.Version}");
      
      // Only a version given on the command line replaces the project's own, and it is written
      // into the project identity before packaging.
      if ((PackageVersionSpec)ProjectVersion.Zero != buildVersion)
      {
        RhinoCode.Logger.Debug($"Build version (--buildversion): {buildVersion}");
        project.Identity.Version = buildVersion;
      }


      // Build target
      RhinoCode.Logger.Trace($"Project build target: {project.Settings.PackageBuild}");
      // The target override stays in this local and is passed to Package; the project settings
      // keep their value, unlike version and path.
      var target = project.Settings.PackageBuild;

      if (buildTarget != null)
      {
        RhinoCode.Logger.Debug($"Build target (--buildtarget): {buildTarget}");
        target = buildTarget;
      }

      // Build path
      RhinoCode.Logger.Trace($"Project build path: {project.Settings.BuildPath}");
      if (!string.IsNullOrEmpty(buildPath))
      {
        // new Uri(string) needs an absolute path, so relative paths are joined to the current
        // directory first, e.g. ./MyBuild run from /work becomes /work/./MyBuild.
        if (!Path.IsPathRooted(buildPath))
          buildPath = Path.Combine(Environment.CurrentDirectory, buildPath);

        RhinoCode.Logger.Debug($"Build path (--buildpath): {buildPath}");
        project.Settings.BuildPath = new Uri(buildPath);
      }

      // Identity stamps
      RhinoCode.Logger.Debug($"Project license: {project.Identity.License}");
      RhinoCode.Logger.Debug($"Project copyright: {project.Identity.Copyright}");

      // Package
      try
      {
        RhinoCode.Logger.Debug($"Building \"{project.Identity.Name}\" @ {projectPath}");
        project.Package(new Host("PriviZa_CLI", Program.Version), target, new Reporter(execArgs));
        // Both branches end the process, so control reaches the failedParse label below only
        // through goto.
        Environment.Exit(0);
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine($"Build Error: {ex.Message}");

        // Verbose adds the full exception text, including the stack trace, after the message line.
        if (execArgs.Verbose)
          Console.Error.WriteLine(ex);

        Environment.Exit(1);
      }

      //failed parse
      failedParse:
      PrintUsage();
    }

    /// <summary>
    /// Non-cancellable progress reporter that drops every report when the configured level compares
    /// at or below Debug.
    /// </summary>
    sealed class Reporter : ProgressReporter
    {
      readonly bool _silent;

      public Reporter(ExecArgs execArgs) : base(cancellable: false)
      {
        _silent = execArgs.Level <= LogLevel.Debug;
      }

      public override void Report(ProgressReport report)
      {
        if (_silent)
          return;
        
        base.Report(report);
      }
    }

    #endregion
  }
}
