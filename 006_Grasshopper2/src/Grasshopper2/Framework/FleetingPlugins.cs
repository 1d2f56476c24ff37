using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using GrasshopperIO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// A plugin that was installed fleetingly – i.e. for this session only – rather than
  /// into Yak's permanent package folder.
  /// </summary>
  public sealed class FleetingPlugin
  {
    /// <summary>
    /// Null names and folders become empty strings, so the properties are never null.
    /// </summary>
    internal FleetingPlugin(Guid id, string packageName, string versionFolder)
    {
      Id = id;
      PackageName = packageName ?? string.Empty;
      VersionFolder = versionFolder ?? string.Empty;
    }

    public Guid Id { get; }
    public string PackageName { get; }
    public string VersionFolder { get; }

    /// <summary>The loaded plugin instance, or null if it has not loaded successfully.</summary>
    public Plugin Plugin
    {
      // Looked up live on every access, so the result changes as plugins load. This is a linear
      // scan over the loaded plugins.
      get
      {
        foreach (Plugin plugin in PluginServer.State.LoadedPlugins)
        {
          if (plugin.Id == Id)
            return plugin;
        }
        return null;
      }
    }

    public override string ToString() => Plugin?.Name ?? PackageName;
  }

  /// <summary>
  /// The set of plugins that were installed fleetingly – for this Rhino session only –
  /// rather than into Yak's permanent package folder, plus the lifecycle around them:
  /// a persisted ledger so an in-use folder that could not be deleted in-session is
  /// cleaned up on the next launch instead, and promotion (a fleeting plugin installed
  /// permanently is no longer fleeting).
  /// </summary>
  public static class FleetingPlugins
  {
    public static event EventHandler Changed;
    private static void OnChanged()
    {
      // A failing subscriber is logged and never propagates into Register or Promote.
      try { Changed?.Invoke(null, EventArgs.Empty); }
      catch (Exception error) { Logger.Add(error, nameof(FleetingPlugins) + "." + nameof(Changed)); }
    }

    private static readonly ConcurrentDictionary<Guid, FleetingPlugin> _fleeting = new();
    private static readonly object _ledgerLock = new();

    /// <summary>True if any plugin is currently installed fleetingly.</summary>
    public static bool Any => !_fleeting.IsEmpty;

    public static bool IsFleeting(Guid pluginId)
      => !_fleeting.IsEmpty && _fleeting.ContainsKey(pluginId);

    /// <summary>
    /// True if the given disk location lies within a fleeting plugin's version folder. Lets
    /// callers that hold a plugin's .gha path but not its id recognise a fleeting install.
    /// </summary>
    public static bool IsFleetingLocation(string location)
    {
      if (_fleeting.IsEmpty || string.IsNullOrWhiteSpace(location))
        return false;
      foreach (FleetingPlugin item in _fleeting.Values)
      {
        string folder = item.VersionFolder;
        if (string.IsNullOrWhiteSpace(folder))
          continue;
        // The trailing separator stops a sibling folder that shares the prefix, such as v1 and
        // v10, from matching. The folder itself, without anything after it, does not match.
        string prefix = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                       + Path.DirectorySeparatorChar;
        if (location.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
          return true;
      }
      return false;
    }

    public static IEnumerable<FleetingPlugin> All => _fleeting.Values;

    /// <summary>Records a freshly installed fleeting plugin.</summary>
    public static bool Register(Guid pluginId, string packageName, string versionFolder)
    {
      if (pluginId == Guid.Empty)
        return false;
      FleetingPlugin item = new(pluginId, packageName, versionFolder);
      // A duplicate id is rejected without touching the ledger or raising Changed.
      if (!_fleeting.TryAdd(pluginId, item))
        return false;
      // The folder goes on the ledger at install time, so even a crash before ScheduleRemoval
      // still gets cleaned up at the next launch.
      AppendToLedger(item);
      Logger.Add(Level.Info,
                 "Plugin '" + packageName + "' was installed fleetingly from '" + versionFolder + "'.");
      OnChanged();
      return true;
    }

    /// <summary>
    /// Promotes a fleeting plugin (and every sibling sharing its version folder) to a
    /// permanent installation: clears the fleeting markers and keeps the folder.
    /// </summary>
    public static bool Promote(Guid pluginId)
    {
      if (!_fleeting.TryGetValue(pluginId, out FleetingPlugin anchor))
        return false;

      string folder = anchor.VersionFolder;
      List<string> promoted = new();
      // Iterates over a snapshot so entries can be removed during the loop. Every plugin sharing
      // the same folder is promoted together.
      foreach (KeyValuePair<Guid, FleetingPlugin> pair in _fleeting.ToArray())
      {
        if (!string.Equals(pair.Value.VersionFolder, folder, StringComparison.OrdinalIgnoreCase))
          continue;
        if (_fleeting.TryRemove(pair.Key, out FleetingPlugin removed))
          promoted.Add(removed.PackageName);
      }

      // Another thread may have promoted these plugins first; in that case nothing is written.
      if (promoted.Count == 0)
        return false;

      YakBridge.WriteInstalledMarker(folder);
      RemoveFromLedger(folder);
      Logger.Add(Level.Info,
                 "Fleeting plugin(s) '" + string.Join("', '", promoted) + "' were promoted to a permanent installation.");
      OnChanged();
      return true;
    }

    /// <summary>
    /// Deletes a fleeting version folder once it has been unloaded. A .gha cannot be unloaded
    /// from the AppDomain, so its files stay locked until the session ends – if that happens
    /// the folder is left on disk and recorded, and <see cref="ReconcileLedger"/> removes it
    /// on the next launch. Returns whether the folder is fully gone now.
    /// </summary>
    public static bool ScheduleRemoval(string versionFolder)
    {
      // Nothing to delete counts as already gone.
      if (string.IsNullOrWhiteSpace(versionFolder))
        return true;
      if (TryDeleteFolder(versionFolder))
        return true;
      AppendFolderToLedger(versionFolder);
      return false;
    }

    /// <summary>
    /// Walks the removal ledger, deleting every folder whose files are no longer locked.
    /// Returns how many were removed and how many remain pending.
    /// </summary>
    public static (int Removed, int Remaining) ReconcileLedger()
    {
      int removed = 0;
      List<string> remaining = new();
      // Holding the lock across read, delete and write keeps concurrent appends from being lost
      // when the ledger is rewritten.
      lock (_ledgerLock)
      {
        foreach (string folder in ReadLedger())
        {
          if (TryDeleteFolder(folder))
            removed++;
          else
            remaining.Add(folder);
        }
        WriteLedger(remaining);
      }
      if (removed > 0 || remaining.Count > 0)
        Logger.Add(Level.Info, $"Fleeting package ledger: {removed} removed, {remaining.Count} awaiting a later session.");
      return (removed, remaining.Count);
    }

    /// <summary>
    /// Final ledger pass at shutdown.
    /// </summary>
    public static void FlushOnShutdown() => ReconcileLedger();

    private static bool TryDeleteFolder(string folder)
    {
      if (string.IsNullOrWhiteSpace(folder))
        return true;
      try
      {
        // Drop the Yak marker only when this package has no other installed version left.
        if (!HasOtherVersion(folder))
          YakBridge.RemoveInstalledMarker(folder);
        // A folder that still cannot be deleted is left for ReconcileLedger and tried again
        // once the session has fully ended.
        if (Directory.Exists(folder))
          Directory.Delete(folder, recursive: true);
        // Also removes the package folder once its last version is gone. This is not recursive, so
        // it only ever removes an empty folder.
        string parent = Path.GetDirectoryName(folder);
        if (!string.IsNullOrWhiteSpace(parent)
            && Directory.Exists(parent)
            && Directory.GetFileSystemEntries(parent).Length == 0)
          Directory.Delete(parent, recursive: false);
        return true;
      }
      catch (Exception error)
      {
        Logger.Add(Level.Info,
                   "Fleeting package folder '" + folder + "' could not be deleted yet ("
                   + error.GetType().Name + "). It stays on the ledger and will be tried again next time Rhino starts.");
        return false;
      }
    }

    private static bool HasOtherVersion(string versionFolder)
    {
      try
      {
        string packageFolder = Path.GetDirectoryName(versionFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        if (string.IsNullOrWhiteSpace(packageFolder) || !Directory.Exists(packageFolder))
          return false;
        foreach (string sibling in Directory.EnumerateDirectories(packageFolder))
        {
          if (!SameFolder(sibling, versionFolder))
            return true;
        }
        return false;
      }
      catch (Exception error) { Logger.Add(error, nameof(FleetingPlugins) + "." + nameof(HasOtherVersion) + "(" + versionFolder + ")"); return true; }
    }

    private static bool SameFolder(string first, string second)
    {
      char[] separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
      return string.Equals(first?.TrimEnd(separators), second?.TrimEnd(separators), StringComparison.OrdinalIgnoreCase);
    }

    // ------------------------------------------------------------------
    // Ledger – one version folder per line
    // ------------------------------------------------------------------

    private static string LedgerPath => LedgerOverride ?? Folders.SettingsFolder + "FleetingPackages.txt";

    /// <summary>Routes the ledger to a different file when set.</summary>
    internal static string LedgerOverride { get; set; }

    private static string[] ReadLedger()
    {
      try
      {
        string path = LedgerPath;
        if (!File.Exists(path))
          return Array.Empty<string>();
        string[] lines = File.ReadAllLines(path);
        List<string> folders = new(lines.Length);
        foreach (string line in lines)
        {
          if (!string.IsNullOrWhiteSpace(line))
            folders.Add(line.Trim());
        }
        return folders.ToArray();
      }
      catch (Exception error) { Logger.Add(error, nameof(FleetingPlugins) + "." + nameof(ReadLedger) + "()"); return Array.Empty<string>(); }
    }

    private static void WriteLedger(IEnumerable<string> folders)
    {
      try
      {
        string path = LedgerPath;
        List<string> cleaned = new();
        foreach (string folder in folders)
        {
          if (!string.IsNullOrWhiteSpace(folder))
            cleaned.Add(folder);
        }
        // An empty ledger deletes the file, so an absent file is the normal state.
        if (cleaned.Count == 0)
          File.Delete(path);
        else
          File.WriteAllLines(path, cleaned);
      }
      catch (Exception error) { Logger.Add(error, nameof(FleetingPlugins) + "." + nameof(WriteLedger) + "()"); }
    }

    private static void AppendToLedger(FleetingPlugin fleeting)
      => AppendFolderToLedger(fleeting.VersionFolder);

    private static void AppendFolderToLedger(string versionFolder)
    {
      lock (_ledgerLock)
      {
        List<string> folders = new(ReadLedger());
        // Adding is idempotent; the comparison ignores case but not trailing separators.
        foreach (string existing in folders)
          if (string.Equals(existing, versionFolder, StringComparison.OrdinalIgnoreCase))
            return;
        folders.Add(versionFolder);
        WriteLedger(folders);
      }
    }

    private static void RemoveFromLedger(string versionFolder)
    {
      lock (_ledgerLock)
      {
        List<string> folders = new();
        foreach (string existing in ReadLedger())
        {
          if (!string.Equals(existing, versionFolder, StringComparison.OrdinalIgnoreCase))
            folders.Add(existing);
        }
        WriteLedger(folders);
      }
    }
  }
}
