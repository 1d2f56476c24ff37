using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Grasshopper2.Diagnostics;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// Chooses among platform-specialised variants of a plugin assembly.
  /// </summary>
  /// <remarks>
  /// <para>
  /// A package may ship one build of its assembly for each platform which it
  /// supports.  Each build reports the same identity, and differs only in the
  /// interop which that platform requires.  The variant which suits the host is
  /// the one which should be loaded.
  /// </para>
  /// <para>
  /// Within a runtime folder, platform variants sit alongside the base build,
  /// each distinguished by a suffix on its folder.  The suffix names the platform
  /// and a version of it, so a build which relies on operating system support can
  /// declare the earliest system that provides it:
  /// </para>
  /// <code>
  ///   net8.0-windows7.0/Plugin.gha   -- among Windows builds, 7.0 or later
  ///   net8.0-windows10.0/Plugin.gha  -- among Windows builds, 10 or later
  ///   net8.0-macos/Plugin.gha        -- among the macOS builds
  /// </code>
  /// <para>
  /// The platform version is a minimum, not an exact figure.
  /// </para>
  /// </remarks>
  static class PluginVariants
  {
    /// <summary>
    /// Matches the name of a runtime folder — those recognised by
    /// <see cref="PluginServer.RuntimeFolders"/> — together with the platform,
    /// if any, which it carries.
    /// </summary>
    static readonly Regex _folderPattern = new Regex(
      @"^net(4\d{1,2}|\d+\.\d+)(?<platform>-[a-z]+[\d\.]*)?$",
      RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Matches a platform, a family of operating systems, and a version of the
    /// same.
    /// </summary>
    static readonly Regex _platformPattern = new Regex(
      @"^-(?<name>[a-z]+)(?<version>[\d\.]*)$",
      RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Chooses the variant which suits the host, which may be the file first
    /// given.
    /// </summary>
    /// <param name="file">
    /// A path to a plugin assembly, which may be specifically built for some
    /// platform which this process does not occupy.
    /// </param>
    /// <returns>
    /// The path of a variant which identifies as the same plugin, and which
    /// suits the host.  It is <paramref name="file"/> itself wherever no better
    /// variant exists.
    /// </returns>
    public static string Resolve(string file)
    {
      return Resolve(file, PluginRuntime.Host);
    }
    /// <summary>
    /// Chooses the variant which suits a host of the given CLR.
    /// </summary>
    /// <remarks>
    /// Taking the host as an argument lets the arithmetic be exercised against
    /// hosts which this process does not occupy.
    /// </remarks>
    public static string Resolve(string file, PluginRuntime host)
    {
      // A blank path is returned unchanged, with no file access.
      if (string.IsNullOrWhiteSpace(file))
        return file;

      try
      {
        var chosen = file;
        // A file whose identity cannot be read is loaded as given, with no variants considered.
        var identity = PluginServer.HarvestIdentityFromFile(file);
        if (identity is null)
          return file;

        foreach (var candidate in Candidates(file))
        {
          // Skips the current choice, which may be the original file listed first by Candidates.
          if (string.Equals(candidate, chosen, StringComparison.OrdinalIgnoreCase))
            continue;

          var variant = PluginServer.HarvestIdentityFromFile(candidate);
          if (variant is null || variant.Id != identity.Id)
            continue;           /// Unrelated, or a plugin of its own.

          if (!IsBetterVariant(variant, identity, host))
            continue;

          chosen = candidate;
          // The incumbent is replaced, so each later candidate must beat the best found so far,
          // not the original.
          identity = variant;
        }

        return chosen;
      }
      catch (Exception e)
      {
        /// The arithmetic must never jeopardise the load itself, which it
        /// should not attempt where it could not be certain of its conclusion.
        Logger.Add(e, $"PluginVariants.Resolve({file})");
        return file;
      }
    }
    /// <summary>
    /// Whether a folder of the given name is one which may hold the variant of
    /// an assembly — that of its host or of a closely related platform.
    /// </summary>
    public static bool IsRuntimeFolder(string folderName)
    {
      if (string.IsNullOrWhiteSpace(folderName))
        return false;

      return _folderPattern.IsMatch(folderName);
    }
    /// <summary>
    /// Lists the paths which could hold variants of an assembly.
    /// </summary>
    /// <param name="file">
    /// A path within a package's layout.
    /// </param>
    /// <returns>
    /// <paramref name="file"/> first where it exists, then the same leaf within
    /// the runtime folders which suit this platform, beneath its own folder and,
    /// where that is a runtime folder, beneath its parent.  Only files which
    /// exist are included.
    /// </returns>
    public static string[] Candidates(string file)
    {
      var candidates = new List<string>();
      if (string.IsNullOrWhiteSpace(file))
        return candidates.ToArray();

      var filename = System.IO.Path.GetFileName(file);
      var folder = System.IO.Path.GetDirectoryName(file);
      if (string.IsNullOrWhiteSpace(filename) || string.IsNullOrWhiteSpace(folder))
        return candidates.ToArray();

      // The file's own folder is always searched; its parent is added only when the folder is a
      // runtime folder.
      var folders = new List<string> { folder };
      /// A runtime folder's parent holds the base build and its sibling variants.
      if (IsRuntimeFolder(System.IO.Path.GetFileName(folder)))
      {
        var parent = System.IO.Path.GetDirectoryName(folder);
        if (!string.IsNullOrWhiteSpace(parent))
          folders.Add(parent);
      }

      // Paths are compared ignoring case, so a folder reached from both the folder and its parent
      // is probed once.
      var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      foreach (var host in folders)
      {
        if (!System.IO.Directory.Exists(host))
          continue;

        Include(candidates, known, System.IO.Path.Combine(host, filename));

        /// Direct children alone, restricted to runtime folders which suit
        /// this platform.
        foreach (var child in System.IO.Directory.EnumerateDirectories(host, "net*"))
        {
          var name = System.IO.Path.GetFileName(child);
          if (!IsRuntimeFolder(name) || !SuitsThisPlatform(name))
            continue;           /// A platform this process does not occupy.

          Include(candidates, known, System.IO.Path.Combine(child, filename));
        }
      }

      return candidates.ToArray();
    }

    static void Include(List<string> found, HashSet<string> known, string file)
    {
      // A path is recorded as known before its existence is checked, so a missing file is also not
      // probed twice.
      if (!known.Add(file))
        return;

      if (System.IO.File.Exists(file))
        found.Add(file);
    }
    /// <summary>
    /// Whether a platform suffix is one which this process can ever fulfil.
    /// </summary>
    static bool SuitsThisPlatform(string folderName)
    {
      var match = _folderPattern.Match(folderName);
      if (!match.Success)
        return false;

      // A folder without a platform suffix, such as net48, suits every platform.
      var platform = match.Groups["platform"].Value;
      if (string.IsNullOrEmpty(platform))
        return true;

      var decoded = _platformPattern.Match(platform);
      if (!decoded.Success)
        return false;

      if (!IsThisPlatform(decoded.Groups["name"].Value))
        return false;

      // Dots are trimmed so "windows10." reads as 10; "windows10" gains ".0" because
      // Version.TryParse rejects a single number.
      var stated = decoded.Groups["version"].Value.Trim('.');
      if (stated.Length == 0)
        return true;
      if (stated.IndexOf('.') < 0)
        stated += ".0";      /// So that it parses like its siblings.

      // A version that still fails to parse is not held against the folder.
      if (!Version.TryParse(stated, out var minimum))
        return true;

      // For example net8.0-windows10.0 is accepted on any Windows reporting version 10.0 or later.
      return Environment.OSVersion.Version >= minimum;
    }

    static bool IsThisPlatform(string name)
    {
      if (name.Equals("windows", StringComparison.OrdinalIgnoreCase))
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

      if (name.Equals("macos", StringComparison.OrdinalIgnoreCase) ||
          name.Equals("osx", StringComparison.OrdinalIgnoreCase))
        return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

      // Any platform name other than these three never suits.
      return name.Equals("linux", StringComparison.OrdinalIgnoreCase) &&
             RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
    }
    /// <summary>
    /// When one assembly is a better variant of another: better-suited to the
    /// host outranks suitability for any CLR, which outranks the stating of no
    /// suitability at all.
    /// </summary>
    /// <remarks>
    /// There is deliberately no tie-breaking on time stamp or size.  Installs
    /// are frequently shared over networks and restored from archives, and both
    /// are easily altered.
    /// </remarks>
    internal static bool IsBetterVariant(PluginIdentity candidate, PluginIdentity incumbent, PluginRuntime host)
    {
      var candidateFit = candidate.Runtime.FitnessFor(host);
      var incumbentFit = incumbent.Runtime.FitnessFor(host);
      // Fitness is compared first, so preference and version matter only between equally fit
      // builds.
      if (candidateFit != incumbentFit)
        return candidateFit > incumbentFit;

      var candidatePreference = candidate.Runtime.PreferenceFor(host);
      var incumbentPreference = incumbent.Runtime.PreferenceFor(host);
      if (candidatePreference != incumbentPreference)
        return candidatePreference > incumbentPreference;

      /// The later runtime version, where nothing else distinguishes them.
      var candidateVersion = candidate.Runtime.Version;
      var incumbentVersion = incumbent.Runtime.Version;
      // A missing version on either side never wins, so the incumbent is kept on a full tie.
      return candidateVersion != null
          && incumbentVersion != null
          && candidateVersion > incumbentVersion;
    }
  }
}
