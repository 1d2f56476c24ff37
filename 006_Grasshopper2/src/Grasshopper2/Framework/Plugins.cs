/*
 * Keeps an immutable record of plugin assembly locations in three groups: scoped (found but not
 * yet settled), loaded (with the matching Plugin and Assembly) and failed (with the matching
 * FailureInfo). Every change method returns either a new Plugins or the same instance when nothing
 * changed, so callers must keep the returned value. A location moves into the loaded or failed
 * group only if it is scoped at the time. Most lookups ignore case, but RemoveLocation matches
 * exactly.
 */
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// The constructor enforces that _failed and _failInfos have the same length, and that _loaded,
  /// _plugins and _assemblies have the same length. Index i in each group describes one entry.
  /// </summary>
  public sealed class Plugins
  {
    #region (private) fields
    /// <summary>
    /// Locations waiting to be loaded; each one leaves this array when it is moved to loaded or
    /// failed.
    /// </summary>
    private readonly string[] _scoped;
    private readonly string[] _failed;
    /// <summary>
    /// Parallel to _failed: _failInfos[i] explains why _failed[i] did not load.
    /// </summary>
    private readonly FailureInfo[] _failInfos;
    private readonly string[] _loaded;
    /// <summary>
    /// Parallel to _loaded, as is _assemblies.
    /// </summary>
    private readonly Plugin[] _plugins;
    private readonly System.Reflection.Assembly[] _assemblies;
    #endregion
    #region properties
    public static Plugins Empty
    {
      // Builds a fresh instance on every call; the empty arrays pass the constructor's length
      // checks.
      get { return new Plugins(new string[0], new string[0], new FailureInfo[0], new string[0], new Plugin[0], new System.Reflection.Assembly[0]); }
    }
    #endregion
    #region constructor
    private Plugins(string[] scoped, string[] failed, FailureInfo[] failInfos, string[] loaded, Plugin[] plugins, System.Reflection.Assembly[] assemblies)
    {
      _scoped = scoped ?? throw new ArgumentNullException(nameof(scoped));
      _failed = failed ?? throw new ArgumentNullException(nameof(failed));
      _failInfos = failInfos ?? throw new ArgumentNullException(nameof(failInfos));
      if (failed.Length != failInfos.Length)
      {
        throw new ArgumentException("The failed and failInfos arrays must contain an equal number of items.");
      }
      _loaded = loaded ?? throw new ArgumentNullException(nameof(loaded));
      _plugins = plugins ?? throw new ArgumentNullException(nameof(plugins));
      _assemblies = assemblies ?? throw new ArgumentNullException(nameof(assemblies));
      if (loaded.Length != plugins.Length)
      {
        throw new ArgumentException("The loaded and plugins arrays must contain an equal number of items.");
      }
      if (loaded.Length != assemblies.Length)
      {
        throw new ArgumentException("The loaded and assemblies arrays must contain an equal number of items.");
      }
    }
    #endregion
    #region contents
    /// <summary>
    /// A case-insensitive linear scan. A null or whitespace location throws rather than returning
    /// false, so every IsLocation query and the Add methods reject such locations.
    /// </summary>
    private static bool Contains(string[] array, string value)
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        throw new ArgumentException("Plugin location may not be null or empty.");
      }
      for (int i = 0; i < array.Length; i++)
      {
        if (string.Equals(array[i], value, StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }
      }
      return false;
    }
    public bool IsLocationScoped(string location)
    {
      return Contains(_scoped, location);
    }
    public bool IsLocationLoaded(string location)
    {
      return Contains(_loaded, location);
    }
    public bool IsLocationFailed(string location)
    {
      return Contains(_failed, location);
    }
    /// <summary>
    /// True if the location is in any group; AddScopedLocation uses this to avoid listing a
    /// location twice.
    /// </summary>
    public bool IsLocationKnown(string location)
    {
      if (Contains(_scoped, location))
      {
        return true;
      }
      if (Contains(_loaded, location))
      {
        return true;
      }
      if (Contains(_failed, location))
      {
        return true;
      }
      return false;
    }
    #endregion
    #region stored
    public IEnumerable<string> ScopedLocations
    {
      get { return _scoped; }
    }
    public IEnumerable<string> LoadedLocations
    {
      get { return _loaded; }
    }
    public IEnumerable<string> FailedLocations
    {
      get { return _failed; }
    }
    public int ScopedCount
    {
      get { return _scoped.Length; }
    }
    public int LoadedCount
    {
      get { return _loaded.Length; }
    }
    public int FailedCount
    {
      get { return _failed.Length; }
    }
    public IEnumerable<Plugin> LoadedPlugins
    {
      get { return _plugins; }
    }
    public IEnumerable<System.Reflection.Assembly> LoadedAssemblies
    {
      get { return _assemblies; }
    }
    #endregion
    #region computed
    /// <summary>
    /// Matches against each plugin's own Location rather than the _loaded strings, and returns the
    /// first match or null.
    /// </summary>
    public Plugin FindPlugin(string location)
    {
      int length = _plugins.Length;
      for (int i = 0; i < length; i++)
      {
        if (_plugins[i].Location.Equals(location, StringComparison.OrdinalIgnoreCase))
        {
          return _plugins[i];
        }
      }
      return null;
    }
    /// <summary>
    /// Yields entries by shared index, which relies on the parallel arrays staying aligned.
    /// </summary>
    public IEnumerable<(string Location, Plugin Plugin, System.Reflection.Assembly Assembly)> Loaded
    {
      get
      {
        int count = _loaded.Length;
        for (int i = 0; i < count; i++)
        {
          yield return (_loaded[i], _plugins[i], _assemblies[i]);
        }
      }
    }
    public IEnumerable<(string Location, FailureInfo Info)> Failures
    {
      get
      {
        int count = _failed.Length;
        for (int i = 0; i < count; i++)
        {
          yield return (_failed[i], _failInfos[i]);
        }
      }
    }
    /// <summary>
    /// Returns null when the location never failed.
    /// </summary>
    public FailureInfo FindFailureInfo(string location)
    {
      foreach (var failure in Failures)
      {
        if (failure.Location.Equals(location, StringComparison.OrdinalIgnoreCase))
        {
          return failure.Info;
        }
      }
      return null;
    }
    /// <summary>
    /// Counts two phases per location; loaded and failed entries have done both, and each ongoing
    /// loading attempt adds one. For example, with 2 scoped, 3 loaded, 1 failed and LoadingCount 1:
    /// amount = 4, total = 6, then amount = 8 + 1 = 9 and total = 12, giving 0.75.
    /// </summary>
    public float LoadingProgress
    {
      get
      {
        // each loaded/failed assembly has done its loading part
        // each scoped assembly will go through two of the main phases
        int amount = _loaded.Length + _failed.Length;
        int total = _scoped.Length + amount;
        amount *= 2; // account for scoped double phases
        amount += PluginServer.LoadingCount; // account for loading attempts
        total *= 2; // number of possible assembly phases
        return (float)amount / total;
      }
    }
    #endregion
    #region queries
    /// <summary>
    /// Removes only the first case-insensitive match. If the location was not scoped, the array
    /// reference is unchanged and the same instance is returned.
    /// </summary>
    public Plugins ForgetScopedLocation(string location)
    {
      var scoped = _scoped;
      for (int i = 0; i < _scoped.Length; i++)
      {
        if (string.Equals(location, _scoped[i], StringComparison.OrdinalIgnoreCase))
        {
          scoped = _scoped.RemoveAt(i);
          break;
        }
      }
      return scoped == _scoped ? this : new Plugins(scoped, _failed, _failInfos, _loaded, _plugins, _assemblies);
    }
    /// <summary>
    /// A location that is already known is logged and leaves the instance unchanged.
    /// </summary>
    public Plugins AddScopedLocation(string location)
    {
      // ensure the plugin is not already listed as scoped or loaded or failed
      if (IsLocationKnown(location))
      {
        Logger.Add(Level.Info, "Plugin already scoped: " + location);
        return this;
      }
      Logger.Add(Level.Info, "Plugin scoped: " + location);
      return new Plugins(_scoped.Append(location), _failed, _failInfos, _loaded, _plugins, _assemblies);
    }
    /// <summary>
    /// Only a scoped location can become loaded. A location that is already loaded, failed or was
    /// never scoped returns the same instance without adding the plugin.
    /// </summary>
    public Plugins AddLoadedPlugin(string location, Plugin plugin, System.Reflection.Assembly assembly)
    {
      if (plugin == null)
      {
        throw new ArgumentNullException(nameof(plugin));
      }
      if (assembly == null)
      {
        throw new ArgumentNullException(nameof(assembly));
      }
      if (IsLocationLoaded(location))
      {
        return this;
      }
      if (IsLocationFailed(location))
      {
        return this;
      }
      // These locals start as the current arrays, so the reference comparison below shows whether
      // the location was found in _scoped.
      var scoped = _scoped;
      var loaded = _loaded;
      var plugins = _plugins;
      var assemblies = _assemblies;
      for (int i = 0; i < _scoped.Length; i++)
      {
        if (string.Equals(_scoped[i], location, StringComparison.OrdinalIgnoreCase))
        {
          scoped = scoped.RemoveAt(i);
          // The location, plugin and assembly are appended together so that their indices stay
          // aligned.
          loaded = loaded.Append(location);
          plugins = plugins.Append(plugin);
          assemblies = assemblies.Append(assembly);
          break;
        }
      }
      return scoped == _scoped ? this : new Plugins(scoped, _failed, _failInfos, loaded, plugins, assemblies);
    }
    /// <summary>
    /// Mirrors AddLoadedPlugin: only a scoped location that is neither failed nor loaded moves to
    /// the failed group, along with its info.
    /// </summary>
    public Plugins AddFailedLocation(string location, FailureInfo info)
    {
      if (info == null)
      {
        throw new ArgumentNullException(nameof(info));
      }
      if (IsLocationFailed(location))
      {
        return this;
      }
      if (IsLocationLoaded(location))
      {
        return this;
      }
      var scoped = _scoped;
      var failed = _failed;
      var failInfo = _failInfos;
      for (int i = 0; i < _scoped.Length; i++)
      {
        if (string.Equals(_scoped[i], location, StringComparison.OrdinalIgnoreCase))
        {
          scoped = scoped.RemoveAt(i);
          failed = failed.Append(location);
          failInfo = failInfo.Append(info);
          break;
        }
      }
      return scoped == _scoped ? this : new Plugins(scoped, failed, failInfo, _loaded, _plugins, _assemblies);
    }
    /// <summary>
    /// Searches the failed group first, then the loaded group, removing one entry and its parallel
    /// data from the end backwards. The comparison is case-sensitive, so a location that differs in
    /// case is left in place. Scoped locations are never removed here; for them the same instance
    /// is returned.
    /// </summary>
    public Plugins RemoveLocation(string location)
    {
      var failed = _failed;
      var failInfo = _failInfos;
      for (int i = failed.Length - 1; i >= 0; i--)
      {
        if (string.Equals(failed[i], location, StringComparison.Ordinal))
        {
          failed = failed.RemoveAt(i);
          failInfo = failInfo.RemoveAt(i);
          return new Plugins(_scoped, failed, failInfo, _loaded, _plugins, _assemblies);
        }
      }
      var loaded = _loaded;
      var plugins = _plugins;
      var assemblies = _assemblies;
      for (int i = loaded.Length - 1; i >= 0; i--)
      {
        if (string.Equals(loaded[i], location, StringComparison.Ordinal))
        {
          loaded = loaded.RemoveAt(i);
          plugins = plugins.RemoveAt(i);
          assemblies = assemblies.RemoveAt(i);
          return new Plugins(_scoped, _failed, _failInfos, loaded, plugins, assemblies);
        }
      }
      return this;
    }
    #endregion
  }
}
