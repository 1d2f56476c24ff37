using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Grasshopper2.Diagnostics;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Runtime;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// The single touch-point with <c>Yak.Core.dll</c>.
  ///
  /// <para><b>The dependency is optional.</b> Everything here is reached through
  /// reflection, and callers check <see cref="Available"/> first.</para>
  /// </summary>
  internal static class YakBridge
  {
    /// <summary>The Yak library's assembly name, and the only key used to find it.</summary>
    private const string AssemblyName = "Yak.Core";

    /// <summary>Guards <see cref="_yakCore"/> and <see cref="_yakCoreSought"/>.</summary>
    private static readonly object _coreLock = new object();

    /// <summary>
    /// Cached result of the search; stays null when Yak was sought and not found, so a failed
    /// search is not repeated.
    /// </summary>
    private static Assembly _yakCore;
    /// <summary>
    /// Set only after the search, so a null in _yakCore means "absent" only when this is true.
    /// </summary>
    private static bool _yakCoreSought;

    /// <summary>
    /// The assembly that defines the Yak types, or <c>null</c> when Yak is not present.
    ///
    /// Every type lookup in this class goes through this one instance, because a
    /// type loaded from a second copy of the assembly is a different type
    /// (<see cref="FindType"/>).
    /// </summary>
    private static Assembly CoreAssembly
    {
      get
      {
        lock (_coreLock)
        {
          // Once sought, the answer is fixed for the session, including a null one.
          if (_yakCoreSought) return _yakCore;

          _yakCore = FindCoreAssembly();
          _yakCoreSought = true;
          return _yakCore;
        }
      }
    }

    private static Assembly FindCoreAssembly()
    {
      // A copy that is already loaded is preferred, so that each Yak type has
      // only one definition. The match is on the name, not the path.
      foreach (Assembly assembly in System.AppDomain.CurrentDomain.GetAssemblies())
      {
        // The match is on the simple name only, so any loaded copy wins over loading a second one
        // from disk.
        if (string.Equals(assembly.GetName().Name, AssemblyName, StringComparison.OrdinalIgnoreCase))
          return assembly;
      }

      // Otherwise load it from the folder RhinoCommon was loaded from.
      try
      {
        // A null directory becomes an empty string, so the combined path is just the file name and
        // the existence check below decides.
        string path = System.IO.Path.Combine(
          System.IO.Path.GetDirectoryName(typeof(RhinoApp).Assembly.Location) ?? string.Empty,
          "Yak.Core.dll");

        if (System.IO.File.Exists(path))
          return Assembly.LoadFrom(path);

        // Absence is logged at Info level because the dependency is optional, not an error.
        Logger.Add(Level.Info, "Yak.Core.dll was not found at '" + path + "'. Package restore is unavailable.");
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "YakBridge.FindCoreAssembly");
      }

      // Reached both when the file is missing and when loading throws; callers treat either as Yak
      // being unavailable.
      return null;
    }

    /// <summary>
    /// A type from the assembly that defines Yak, so the objects created from it
    /// and the types passed to those objects are all of one definition.
    /// </summary>
    private static Type FindType(string name) => CoreAssembly?.GetType(name, false);

    /// <summary>
    /// Whether the Yak assembly is loaded and usable. Cheap enough to call on
    /// every panel update; the answer cannot change within a session.
    /// </summary>
    public static bool Available => FindType("Yak.YakClient") is not null;

    /// <summary>
    /// A Yak client over the configured sources and the default local package
    /// folder, or <c>null</c> when Yak is unavailable or no source is configured.
    /// </summary>
    public static object CreateClient(string product)
    {
      try
      {
        var clientType = FindType("Yak.YakClient");
        var productHeaderType = FindType("Yak.ProductHeaderValue");
        var factoryType = FindType("Yak.PackageRepositoryFactory");
        var repositoryType = FindType("Yak.IPackageRepository");

        // All four types must come from the same assembly; if any is missing, no client can be
        // built.
        if (clientType is null || productHeaderType is null || factoryType is null || repositoryType is null)
          return null;

        // The setting is a semicolon separated list rather than one entry.
        string sources = PackageManagerSettings.Sources;
        // An empty or whitespace-only setting means there is nothing to create a repository from.
        if (string.IsNullOrWhiteSpace(sources))
        {
          Logger.Add(Level.Info, "No package sources are configured, so no package can be restored.");
          return null;
        }

        // One product header is shared by every repository created below.
        object productHeader = Activator.CreateInstance(productHeaderType, product);

        // Bound by exact parameter types so that an overload with a different signature is never
        // picked.
        var create = factoryType.GetMethod(
          "Create",
          BindingFlags.Public | BindingFlags.Static,
          null,
          new[] { typeof(string), productHeaderType },
          null);

        if (create is null)
          return null;

        // Blank entries, such as the one after a trailing semicolon, are skipped below, so "a;;b;"
        // yields two repositories.
        string[] addresses = sources.Split(';');
        var created = new List<object>(addresses.Length);

        foreach (string address in addresses)
        {
          if (string.IsNullOrWhiteSpace(address))
            continue;

          object repository = create.Invoke(null, new object[] { address, productHeader });
          if (repository is not null)
            created.Add(repository);
        }

        // Only non-null repositories are counted, so a list of blank entries gives no client at
        // all.
        if (created.Count == 0)
          return null;

        // Typed array, because "Yak.YakClient" takes an IPackageRepository[] and
        // CreateInstance would otherwise see an Object[] and find no constructor.
        var array = Array.CreateInstance(repositoryType, created.Count);
        for (int i = 0; i < created.Count; i++)
          array.SetValue(created[i], i);

        // Passed as one typed array, so it binds to the constructor taking IPackageRepository[].
        object client = Activator.CreateInstance(clientType, array);

        var folder = clientType.GetProperty("PackageFolder");
        // Skipped silently when the property does not exist, leaving the client's own default
        // folder.
        folder?.SetValue(client, PackageFolder);

        return client;
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "YakBridge.CreateClient(" + product + ")");
        return null;
      }
    }

    /// <summary>
    /// The local folder Yak installs packages into.
    /// </summary>
    public static string PackageFolder => HostUtils.AutoInstallPlugInFolder(true);

    /// <summary>
    /// The name of the package that holds a plugin, found by searching the
    /// sources for the plugin's id, or <c>null</c>.
    /// </summary>
    public static async Task<string> FindPackageName(object client, Guid pluginId)
    {
      try
      {
        var search = client?.GetType().GetMethod("Search", new[] { typeof(string) });
        if (search is null) return null;

        // Yak's search takes a query string; a plugin id is looked up with the "guid:" prefix.
        object task = search.Invoke(client, new object[] { $"guid:{pluginId}" });
        var names = await Result(task).ConfigureAwait(false) as Array;
        if (names is null || names.Length == 0) return null;

        // The first match's Name field.
        var field = names.GetValue(0)?.GetType().GetField("Name");
        // Only the first match is used; any further matches are ignored.
        return field?.GetValue(names.GetValue(0)) as string;
      }
      catch (Exception exception)
      {
        Logger.Add(exception, $"{nameof(YakBridge)}.{nameof(FindPackageName)}({pluginId})");
        return null;
      }
    }

    /// <summary>
    /// The newest version of a package at the source, and the preferred version
    /// when the source carries it, with the newest version's display fields.
    /// </summary>
    public static async Task<YakVersionDetails> PickVersion(object client, string packageName, Version preferred)
    {
      try
      {
        var property = client?.GetType().GetProperty("Version");
        var version = property?.GetValue(client);

        var getAll = version?.GetType().GetMethod("GetAll", new[] { typeof(string) });
        if (getAll is null) return null;

        object task = getAll.Invoke(version, new object[] { packageName });
        var all = await Result(task).ConfigureAwait(false) as Array;
        if (all is null || all.Length == 0) return null;

        // Keyed by version number; a number listed twice keeps its last entry.
        var entries = new Dictionary<string, object>(all.Length, StringComparer.Ordinal);
        var numbers = new List<string>(all.Length);
        var releases = new List<string>(all.Length);

        for (int i = 0; i < all.Length; i++)
        {
          object entry = all.GetValue(i);
          var type = entry?.GetType();
          if (type is null) continue;

          string number = type.GetField("Number")?.GetValue(entry) as string;
          // Entries without a number are dropped, so they can be neither latest nor preferred.
          if (string.IsNullOrWhiteSpace(number)) continue;

          numbers.Add(number);
          entries[number] = entry;

          object prerelease = type.GetField("Prerelease")?.GetValue(entry);
          // A missing or non-bool Prerelease field counts as a release.
          if (prerelease is not true)
            releases.Add(number);
        }

        // Checked before Newest, which reads element 0 and would fail on an empty list.
        if (numbers.Count == 0) return null;

        // Releases win; prereleases count only when there is no release at all.
        string latest = Newest(releases.Count > 0 ? releases : numbers);

        // A preferred version is only reported if the source still carries it.
        string required = null;
        if (preferred is not null)
        {
          foreach (string number in numbers)
          {
            // Matched by parsed value, so "1.0" and "1.0.0" are not the same; Version treats the
            // missing build as -1.
            if (Version.TryParse(number, out var parsed) && parsed == preferred)
            {
              // The source's own spelling of the number is kept, not the preferred Version's.
              required = number;
              break;
            }
          }
        }

        return Describe(latest, required, entries);
      }
      catch (Exception exception)
      {
        Logger.Add(exception, $"YakBridge.PickVersion({packageName})");
        return null;
      }
    }

    private static YakVersionDetails Describe(string latest, string required, Dictionary<string, object> entries)
    {
      if (latest is null) return null;

      // Display fields stay null when the latest number has no entry; the version numbers are
      // still reported.
      if (!entries.TryGetValue(latest, out var entry) || entry is null)
        return new YakVersionDetails(latest, required, null, null, null);

      var type = entry.GetType();
      return new YakVersionDetails(
        latest,
        required,
        type.GetField("Description")?.GetValue(entry) as string,
        type.GetField("Authors")?.GetValue(entry) as string,
        type.GetField("HomepageUrl")?.GetValue(entry) as string);
    }

    /// <summary>
    /// The package's icon, as raw bytes, or null.
    /// </summary>
    public static async Task<byte[]> DownloadIcon(object client, string packageName, string number)
    {
      try
      {
        var product = client?.GetType().GetProperty("Version")?.GetValue(client);
        var method = product?.GetType().GetMethod("GetIconAsStream", new[] { typeof(string), typeof(string) });
        if (method is null) return null;

        object task = method.Invoke(product, new object[] { packageName, number });
        // A non-stream or null result is treated the same as no icon.
        if (await Result(task).ConfigureAwait(false) is not System.IO.Stream stream) return null;

        using (stream)
        using (var memory = new System.IO.MemoryStream())
        {
          stream.CopyTo(memory);
          byte[] bytes = memory.ToArray();
          // An empty stream is reported as no icon rather than as an empty image.
          return bytes.Length == 0 ? null : bytes;
        }
      }
      catch (Exception exception)
      {
        // A missing icon is the common, quiet case.
        Logger.Add(Level.Info, $"No icon for '{packageName}' {number} ({exception.GetType().Name}).");
        // Logged at Info, since most packages have no icon and the exception is expected.
        return null;
      }
    }

    /// <summary>
    /// The newest of these version numbers, using <see cref="Version"/> comparison
    /// wherever it applies.
    ///
    /// <c>[Version]</c> comparison is numeric, so "0.52.0" beats "0.8.0". A number
    /// that does not parse as a <see cref="Version"/> loses to one that does, and
    /// such numbers are compared ordinally among themselves.
    /// </summary>
    internal static string Newest(List<string> numbers)
    {
      // Requires at least one number; an empty list throws.
      string newest = numbers[0];
      bool newestParsed = Version.TryParse(newest, out var parsed);

      for (int i = 1; i < numbers.Count; i++)
      {
        bool parsedNow = Version.TryParse(numbers[i], out var candidate);

        if (parsedNow && newestParsed)
        {
          // Strictly greater, so among equal versions the first in the list is kept.
          if (candidate > parsed)
          {
            newest = numbers[i];
            parsed = candidate;
          }
        }
        else if (parsedNow && !newestParsed)
        {
          // A number Version can compare
          // is never beaten by one it cannot.
          newest = numbers[i];
          // From here on only parsed numbers can take over; unparsed ones are no longer compared.
          parsed = candidate;
          newestParsed = true;
        }
        else if (!parsedNow && !newestParsed && string.CompareOrdinal(numbers[i], newest) > 0)
        {
          // Ordinal comparison applies only while nothing seen so far parses; "b" beats "a", "10"
          // loses to "9".
          newest = numbers[i];
        }
      }

      return newest;
    }

    /// <summary>
    /// Downloads the package's file for <paramref name="number"/> to a file on
    /// disk and returns it, or <c>null</c>.
    /// </summary>
    public static async Task<string> Download(object client, string packageName, string number)
    {
      try
      {
        var product = client?.GetType().GetProperty("Version")?.GetValue(client);
        var method = product?.GetType().GetMethod("Download", new[] { typeof(string), typeof(string) });

        if (method is null) return null;

        object task = method.Invoke(product, new object[] { packageName, number });
        // The result is taken to be the downloaded file's path; anything that is not a string
        // gives null.
        return await Result(task).ConfigureAwait(false) as string;
      }
      catch (Exception exception)
      {
        Logger.Add(exception, $"YakBridge.Download({packageName} {number})");
        return null;
      }
    }

    /// <summary>
    /// Hands a downloaded package file to Yak for installation.
    ///
    /// Returns the version folder the install created, found by comparing the
    /// package's version folders before and after; <c>null</c> when no new
    /// folder appeared or the install failed.
    /// </summary>
    /// <param name="fleeting">
    /// Whether this install is fleeting. The package's <c>manifest.txt</c> is then
    /// adjusted and the new folder is made resolvable (<see cref="MakeResolvable"/>).
    /// </param>
    public static string Install(object client, string file, string packageName, bool fleeting)
    {
      try
      {
        var method = client?.GetType().GetMethod("Install", new[] { typeof(string) });
        if (method is null) return null;

        string root = System.IO.Path.Combine(PackageFolder, packageName);
        // Taken before the install so the new version folder can be found by difference
        // afterwards.
        var before = SubFolders(root);

        // The marker as it was before the install, for restoring it afterwards.
        string previous = null;
        bool hadMarker = false;

        // With no earlier versions there is no marker to preserve.
        if (fleeting && before.Count > 0)
          hadMarker = TryReadInstalledMarker(root, out previous);

        // Install is synchronous here; any return value is ignored and success is judged only by a
        // new folder.
        method.Invoke(client, new object[] { file });

        foreach (string folder in SubFolders(root))
        {
          // Only the first new folder is handled and returned; a second new one is left as it is.
          if (before.Contains(folder)) continue;

          if (fleeting)
          {
            // The fleeting version must not become the recorded version when it is the only one.
            if (before.Count == 0)
            {
              // Nothing was installed before, so the marker is removed.
              RemoveInstalledMarker(folder);
            }
            else if (hadMarker)
            {
              // Put back the marker the earlier versions had.
              RestoreInstalledMarker(root, previous);
            }
            else
            {
              // Earlier versions existed without a marker: mark the newest of them.
              string mark = NewestFolder(before);
              if (mark is not null)
                WriteInstalledMarker(mark);
            }

            // Fleeting folders are registered with the resolver here, since their dependencies are
            // not otherwise added.
            MakeResolvable(folder);
          }

          return folder;
        }

        Logger.Add(
          Level.Info,
          $"Installing '{packageName}' created no new folder under '{root}'. It cannot be tracked as a fleeting installation.");
        return null;
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "YakBridge.Install(" + file + ")");
        return null;
      }
    }

    /// <summary>
    /// The version folders directly under a package's folder, by full path.
    /// Empty when the package is absent.
    /// </summary>
    private static HashSet<string> SubFolders(string folder)
    {
      // Case-insensitive, matching Windows paths, so the before/after comparison does not see case
      // changes as new folders.
      var folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

      try
      {
        if (System.IO.Directory.Exists(folder))
          foreach (string subfolder in System.IO.Directory.EnumerateDirectories(folder))
            folders.Add(subfolder);
      }
      catch
      {
        // A missing package or unreadable folder is the same answer: nothing to
        // compare against. The caller decides what that means.
      }

      return folders;
    }

    /// <summary>
    /// The folder modified last, by full path, or null for an empty set.
    /// </summary>
    internal static string NewestFolder(IEnumerable<string> folders)
    {
      string newest = null;
      var newestWritten = DateTime.MinValue;

      foreach (string folder in folders)
      {
        try
        {
          var written = System.IO.Directory.GetLastWriteTimeUtc(folder);
          // The null check lets the first readable folder win even if its time equals
          // DateTime.MinValue.
          if (newest is null || written > newestWritten)
          {
            newest = folder;
            newestWritten = written;
          }
        }
        catch
        {
          // A folder whose write time cannot be read cannot be the newest one
          // that has been read, which is the only thing being chosen here.
        }
      }

      return newest;
    }

    /// <summary>
    /// The package's <c>manifest.txt</c>, or <c>null</c> when there is no package
    /// folder to reason about.
    /// </summary>
    private static string InstalledMarker(string packageFolder)
    {
      if (string.IsNullOrWhiteSpace(packageFolder)) return null;
      return System.IO.Path.Combine(packageFolder, "manifest.txt");
    }

    /// <summary>
    /// The package folder above a version folder, or <c>null</c> for a blank path.
    /// </summary>
    private static string PackageFolderOf(string versionFolder)
    {
      if (string.IsNullOrWhiteSpace(versionFolder)) return null;
      // Trailing separators are trimmed first; otherwise GetDirectoryName would return the version
      // folder itself.
      return System.IO.Path.GetDirectoryName(versionFolder.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar));
    }

    /// <summary>
    /// Deletes the <c>manifest.txt</c> of the package that holds a version folder.
    /// </summary>
    public static bool RemoveInstalledMarker(string versionFolder)
    {
      // The marker lives in the package folder, one level above the version folder.
      string marker = InstalledMarker(PackageFolderOf(versionFolder));
      if (string.IsNullOrWhiteSpace(marker)) return false;

      try
      {
        // A missing marker still counts as success, since the result is the same.
        if (System.IO.File.Exists(marker)) System.IO.File.Delete(marker);
        return true;
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "YakBridge.RemoveInstalledMarker(" + versionFolder + ")");
        return false;
      }
    }

    /// <summary>
    /// Writes the version folder's name and a newline to the <c>manifest.txt</c>
    /// of the package that holds it.
    /// </summary>
    public static bool WriteInstalledMarker(string versionFolder)
    {
      string marker = InstalledMarker(PackageFolderOf(versionFolder));
      if (string.IsNullOrWhiteSpace(marker)) return false;

      try
      {
        // The version folder's name is the version number written into the marker, e.g. "1.2.0\n".
        string number = System.IO.Path.GetFileName(versionFolder.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar));
        if (string.IsNullOrWhiteSpace(number)) return false;

        System.IO.File.WriteAllText(marker, number + "\n");
        return true;
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "YakBridge.WriteInstalledMarker(" + versionFolder + ")");
        return false;
      }
    }

    /// <summary>
    /// The marker's content, before a fleeting install overwrites it, so that
    /// <see cref="RestoreInstalledMarker"/> can leave the store the way it
    /// found it.
    /// </summary>
    internal static bool TryReadInstalledMarker(string packageFolder, out string contents)
    {
      contents = null;

      string marker = InstalledMarker(packageFolder);
      if (string.IsNullOrWhiteSpace(marker)) return false;

      try
      {
        // A missing marker leaves contents null yet returns true, so a restore will delete
        // whatever the install wrote.
        if (System.IO.File.Exists(marker))
          contents = System.IO.File.ReadAllText(marker);

        // True means "the state is known", not "a marker existed".
        return true;
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "YakBridge.TryReadInstalledMarker(" + packageFolder + ")");
        return false;
      }
    }

    /// <summary>
    /// Puts a package folder's marker back the way a fleeting install found it:
    /// in place when there was one, gone when there was not
    /// (<see cref="TryReadInstalledMarker"/>).
    /// </summary>
    internal static bool RestoreInstalledMarker(string packageFolder, string previous)
    {
      string marker = InstalledMarker(packageFolder);
      if (string.IsNullOrWhiteSpace(marker)) return false;

      try
      {
        // Null means there was no marker before, so any new one is removed.
        if (previous is null)
        {
          if (System.IO.File.Exists(marker)) System.IO.File.Delete(marker);
        }
        else
          System.IO.File.WriteAllText(marker, previous);

        return true;
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "YakBridge.RestoreInstalledMarker(" + packageFolder + ")");
        return false;
      }
    }

    /// <summary>
    /// Registers an installed version folder, and every folder in it that holds
    /// a <c>.rhp</c>, with Rhino's assembly resolver, so the plugin's
    /// dependencies can be found.
    /// </summary>
    private static void MakeResolvable(string versionFolder)
    {
      try
      {
        // The version folder itself is added as well as each folder holding a .rhp.
        AssemblyResolver.AddSearchFolder(versionFolder);

        foreach (string rhp in PluginFiles(versionFolder))
        {
          string pluginFolder = System.IO.Path.GetDirectoryName(rhp);
          if (!string.IsNullOrWhiteSpace(pluginFolder))
            AssemblyResolver.AddSearchFolder(pluginFolder);
        }
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "YakBridge.MakeResolvable(" + versionFolder + ")");
      }
    }

    /// <summary>
    /// Whether a location on disk belongs to a Yak-managed package rather than a
    /// plugin the user installed by hand, and the package's name when it does.
    /// </summary>
    public static bool IsYakPackage(string location, out string packageName)
    {
      packageName = null;
      if (string.IsNullOrWhiteSpace(location)) return false;

      try
      {
        string folder = PackageFolder;
        if (string.IsNullOrWhiteSpace(folder)) return false;

        // A separator is added so that a sibling folder such as "packages2" does not match
        // "packages".
        folder = folder.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
          + System.IO.Path.DirectorySeparatorChar;

        if (!location.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
          return false;

        // The package folder's immediate subfolder is the package name.
        string[] parts = location.Substring(folder.Length).Split(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        // At least package, version and file, e.g. "Foo\1.0\Foo.rhp" gives three parts; a bare
        // package folder does not count.
        if (parts.Length < 3 || string.IsNullOrWhiteSpace(parts[0]))
          return false;

        packageName = parts[0];
        return true;
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "YakBridge.IsYakPackage(" + location + ")");
        return false;
      }
    }

    /// <summary>
    /// The paths of every version folder Yak currently has installed for
    /// <paramref name="packageName"/>.
    /// </summary>
    public static string[] VersionFolders(string packageName)
    {
      if (string.IsNullOrWhiteSpace(packageName)) return Array.Empty<string>();

      var folders = SubFolders(System.IO.Path.Combine(PackageFolder, packageName));
      var paths = new string[folders.Count];
      // Order follows the hash set and is not sorted.
      folders.CopyTo(paths);
      return paths;
    }

    /// <summary>
    /// Removes an installed package through a Yak client over the local package
    /// folder.
    /// </summary>
    public static bool Remove(string packageName)
    {
      if (string.IsNullOrWhiteSpace(packageName)) return false;

      try
      {
        var clientType = FindType("Yak.YakClient");
        var repositoryType = FindType("Yak.IPackageRepository");
        if (clientType is null || repositoryType is null) return false;

        // No repositories are needed to remove from the local folder.
        var none = Array.CreateInstance(repositoryType, 0);
        object client = Activator.CreateInstance(clientType, none);
        clientType.GetProperty("PackageFolder")?.SetValue(client, PackageFolder);

        var remove = clientType.GetMethod("Remove", new[] { typeof(string) });
        if (remove is null) return false;

        object result = remove.Invoke(client, new object[] { packageName });
        // Anything but a true result, including void or null, counts as failure.
        return result is bool success && success;
      }
      catch (Exception exception)
      {
        // A failure is expected when the files are in use; the message tells the caller's user it
        // falls back to scheduling.
        Logger.Add(Level.Info, $"Yak could not remove '{packageName}' now ({exception.GetType().Name}). It will be scheduled for removal instead.");
        return false;
      }
    }

    /// <summary>Whether a package is currently installed in the local folder.</summary>
    public static bool IsInstalled(string packageName)
    {
      if (string.IsNullOrWhiteSpace(packageName)) return false;

      try
      {
        // A package folder that exists but has no version folders counts as not installed.
        return SubFolders(System.IO.Path.Combine(PackageFolder, packageName)).Count > 0;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// The <c>.rhp</c> plugin files in a folder, searched recursively.
    /// </summary>
    public static IEnumerable<string> PluginFiles(string folder)
    {
      if (string.IsNullOrWhiteSpace(folder) || !System.IO.Directory.Exists(folder))
        return Array.Empty<string>();

      try
      {
        // Materialised here so that enumeration errors are caught in this method, not later in the
        // caller.
        return System.IO.Directory.EnumerateFiles(folder, "*.rhp", System.IO.SearchOption.AllDirectories).ToArray();
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "YakBridge.PluginFiles(" + folder + ")");
        return Array.Empty<string>();
      }
    }

    /// <summary>
    /// Extracts <c>.Result</c> from a task object, waiting on it.
    /// </summary>
    /// <remarks>
    /// Dynamically typed on purpose: awaiting a <c>Task&lt;T&gt;</c> of a type
    /// owned by an optional assembly would be a compile-time dependency.
    /// </remarks>
    private static async Task<object> Result(object task)
    {
      // Non-task results, including null, give null rather than throwing.
      if (task is not Task awaitable)
        return null;

      // Faults and cancellation rethrow here and surface in the calling method's catch.
      await awaitable.ConfigureAwait(false);

      // Read straight off the task so the answer is right even for a type this
      // library has no compile-time binding to.
      return awaitable.GetType().GetProperty("Result")?.GetValue(awaitable);
    }
  }

  /// <summary>The display fields of one package version.</summary>
  internal sealed class YakVersionDetails
  {
    public YakVersionDetails(string latest, string required, string description, string authors, string homepage)
    {
      Latest = latest;
      Required = required;
      Description = description;
      Authors = authors;
      Homepage = homepage;
    }

    /// <summary>The newest version at the source, releases before prereleases.</summary>
    public string Latest { get; }

    /// <summary>The preferred version, or <c>null</c> when it is absent or not carried by the source.</summary>
    public string Required { get; }

    /// <summary>
    /// The next three are taken from the latest version's entry and are null when it lacks them.
    /// </summary>
    public string Description { get; }
    public string Authors { get; }
    public string Homepage { get; }
  }
}
