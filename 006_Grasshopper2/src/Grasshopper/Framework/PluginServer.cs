using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Grasshopper.Diagnostics;
using Grasshopper.Extensions;

using Rhino;
using Rhino.PlugIns;

namespace Grasshopper.Framework {
  // NOTE:    http://msdn.microsoft.com/en-us/library/ms173167.aspx
  //          https://stackoverflow.com/questions/293429/must-locking-in-net-be-on-an-object-that-is-readonly

  /// <summary>
  /// Handles all plug-in related tasks.
  /// A plug-in is an external assembly, containing functionality
  /// for the Grasshopper canvas. Only files that contain an implementation
  /// of Grasshopper.Framework.Plugin can be loaded as plug-ins.
  /// </summary>
  public static class PluginServer {
    #region event handlers

    /// <summary>
    /// Raised when a new plug-in location has been scheduled for loading.
    /// </summary>
    public static event EventHandler<PluginEventArgs> PluginScoped;

    /// <summary>
    /// Raised when a plug-in file location has been forgotten.
    /// This will not work for plug-ins that have already been loaded into the current process.
    /// The event is raised even if the location has not been scheduled for loading.
    /// </summary>
    public static event EventHandler<PluginEventArgs> PluginForgotten;

    /// <summary>
    /// Raised when a plug-in has been removed fron the loaded list.
    /// This will not work for plug-ins that have already been loaded into the current process.
    /// The event is raised even if the file location was not in the loaded list.
    /// </summary>
    public static event EventHandler<PluginEventArgs> PluginRemoved;

    ///// Raised when a plug-in is about to be loaded.
    public static event EventHandler<PluginEventArgs> PluginLoading;

    ///// Raised when a plug-in has been loaded successfully.
    public static event EventHandler<PluginEventArgs> PluginLoaded;

    /// <summary>
    /// Raised when a plug-in has failed to load.
    /// The event sender will be null.
    /// </summary>
    public static event EventHandler<PluginEventArgs> PluginFailed;

    /// <summary>
    /// Handler exceptions are swallowed so a subscriber cannot break scoping.
    /// </summary>
    static void OnPluginScoped(string location) {
      try {
        PluginScoped?.Invoke(null, new PluginEventArgs(State, location));
      }
      catch { }
    }

    static void OnPluginForgotten(string location) {
      try {
        PluginForgotten?.Invoke(null, new PluginEventArgs(State, location));
      }
      catch { }
    }

    static void OnPluginRemoved(string location) {
      try {
        PluginRemoved?.Invoke(null, new PluginEventArgs(State, location));
      }
      catch { }
    }

    /// <summary>
    /// The location is recorded in _loading before subscribers run, so LoadingProgress counts it
    /// while handlers execute.
    /// </summary>
    static void OnPluginLoading(string location) {
      try {
        Logger.Add(Level.Info, $"Begin loading plugin '{location}'");
        _loading.Add(location);
        PluginLoading?.Invoke(null, new PluginEventArgs(State, location));
      }
      catch (Exception e) {
        Logger.Add(e, "PluginServer.PluginLoading");
      }
    }

    static void OnPluginLoaded(string location) {
      try {
        Logger.Add(Level.Info, $"Completed loading plugin '{location}'");
        _loading.Remove(location);
        PluginLoaded?.Invoke(null, new PluginEventArgs(State, location));
      }
      catch (Exception e) {
        Logger.Add(e, "PluginServer.PluginLoaded");
      }
    }

    static void OnPluginFailed(string location, string failure) {
      try {
        Logger.Add(Level.Error, failure);
        _loading.Remove(location);
        PluginFailed?.Invoke(null, new PluginEventArgs(State, location));
      }
      catch (Exception e) {
        Logger.Add(e, "PluginServer.PluginFailed");
      }
    }

    #endregion

    #region mutability

    private static Plugins _state = Plugins.Empty;
    private static readonly object _lock = new object();

    static public Plugins State {
      get { return _state; }
      private set { _state = value ?? Plugins.Empty; }
    }

    /// <summary>
    /// Returns false when the new snapshot is the same reference, which is how the Plugins
    /// alteration methods report no change.
    /// </summary>
    static bool ModifyState(Plugins newInstance) {
      lock (_lock) {
        if (State == newInstance)
          return false;
        State = newInstance;
        return true;
      }
    }

    static bool ModifyState(Func<Plugins, Plugins> change) {
      lock (_lock)
        return ModifyState(change(State));
    }

    #endregion

    #region loading

    /// <summary>
    /// Schedules all standard plug-ins for loading.
    /// This includes core components, but it does not include Rhino components.
    /// </summary>
    static public int ScopeStandardPlugins() {
      int ScopeStandardPlugin(string location) {
        return ScopePlugin(location) ? 1 : 0;
      }

      // Special case: The plugin defining built-in objects should be handled first.
      var scoped = ScopeStandardPlugin(Assembly.GetAssembly(typeof(Maths)).Location);
      // ... and then the other plugins as defined by the components folder.
      foreach (var plugin in CorePlugins) scoped += ScopeStandardPlugin(plugin);
      return scoped;
    }

    /// <summary>
    /// Schedules all installed Rhino plug-ins for loading.
    /// </summary>
    static public int ScopeInstalledRhinoPlugins() {
      int ScopePlugin(string location) {
        return PluginServer.ScopePlugin(location) ? 1 : 0;
      }

      var scoped = 0;
      foreach (var plugin in RhinoPlugins)
        scoped += ScopePlugin(plugin);
      return scoped;
    }

    /// <summary>
    /// Schedules all installed custom plug-ins for loading.
    /// </summary>
    static public int ScopeCustomPlugins() {
      int ScopePlugin(string location) {
        return PluginServer.ScopePlugin(location) ? 1 : 0;
      }

      var scoped = 0;
      foreach (var plugin in CustomPlugins)
        scoped += ScopePlugin(plugin);

      return scoped;
    }

    /// <summary>
    /// Loads all of the scoped plugins.
    /// </summary>
    static public (int loaded, int failed) LoadAllScopedPlugins() =>
      LoadAllScopedPlugins(loc => !string.IsNullOrEmpty(loc));

    /// <summary>
    /// Loads the subset of scoped plugins matching a criterion.
    /// </summary>
    static public (int loaded, int failed) LoadAllScopedPlugins(Func<string, bool> filter) {
      var loaded = 0;
      var failed = 0;
      // ToArray copies the locations, because loading replaces State while the loop runs.
      foreach (var location in PluginServer.State.ScopedLocations.ToArray()) {
        if (filter(location)) {
          // Each load failure increments failed; this method never throws for a single bad
          // plug-in.
          if (LoadPlugin(location, out _)) // Best case scenario...
            loaded++;
          else failed++;
        }
      }
      return (loaded, failed);
    }

    /// <summary>
    /// Schedules a plug-in for loading and validation in the future.
    /// </summary>
    /// <param name="location">
    /// A file path pointing to a Grasshopper plug-in assembly.
    /// </param>
    /// <returns>
    /// True if the plugin was scheduled, false if the plug-in was already scheduled,
    /// or unscheduled and then rescheduled.
    /// </returns>
    static public bool ScopePlugin(string location) {
      // An event is raised only when the snapshot actually changed.
      if (ModifyState(s => s.AddScopedLocation(location))) {
        OnPluginScoped(location);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Forgets about a plug-in that has not yet been loaded.
    /// </summary>
    /// <param name="location">
    /// A file path pointing to a Grasshopper plug-in assembly.
    /// </param>
    static public bool ForgetPlugin(string location) {
      if (ModifyState(s => s.ForgetScopedLocation(location))) {
        OnPluginForgotten(location);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Removes a plug-in from the set of loaded locations.
    /// This does not work for plugins that have already been loaded into the current process.
    /// </summary>
    /// <param name="location">
    /// A file path pointing to a Grasshopper plug-in assembly.
    /// </param>
    static public bool RemovePlugin(string location) {
      if (ModifyState(s => s.RemoveLocation(location))) {
        // Runs only after the state has changed, so objects from the removed plug-in are dropped
        // before subscribers hear of it.
        ObjectProxies.RemoveUninstalledObjects();
        OnPluginRemoved(location);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Loads a single plug-in from a specified file path.
    /// </summary>
    static public bool LoadPlugin(string location, out FailureInfo failure) {
      // Load the file into memory (if possible).

      try {
        // Missing files are recorded as failed, so later attempts are rejected by the
        // AlreadyFailed check.
        if (!System.IO.File.Exists(location)) {
          failure = new FailureInfo(location, $"There is no plug-in file at '{location}'.", FailureKind.MissingFile, new System.IO.FileNotFoundException(location));
          var failed = failure;
          ModifyState(s => s.AddFailedLocation(location, failed));
          OnPluginFailed(location, failure.Reason);
          return false;
        }
      }
      catch (Exception e) {
        Logger.Add(e, "PluginServer.LoadPlugin()");
        failure = new FailureInfo(location, $"Grasshopper cannot access '{location}'.", FailureKind.NoFileAccess, e);
        var failed = failure;
        ModifyState(s => s.AddFailedLocation(location, failed));
        OnPluginFailed(location, failure.Reason);
        return false;
      }

      // Once we've checked that the location can be loaded, everything needs to pause
      // until we've done our job.

      lock (_lock) {
        if (!CanPluginBeLoaded(location, out failure)) {
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, failure.Reason);
          return false;
        }

        try {
          _loading.Add(location);

          Assembly assembly = null;
          var core = typeof(PluginServer).Assembly;
          // The core assembly is already in the process and is reused instead of being loaded a
          // second time.
          if (core.Location == location)
            assembly = core;
          else
            assembly = Rhino.Runtime.HostUtils.LoadAssemblyFrom(location);

          return LoadPlugin(location, assembly, out failure);
        }
        catch (BadImageFormatException t) {
          Logger.Add(t, "PluginServer.LoadPlugin()");
          failure = new FailureInfo(location, "File does not appear to be a .NET compliant assembly.", FailureKind.MissingAssemblyManifest, t);
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, failure.Reason);
          return false;
        }
        catch (Exception e) {
          Logger.Add(e, "PluginServer.LoadPlugin()");
          failure = new FailureInfo(location, e.Message, FailureKind.MissingAssemblyManifest, e);
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, failure.Reason);
          return false;
        }
      }
    }

    /// <summary>
    /// Loads a single plug-in from a provided assembly.
    /// </summary>
    static public bool LoadPlugin(string location, Assembly assembly, out FailureInfo failure) {
      if (assembly == null) {
        failure = new FailureInfo(location, "Assembly may not be null.", FailureKind.AssemblyNull, new NullReferenceException("assembly"));
        var failed = failure;
        ModifyState(s => s.AddFailedLocation(location, failed));
        OnPluginFailed(location, failure.Reason);
        return false;
      }

      lock (_lock) {
        // Checked again because the location overload can be called directly.
        if (!CanPluginBeLoaded(location, out failure)) {
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, failure.Reason);
          return false;
        }

        OnPluginLoading(location);

        // Rejects reflection-only assemblies, and assemblies already registered under another
        // location.
        if (!CanPluginBeLoaded(assembly, out failure)) {
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, $"Validation failed for '{assembly.FullName}': '{failure}'");
          return false;
        }

        // Ok... do all the work.

        Plugin plugin = HarvestPluginFromAssembly(assembly, out failure);
        // A plug-in type that cannot be harvested is reported with its failure; this check must
        // run before HarvestTypes.
        if (plugin == null) {
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, $"Plugin type failed for '{assembly.GetName()}': '{failure}'");
          return false;
        }

        try {
          plugin.HarvestTypes();
        }
        catch (Exception e) {
          failure = new FailureInfo(location, "Plug-in type registration failed.", FailureKind.ExceptedTypeHarvest, e);
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, $"Type harvesting failed for '{assembly.GetName()}': '{e.Message}'");
          return false;
        }

        // Recorded as loaded only after type harvesting succeeds, so a partial registration is
        // never stored.
        ModifyState(State.AddLoadedPlugin(location, plugin, assembly));
        OnPluginLoaded(location);
      }
      failure = null;
      return true;
    }

    internal static int LoadingCount {
      get {
        lock (_lock) {
          return _loading.Count;
        }
      }
    }

    static readonly HashSet<string> _loading = new HashSet<string>();

    #region helper methods

    /// <summary>Checks whether the component server is able to load mentioned plug-in.</summary>
    static bool CanPluginBeLoaded(string location, out FailureInfo failure) {
      if (string.IsNullOrWhiteSpace(location)) {
        failure = new FailureInfo(location, "Location may not be empty.", FailureKind.MissingFile, null);
        return false;
      }
      // Order matters: a location must be scoped, and must be neither loaded nor failed;
      // AddScopedLocation keeps these sets exclusive.
      if (!State.IsLocationScoped(location)) {
        failure = new FailureInfo(location, $"The plug-in from '{location}' must be scoped before it can be loaded.", FailureKind.NotYetScoped, null);
        return false;
      }
      if (State.IsLocationLoaded(location)) {
        failure = new FailureInfo(location, $"The plug-in from '{location}' has already been loaded.", FailureKind.AlreadyLoaded, null);
        return false;
      }
      if (State.IsLocationFailed(location)) {
        failure = new FailureInfo(location, $"The plug-in from '{location}' failed to load once already.", FailureKind.AlreadyFailed, null);
        return false;
      }

      failure = null;
      return true;
    }

    /// <summary>Checks whether the component server is able to load/validate given assembly.</summary>
    static bool CanPluginBeLoaded(Assembly assembly, out FailureInfo failure) {
      if (assembly.ReflectionOnly) {
        failure = new FailureInfo(assembly.Location, "Plug-in assembly was loaded into a Reflection-Only context.", FailureKind.AssemblyReflectionOnly, null);
        return false;
      }

      var loaded = State.LoadedAssemblies;
      foreach (var a in loaded) {
        if (a == assembly) {
          failure = new FailureInfo(assembly.Location, "This plug-in assembly has already been loaded.", FailureKind.AlreadyLoaded, null);
          return false;
        }
      }

      failure = null;
      return true;
    }

    /// <summary>Finds the plug-in class in the given assembly.</summary>
    static Plugin HarvestPluginFromAssembly(Assembly assembly, out FailureInfo failure) {
      failure = null;

      Plugin plugin = null;
      bool detectedNonEmptyPluginType = false;
      // The first concrete Plugin type with a parameterless constructor wins; types lacking one
      // only change the failure message.
      foreach (var type in assembly.ExportedTypes) {
        if (!type.IsAbstract && type.IsKindOf(typeof(Plugin))) {
          if (!type.HasEmptyConstructor()) {
            detectedNonEmptyPluginType = true;
          }
          else {
            try {
              plugin = Activator.CreateInstance(type) as Plugin;
              if (plugin == null) {
                failure = new FailureInfo(assembly.Location, "Plug-in core type could not be constructed.", FailureKind.ExceptedPluginInfo, null);
                return null;
              }
              break;
            }
            catch (Exception e) {
              failure = new FailureInfo(assembly.Location, "Plug-in core type could not be constructed.", FailureKind.ExceptedPluginInfo, e);
              return null;
            }
          }
        }
      }

      if (plugin == null && detectedNonEmptyPluginType) {
        failure = new FailureInfo(assembly.Location, "Plug-in core type lacks a parameter-less constructor.", FailureKind.ExceptedPluginInfo, null);
        return null;
      }

      // With no plug-in type, referenced assembly names choose the message: a Grasshopper2
      // reference means the plug-in type is missing, RhinoCommon alone means a Rhino-only plug-in.
      if (plugin == null) {
        var grasshopper2 = false;
        var rhinocommon = false;
        foreach (var reference in assembly.GetReferencedAssemblies()) {
          if (reference.FullName.StartsWith("Grasshopper2")) grasshopper2 = true;
          if (reference.FullName.StartsWith("RhinoCommon")) rhinocommon = true;
        }

        if (grasshopper2)  failure = new FailureInfo(assembly.Location, "Plug-in does not expose a Grasshopper.Framework.Plugin type.", FailureKind.MissingPluginInfo, null);
        else if (rhinocommon) failure = new FailureInfo(assembly.Location, "This is a Rhinoceros only plug-in, it does not have any Grasshopper functionality.", FailureKind.NotAGrasshopperPlugin, null);
        else failure = new FailureInfo(assembly.Location, "This is not a Grasshopper plug-in.", FailureKind.NotAGrasshopperPlugin, null);
        return null;
      }

      // Plugin Ids must be unique across loaded plug-ins, even when they come from different
      // files.
      foreach (var known in State.LoadedPlugins) {
        if (known.Id == plugin.Id) {
          failure = new FailureInfo(assembly.Location, $"A different plug-in with the ID '{plugin.Id}' has already been loaded.", FailureKind.ConflictingPluginId, null);
          return null;
        }
      }

      failure = null;
      return plugin;
    }

    #endregion

    #endregion

    #region find the plugin a component belongs to

    static public Plugin FindPluginForObject(Doc.IDocumentObject obj) {
      return FindPluginForObject(obj.GetType());
    }

    static public Plugin FindPluginForObject(Type objectType) {
      lock (_lock) {
        foreach (var plugin in PluginServer.State.LoadedPlugins) {
          if (plugin.OwnsObject(objectType))
            return plugin;
        }
      }
      return null;
    }

    #endregion

    #region locating assemblies on disk

    static public IEnumerable<string> ComponentAssemblies(PluginKind kind) {
      if (kind.HasFlag(PluginKind.CoreAssembly))
        foreach (var file in CorePlugins) yield return file;
      if (kind.HasFlag(PluginKind.FringeAssembly))
        foreach (var file in RhinoPlugins) yield return file;
      if (kind.HasFlag(PluginKind.CustomAssembly))
        foreach (var file in CustomPlugins) yield return file;
    }

    static public IEnumerable<string> CorePlugins => System.IO.Directory.EnumerateFiles(Folders.CoreComponentsFolder, "*.rhp", System.IO.SearchOption.TopDirectoryOnly);

    /// <summary>
    /// Lazy iterator: the include and exclude caches are rewritten only after a caller enumerates
    /// to the end. Entries are keyed by Id plus version (or "-"), so a new version is evaluated
    /// again.
    /// </summary>
    static public IEnumerable<string> RhinoPlugins {
      get {
        var includePath = Folders.SettingsFolder + "RhinoPluginInclude.txt";
        var excludePath = Folders.SettingsFolder + "RhinoPluginExclude.txt";

        var include = System.IO.File.Exists(includePath) ? System.IO.File.ReadAllLines(includePath) : new string[0];
        var exclude = System.IO.File.Exists(excludePath) ? System.IO.File.ReadAllLines(excludePath) : new string[0];

        foreach (var guid in Rhino.PlugIns.PlugIn.GetInstalledPlugIns().Keys) {
          // Grasshopper's own Rhino plug-in is skipped.
          if (guid == Folders.GrasshopperPluginId) continue;

          var info = Rhino.PlugIns.PlugIn.GetPlugInInfo(guid);
          if (info == null) continue;

          var code = $"{info.Id} {info.Version ?? "-"}";

          if (include.Contains(code)) { yield return info.FileName; continue; }
          else if (exclude.Contains(code)) continue;

          // Plug-ins that are load-protected and not yet loaded are neither yielded nor cached, so
          // they are checked again next time.
          if (info.IsLoaded || !info.IsLoadProtected(out _)) {
            if (IsCompliant(info)) {
              include = include.Append(code);
              yield return info.FileName;
            }
            else exclude = exclude.Append(code);
          }
        }

        // An empty list deletes its file instead of writing an empty one.
        if (include.Length == 0) System.IO.File.Delete(includePath);
        else System.IO.File.WriteAllLines(includePath, include);

        if (exclude.Length == 0) System.IO.File.Delete(excludePath);
        else System.IO.File.WriteAllLines(excludePath, exclude);
      }
    }

    /// <summary>
    /// Each line of the settings file is one path; a missing file yields nothing.
    /// </summary>
    static public IEnumerable<string> CustomPlugins => CustomPluginSettings is string file && System.IO.File.Exists(file) ? System.IO.File.ReadAllLines(file) : new string[0];

    static public bool InstallCustomPlugin(string path) {
      if (string.IsNullOrWhiteSpace(path) || !System.IO.File.Exists(path)) return false;

      var includes = CustomPlugins.ToArray();
      foreach (var existingInclude in includes) {
        // Duplicate detection is case-sensitive here, while scoping ignores case.
        if (string.Equals(existingInclude, path, StringComparison.Ordinal)) return false;
      }

      if (!IsCompliant(path)) return false;
      if (!ScopePlugin(path)) return false;
      // The path is written to the settings file only after it has scoped and loaded successfully.
      if (!LoadPlugin(path, out _)) return false;
      includes = includes.Append(path);
      System.IO.File.WriteAllLines(CustomPluginSettings, includes);
      return true;
    }

    static public bool UninstallCustomPlugin(string path) {
      if (string.IsNullOrWhiteSpace(path)) return false;

      var includes = CustomPlugins.ToArray();
      var original = includes.Length;
      // Iterates backwards so RemoveAt does not shift entries still to be visited, and removes
      // every duplicate.
      for (int i = includes.Length - 1; i >= 0; i--) {
        if (string.Equals(includes[i], path, StringComparison.Ordinal))
          includes = includes.RemoveAt(i);
      }
      if (original == includes.Length) return false;
      RemovePlugin(path);
      System.IO.File.WriteAllLines(CustomPluginSettings, includes);
      return true;
    }

    static string CustomPluginSettings => Folders.SettingsFolder + "CustomPluginInclude.txt";

    static bool IsCompliant(PlugInInfo info) {
      if (!info.IsDotNet) return false;
      if (info.ShipsWithRhino) return false;
      return IsCompliant(info.FileName);
    }

    static bool IsCompliant(string file) {
      if (string.IsNullOrWhiteSpace(file)) return false;
      if (!System.IO.File.Exists(file)) return false;

      try {
        // Any exception while loading or inspecting the file counts as non-compliant.
        var assembly = Assembly.LoadFile(file);
        if (!ReferencesGrasshopper(assembly)) return false;
        if (!ContainsPluginType(assembly)) return false;
        return true;
      }
      catch { return false; }
    }

    static bool ReferencesGrasshopper(Assembly assembly) {
      foreach (var reference in assembly.GetReferencedAssemblies()) {
        if (reference.Name == "Grasshopper2")
          return true;
      }
      return false;
    }

    static bool ContainsPluginType(Assembly assembly) {
      foreach (var type in assembly.ExportedTypes) {
        // Stricter than HarvestPluginFromAssembly: the type must also have a parameterless
        // constructor.
        if (!type.IsAbstract && type.HasEmptyConstructor() && type.IsKindOf(typeof(Plugin)))
          return true;
      }
      return false;
    }

    #endregion
  }
}
