using System;
using System.Text.RegularExpressions;
using Rhino.Runtime;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// Which runtime an assembly was built for, and which one Rhino is running
  /// on.
  /// </summary>
  /// <remarks>
  /// A .NET Core or .NET 5+ assembly cannot load into a Rhino running on
  /// .NET Framework. The runtime is read from the framework name recorded in
  /// the assembly, or from the core library it references.
  /// </remarks>
  sealed class PluginRuntime
  {
    /// <summary>
    /// Cached on first use; the host runtime does not change while the process runs.
    /// </summary>
    static PluginRuntime _host;

    public PluginRuntime(RuntimeKind kind, Version version)
    {
      Kind = kind;
      Version = version;
    }

    /// <summary>
    /// The runtime Rhino is running on, which is what decides whether an
    /// assembly loads.
    /// </summary>
    public static PluginRuntime Host => _host ??= Rhino.Runtime.HostUtils.RunningInNetCore
      ? new PluginRuntime(RuntimeKind.Core, Environment.Version)
      : new PluginRuntime(RuntimeKind.Framework, null);

    public RuntimeKind Kind { get; }

    /// <summary>
    /// The runtime version where it is known.
    /// </summary>
    public Version Version { get; }

    /// <summary>
    /// Reads a runtime from the FrameworkName recorded in an assembly's
    /// TargetFrameworkAttribute, which looks like
    /// ".NETCoreApp,Version=v8.0".
    /// </summary>
    public static PluginRuntime Parse(string frameworkName)
    {
      if (string.IsNullOrWhiteSpace(frameworkName)) return Unknown;

      string identifier = frameworkName;

      int comma = frameworkName.IndexOf(',');
      // Example: ".NETCoreApp,Version=v8.0" gives the identifier ".NETCoreApp" and the version
      // 8.0.
      if (comma >= 0) identifier = frameworkName.Substring(0, comma);

      identifier = identifier.Trim();

      RuntimeKind kind;
      if (identifier.Equals(".NETCoreApp", StringComparison.OrdinalIgnoreCase))
      {
        kind = RuntimeKind.Core;
      }
      else if (identifier.Equals(".NETFramework", StringComparison.OrdinalIgnoreCase))
      {
        kind = RuntimeKind.Framework;
      }
      else if (identifier.Equals(".NETStandard", StringComparison.OrdinalIgnoreCase))
      {
        // A build that runs on everything does not pin a runtime.
        kind = RuntimeKind.Agnostic;
      }
      else
      {
        // Other identifiers have nothing to match them against.
        return Unknown;
      }

      Version version = null;

      // The version sits in the same attribute, after "Version=v".
      Match match = Regex.Match(frameworkName, @"Version\s*=\s*v(?<version>\d+(\.\d+)*)");
      if (match.Success)
      {
        version = ParseVersion(match.Groups["version"].Value);
      }

      return new PluginRuntime(kind, version);
    }

    /// <summary>
    /// Reads a runtime from the name of the core library an assembly
    /// references.
    /// </summary>
    public static PluginRuntime FromCoreLibrary(string coreLibrary)
    {
      if (string.IsNullOrWhiteSpace(coreLibrary)) return Unknown;

      if (coreLibrary.Equals("System.Runtime", StringComparison.OrdinalIgnoreCase))
      {
        return new PluginRuntime(RuntimeKind.Core, null);
      }
      if (coreLibrary.Equals("netstandard", StringComparison.OrdinalIgnoreCase))
      {
        return new PluginRuntime(RuntimeKind.Agnostic, null);
      }
      if (coreLibrary.Equals("mscorlib", StringComparison.OrdinalIgnoreCase))
      {
        return new PluginRuntime(RuntimeKind.Framework, null);
      }

      return Unknown;
    }

    private static Version ParseVersion(string text)
    {
      // A version without a minor part, which Version.TryParse refuses, gets one.
      if (text.IndexOf('.') < 0) text += ".0";

      return Version.TryParse(text, out Version parsed) ? parsed : null;
    }

    /// <summary>
    /// Whether an assembly built for this runtime loads on a host running
    /// <paramref name="host"/>.
    /// </summary>
    public RuntimeFitness FitnessFor(PluginRuntime host)
    {
      if (host is null) throw new ArgumentNullException(nameof(host));

      switch (host.Kind)
      {
        case RuntimeKind.Framework:
          // Framework host: a Core build cannot load, a Framework build is Native, Standard or
          // unknown builds are Fallback.
          if (Kind == RuntimeKind.Core) return RuntimeFitness.Incompatible;
          if (Kind == RuntimeKind.Framework) return RuntimeFitness.Native;
          return RuntimeFitness.Fallback;

        case RuntimeKind.Core:
          // Core host: anything but a Core build is Fallback, including Framework builds.
          if (Kind != RuntimeKind.Core) return RuntimeFitness.Fallback;

          // An assembly built for a newer major version does not load.
          if (Version != null && host.Version != null && Version.Major > host.Version.Major)
          {
            return RuntimeFitness.Incompatible;
          }
          return RuntimeFitness.Native;

        default:
          return RuntimeFitness.Fallback;
      }
    }

    /// <summary>
    /// Ranks this runtime against another, for choosing between two copies of
    /// the same plugin. Higher is better.
    /// </summary>
    public int PreferenceFor(PluginRuntime host)
    {
      if (host is null) throw new ArgumentNullException(nameof(host));

      // Ranking: same kind 3, Standard 2, another known kind 1, unknown 0. An Unknown host still
      // gives 3 for an Unknown build.
      if (Kind == host.Kind) return 3;

      switch (Kind)
      {
        case RuntimeKind.Agnostic:
          return 2;

        case RuntimeKind.Unknown:
          return 0;

        default:
          return 1;
      }
    }

    /// <summary>
    /// A short name for a user, for example ".NET 8.0" or ".NET Framework".
    /// </summary>
    public string Describe()
    {
      switch (Kind)
      {
        case RuntimeKind.Core:
          // Only major.minor is shown, so 8.0.1 reads ".NET 8.0".
          return Version != null ? ".NET " + Version.Major + "." + Version.Minor : ".NET Core";

        case RuntimeKind.Framework:
          // A version of 4.0 is not shown, it would read as an older release.
          if (Version == null) return ".NET Framework";
          if (Version.Major == 4 && Version.Minor == 0) return ".NET Framework";
          return ".NET Framework " + Version;

        case RuntimeKind.Agnostic:
          return Version != null ? ".NET Standard " + Version.Major + "." + Version.Minor : ".NET Standard";

        default:
          return "an unknown version of .NET";
      }
    }

    /// <summary>
    /// No recognisable runtime.
    /// </summary>
    public static PluginRuntime Unknown { get; } = new PluginRuntime(RuntimeKind.Unknown, null);
  }
}
