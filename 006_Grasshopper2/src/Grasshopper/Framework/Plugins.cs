/*
 * Holds one immutable snapshot of plug-in locations in three stages: scoped (waiting to load),
 * loaded and failed. Failed locations run parallel to their FailureInfo records, and loaded
 * locations run parallel to their Plugin and Assembly, index by index. Every alteration method
 * returns either this same instance, when nothing changes, or a new instance built from copied
 * arrays. PluginServer.ModifyState compares old and new snapshots by reference, so returning this
 * is how a method reports that nothing changed and no event is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Grasshopper.Extensions;

namespace Grasshopper.Framework {
  public sealed class Plugins {
    static public Plugins Empty {
      // Builds a new instance on every call, so two Empty results are never the same reference,
      // and ModifyState treats setting Empty as a change.
      get { return new Plugins(new string[0], new string[0], new FailureInfo[0], new string[0], new Plugin[0], new Assembly[0]); }
    }

    /// <summary>
    /// Enforces the parallel-array invariant: failed and failInfos must have equal lengths, and so
    /// must loaded, plugins and assemblies. Index i in each group describes the same location.
    /// </summary>
    private Plugins(string[] scoped, string[] failed, FailureInfo[] failInfos, string[] loaded, Plugin[] plugins, Assembly[] assemblies) {
      _scoped = scoped ?? throw new ArgumentNullException("scoped");
      _failed = failed ?? throw new ArgumentNullException("failed");
      _failInfos = failInfos ?? throw new ArgumentNullException("failInfos");
      if (failed.Length != failInfos.Length)
        throw new ArgumentException("The failed and failInfos arrays must contain an equal number of items.");
      _loaded = loaded ?? throw new ArgumentNullException("loaded");
      _plugins = plugins ?? throw new ArgumentNullException("plugins");
      _assemblies = assemblies ?? throw new ArgumentNullException("assemblies");
      if (loaded.Length != plugins.Length)
        throw new ArgumentException("The loaded and plugins arrays must contain an equal number of items.");
      if (loaded.Length != assemblies.Length)
        throw new ArgumentException("The loaded and assemblies arrays must contain an equal number of items.");
    }

    private readonly string[] _scoped;
    private readonly string[] _failed;
    private readonly FailureInfo[] _failInfos;
    private readonly string[] _loaded;

    private readonly Plugin[] _plugins;
    private readonly Assembly[] _assemblies;

    #region containment tests

    /// <summary>
    /// Matching ignores case, so "C:\A.rhp" and "c:\a.rhp" count as one location. A null or
    /// whitespace value throws, so every Is* test and IsLocationKnown throw on blank input.
    /// </summary>
    static bool Contains(string[] array, string value) {
      if (string.IsNullOrWhiteSpace(value))
        throw new ArgumentException("Plugin location may not be null or empty.");
      for (int i = 0; i < array.Length; i++) {
        if (string.Equals(array[i], value, StringComparison.OrdinalIgnoreCase))
          return true;
      }
      return false;
    }

    public bool IsLocationScoped(string location) => Contains(_scoped, location);
    public bool IsLocationLoaded(string location) => Contains(_loaded, location);
    public bool IsLocationFailed(string location) => Contains(_failed, location);

    /// <summary>
    /// AddScopedLocation relies on this test so a location already in any stage is never scheduled
    /// a second time.
    /// </summary>
    public bool IsLocationKnown(string location) {
      if (Contains(_scoped, location)) return true;
      if (Contains(_loaded, location)) return true;
      if (Contains(_failed, location)) return true;
      return false;
    }

    public IEnumerable<string> ScopedLocations => _scoped as IEnumerable<string>;
    public IEnumerable<string> LoadedLocations => _loaded as IEnumerable<string>;
    public IEnumerable<string> FailedLocations => _failed as IEnumerable<string>;

    public int ScopedCount => _scoped.Length;
    public int LoadedCount => _loaded.Length;
    public int FailedCount => _failed.Length;

    public IEnumerable<Plugin> LoadedPlugins => _plugins as IEnumerable<Plugin>;
    public IEnumerable<Assembly> LoadedAssemblies => _assemblies as IEnumerable<Assembly>;
    /// <summary>
    /// Compares against each Plugin's own Location property rather than the entry in _loaded.
    /// </summary>
    public Plugin FindPlugin(string location) {
      for (int i = 0; i < _plugins.Length; i++) {
        if (_plugins[i].Location.Equals(location, StringComparison.OrdinalIgnoreCase))
          return _plugins[i];
      }
      return null;
    }

    /// <summary>
    /// Yields matching entries from the three parallel arrays, so each tuple holds the location,
    /// its plugin and its assembly.
    /// </summary>
    public IEnumerable<(string, Plugin, Assembly)> Loaded { get {
      for (var i = 0; i < _loaded.Length; i++) yield return (_loaded[i], _plugins[i], _assemblies[i]);
    } }

    public IEnumerable<(string, FailureInfo)> Failures { get {
      for (var i = 0; i < _failed.Length; i++) yield return (_failed[i], _failInfos[i]);
    } }

    public FailureInfo FindFailureInfo(string location) {
      foreach (var failure in Failures) {
        if (failure.Item1.Equals(location, StringComparison.OrdinalIgnoreCase))
          return failure.Item2;
      }
      return null;
    }

    #endregion

    /// <summary>
    /// Each finished location (loaded or failed) counts two half-steps, and each location
    /// PluginServer is currently loading counts one. For example, 3 scoped, 1 loaded, 0 failed and
    /// 1 loading give completed = 1 and total = 4, then 2 + 1 = 3 over 8, which is 0.375. With all
    /// arrays empty the division is 0f/0f, which is NaN.
    /// </summary>
    public float LoadingProgress {
      get {
        var completed = _loaded.Length + _failed.Length;
        var total = _scoped.Length + completed;

        completed *= 2;
        completed += PluginServer.LoadingCount;
        total *= 2;

        return (float)completed / (float)total;
      }
    }

    #region alteration methods

    public Plugins ForgetScopedLocation(string location) {
      var result = _scoped;
      for (int i = 0; i < _scoped.Length; i++) {
        if (string.Equals(location, _scoped[i], StringComparison.OrdinalIgnoreCase)) {
          result = _scoped.RemoveAt(i);
          break;
        }
      }
      // An unchanged reference means no scoped entry matched, so the same instance is returned and
      // the caller sees no change.
      if (result == _scoped) return this;
      return new Plugins(result, _failed, _failInfos, _loaded, _plugins, _assemblies);
    }

    /// <summary>Schedule a plugin for loading at some point in the future.</summary>
    public Plugins AddScopedLocation(string location) {
      // Returning this for a known location makes PluginServer.ScopePlugin return false without
      // raising PluginScoped.
      if (IsLocationKnown(location)) return this;
      return new Plugins(_scoped.Append(location), _failed, _failInfos, _loaded, _plugins, _assemblies);
    }

    /// <summary>Moves a location from Scoped to Loaded.</summary>
    public Plugins AddLoadedPlugin(string location, Plugin plugin, Assembly assembly) {
      if (plugin == null) throw new ArgumentNullException("plugin");
      if (assembly == null) throw new ArgumentNullException("assembly");

      // A location is only moved if it is still scoped. If it is loaded, failed or absent, the
      // result is this.
      if (IsLocationLoaded(location)) return this;
      if (IsLocationFailed(location)) return this;

      var scoped = _scoped;
      var loaded = _loaded;
      var plugins = _plugins;
      var assemblies = _assemblies;
      for (int i = 0; i < _scoped.Length; i++) {
        if (string.Equals(_scoped[i], location, StringComparison.OrdinalIgnoreCase)) {
          scoped = scoped.RemoveAt(i);
          loaded = loaded.Append(location);
          plugins = plugins.Append(plugin);
          assemblies = assemblies.Append(assembly);
          break;
        }
      }
      // The scoped array is replaced only when a match was found, so this reference test detects
      // whether the move happened.
      if (_scoped == scoped) return this;
      return new Plugins(scoped, _failed, _failInfos, loaded, plugins, assemblies);
    }

    /// <summary>Move a location from Scoped to Failed.</summary>
    public Plugins AddFailedLocation(string location, FailureInfo info) {
      if (info == null) throw new ArgumentNullException("info");
      // Like AddLoadedPlugin, this records a failure only for a location that is still scoped. A
      // failure for an unscoped location leaves the snapshot unchanged.
      if (IsLocationFailed(location)) return this;
      if (IsLocationLoaded(location)) return this;

      var scoped = _scoped;
      var failed = _failed;
      var failInfos = _failInfos;
      for (int i = 0; i < _scoped.Length; i++) {
        if (string.Equals(_scoped[i], location, StringComparison.OrdinalIgnoreCase)) {
          scoped = scoped.RemoveAt(i);
          failed = failed.Append(location);
          failInfos = failInfos.Append(info);
          break;
        }
      }
      if (_scoped == scoped) return this;
      return new Plugins(scoped, failed, failInfos, _loaded, _plugins, _assemblies);
    }

    /// <summary>Forgets a plugin no matter whether or not it has been loaded.</summary>
    public Plugins RemoveLocation(string location) {
      // Unlike the other methods, matching here is ordinal, so case must agree exactly. The failed
      // list is searched first and the loaded list second. Only the last matching entry is
      // removed, and scoped entries are never touched.
      var f = _failed;
      var finfos = _failInfos;
      for (int i = _failed.Length - 1; i >= 0; i--) {
        if (string.Equals(f[i], location, StringComparison.Ordinal)) {
          f = f.RemoveAt(i);
          finfos = finfos.RemoveAt(i);
          return new Plugins(_scoped, f, finfos, _loaded, _plugins, _assemblies);
        }
      }
      var l = _loaded;
      var p = _plugins;
      var a = _assemblies;
      for (int i = l.Length - 1; i >= 0; i--) {
        if (string.Equals(l[i], location, StringComparison.Ordinal)) {
          l = l.RemoveAt(i);
          p = p.RemoveAt(i);
          a = a.RemoveAt(i);
          return new Plugins(_scoped, _failed, _failInfos, l, p, a);
        }
      }
      return this;
    }

    #endregion
  }
}
