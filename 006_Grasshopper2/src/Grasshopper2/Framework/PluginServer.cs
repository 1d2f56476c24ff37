using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;

using Grasshopper2.Doc;
using Grasshopper2.Extensions;

using Rhino;
using Rhino.Runtime;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// Provides a set of methods and events for working with Plugins.
  /// </summary>
  public static class PluginServer
  {
    #region Events
    /// <summary>
    /// Signals that a plugin was scoped.
    /// This is an internal event!
    /// </summary>
    public static event EventHandler<PluginEventArgs> PluginScoped;

    /// <summary>
    /// Signals that a plugin was forgotten from scoping.
    /// This is an internal event!
    /// </summary>
    public static event EventHandler<PluginEventArgs> PluginForgotten;

    /// <summary>
    /// Signals that a plugin was removed from the <see cref="PluginServer"/>.
    /// </summary>
    public static event EventHandler<PluginEventArgs> PluginRemoved;

    /// <summary>
    /// Signals that a plugin has begun loading.
    /// </summary>
    public static event EventHandler<PluginEventArgs> PluginLoading;

    /// <summary>
    /// Signals that a new plugin was loaded.
    /// </summary>
    public static event EventHandler<PluginEventArgs> PluginLoaded;

    /// <summary>
    /// Signals that a new plugin failed loading.
    /// </summary>
    public static event EventHandler<PluginEventArgs> PluginFailed;

    static void OnPluginScoped(string location)
    {
      // Handler exceptions are swallowed so a faulty subscriber cannot abort scoping.
      try { PluginScoped?.Invoke(null, new PluginEventArgs(State, location)); }
      catch { }
    }

    static void OnPluginForgotten(string location)
    {
      try { PluginForgotten?.Invoke(null, new PluginEventArgs(State, location)); }
      catch { }
    }

    static void OnPluginRemoved(string location)
    {
      try { PluginRemoved?.Invoke(null, new PluginEventArgs(State, location)); }
      catch { }
    }

    static void OnPluginLoading(string location)
    {
      // _loading is updated inside the try, so a failing handler is logged but the set of loading
      // locations still changes.
      try
      {
        Diagnostics.Logger.Add(Diagnostics.Level.Info, $"Begin loading plugin '{location}'");
        _loading.Add(location);
        PluginLoading?.Invoke(null, new PluginEventArgs(State, location));
      }
      catch (Exception e)
      {
        Diagnostics.Logger.Add(e, "PluginServer.PluginLoading");
      }
    }

    static void OnPluginLoaded(string location)
    {
      try
      {
        Diagnostics.Logger.Add(Diagnostics.Level.Info, $"Completed loading plugin '{location}'");
        _loading.Remove(location);
        PluginLoaded?.Invoke(null, new PluginEventArgs(State, location));
      }
      catch (Exception e)
      {
        Diagnostics.Logger.Add(e, "PluginServer.PluginLoaded");
      }
    }

    static void OnPluginFailed(string location, string failure)
    {
      try
      {
        Diagnostics.Logger.Add(Diagnostics.Level.Error, failure);
        _loading.Remove(location);
        PluginFailed?.Invoke(null, new PluginEventArgs(State, location));
      }
      catch (Exception e)
      {
        Diagnostics.Logger.Add(e, "PluginServer.PluginFailed");
      }
    }
    #endregion Events

    /// <summary>
    /// Stores the current state of plugins managed by the server instance.
    /// </summary>
    public static Plugins State
    {
      get => _state;
      // A null assignment becomes Plugins.Empty, so readers of State never see null.
      private set => _state = value ?? Plugins.Empty;
    }
    private static Plugins _state = Plugins.Empty;

    /// <summary>
    /// Used to by <see cref="State"/> to lockdown updates.
    /// </summary>
    private static readonly object _lock = new();

    /// <summary>
    /// Replaces <see cref="State"/> with a newly defined <see cref="Plugins"/>.
    /// If the two instances are ReferenceEqual, the state is not updated.
    /// </summary>
    private static bool ModifyState(Plugins newState)
    {
      lock (_lock)
      {
        // Plugins is replaced rather than mutated, so an operation that changes nothing returns
        // the same instance; that is what turns ScopePlugin, ForgetPlugin and RemovePlugin into
        // false without raising their events.
        if (ReferenceEquals(State, newState))
          return false;

        State = newState;
        return true;
      }
    }

    /// <summary>
    /// Derives the new <see cref="State"/> from the current one while holding the lock.
    /// </summary>
    private static bool ModifyState(Func<Plugins, Plugins> change)
    {
      lock (_lock)
        return ModifyState(change(State));
    }

    /// <summary>
    /// Resets and discovers all standard Grasshopper plugins.
    /// </summary>
    public static int ScopeStandardPlugins()
    {
      int successCount = 0;

      var grasshopperLibrary = typeof(Maths).Assembly;
      Diagnostics.Logger.Add(Diagnostics.Level.Info, $"Grasshopper2Assembly at: {grasshopperLibrary.Location}");

      var host = PluginRuntime.Host;
      Diagnostics.Logger.Add(Diagnostics.Level.Info, $"Rhino is hosting Grasshopper on {host.Describe()}");

      if (ScopePlugin(grasshopperLibrary.Location))
        ++successCount;

      foreach (string plugin in CorePlugins)
      {
        if (ScopePlugin(plugin))
          ++successCount;
      }

      return successCount;
    }

    /// <summary>
    /// Resets and discovers all Grasshopper plugins part of the Yak framework.
    /// </summary>
    public static int ScopeYakPlugins()
    {
      int successCount = 0;

      try
      {
        foreach (string plugin in YakPlugins)
        {
          if (ScopePlugin(plugin))
            ++successCount;
        }
      }
      catch (Exception e)
      {
        Diagnostics.Logger.Add(e, nameof(PluginServer) + "." + nameof(ScopeYakPlugins) + "()");
      }

      return successCount;
    }

    /// <summary>
    /// Resets and discovers custom Grasshopper plugins.
    /// </summary>
    public static int ScopeCustomPlugins()
    {
      int successCount = 0;

      foreach (string plugin in CustomPlugins)
      {
        try
        {
          string loadable = PluginVariants.Resolve(plugin);

          if (!string.Equals(loadable, plugin, StringComparison.OrdinalIgnoreCase))
          {
            Diagnostics.Logger.Add(Diagnostics.Level.Info,
              $"Custom plugin '{plugin}' was substituted with '{loadable}', which suits {PluginRuntime.Host.Describe()}.");
          }

          if (ScopePlugin(loadable))
            ++successCount;
        }
        catch (Exception e)
        {
          Diagnostics.Logger.Add(e, $"{nameof(PluginServer)}.{nameof(ScopeCustomPlugins)}({plugin})");
        }
      }

      return successCount;
    }

    /// <summary>
    /// Loads all scoped plugins.
    /// </summary>
    /// <returns>A tuple containing the number of loaded plugins and the number of failed loads.</returns>
    public static (int valid, int invalid) LoadAllScopedPlugins()
    {
      int valid = 0;
      int invalid = 0;

      // 1. Look at each scoped file's manifest and record its identity, without loading anything.
      var candidates = new List<PluginIdentity>();
      // Copied with ToArray because scoping a variant further down changes State while candidates
      // are being gathered.
      foreach (string location in State.ScopedLocations.ToArray())
      {
        if (string.IsNullOrEmpty(location))
          continue;

        // A file whose manifest cannot be read still takes part as an anonymous identity, so it is
        // loaded and fails with a specific reason rather than vanishing.
        candidates.Add(HarvestIdentityFromFile(location) ?? PluginIdentity.Anonymous(location));
      }

      // 2. Drop plugins built for another runtime, and of plugins presenting the same id keep only one.
      invalid += FailIncompatibleCandidates(candidates);
      invalid += FailConflictingCandidates(candidates);

      // 3. Load the core plugin first, if one is scoped, so the framework is available to all else.
      int coreIndex = candidates.FindIndex(IsCoreCandidate);
      // coreIndex of 0 needs no move, and -1 means no core candidate, which leaves the order
      // alone.
      if (coreIndex > 0)
      {
        var core = candidates[coreIndex];
        candidates.RemoveAt(coreIndex);
        candidates.Insert(0, core);
      }

      // The core may already be loaded from an earlier pass, in which case every candidate may
      // load straight away.
      bool coreLoaded = CorePlugin is not null;
      if (coreLoaded)
        AdvanceLoadState(LoadState.Core);

      // 4. Load the remainder, but leave everything scoped when the core plugin never managed to load.
      foreach (var candidate in candidates)
      {
        // Since the core was moved to the front, reaching a non-core candidate with the core still
        // unloaded means it failed or was absent, and the rest are left scoped for a later
        // attempt.
        if (!coreLoaded && !IsCoreCandidate(candidate))
        {
          Diagnostics.Logger.Add(Diagnostics.Level.Error, "The core plugin has not been loaded, the remaining plugins stay scoped.");
          break;
        }

        if (LoadPlugin(candidate.Location, out _))
          ++valid;
        else
          ++invalid;

        // The load state advances once, right after the core's own load succeeds, so later plugins
        // load with the Core stage already reached.
        if (!coreLoaded && CorePlugin is not null)
        {
          coreLoaded = true;
          AdvanceLoadState(LoadState.Core);
        }
      }

      // Nothing else is scoped for loading, so all that could be loaded, was.
      if (State.ScopedCount == 0)
        AdvanceLoadState(LoadState.Plugins);

      return (valid, invalid);
    }

    /// <summary>
    /// Tells whether a harvested plugin is the core plugin.
    /// </summary>
    /// <remarks>
    /// Either it announces the core id, or it is the very assembly functioning right now as the
    /// core plugin.
    /// </remarks>
    private static bool IsCoreCandidate(PluginIdentity candidate)
    {
      if (candidate.Id == GrasshopperCorePlugin.CoreId)
        return true;

      string currently = typeof(PluginServer).Assembly.Location;
      return string.Equals(candidate.Location, currently, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Records every candidate built for an environment incompatible with PluginRuntime.Host as failed,
    /// unless a variant of it suits the host, in which case that variant is scoped instead.
    /// </summary>
    private static int FailIncompatibleCandidates(List<PluginIdentity> candidates)
    {
      int failures = 0;
      var host = PluginRuntime.Host;

      // Runs backwards so RemoveAt(i) does not shift candidates still to be visited; variants
      // appended at the end are not re-examined.
      for (int i = candidates.Count - 1; i >= 0; --i)
      {
        var candidate = candidates[i];
        if (candidate.Runtime.FitnessFor(host) != RuntimeFitness.Incompatible)
          continue;

        // A variant of this plugin may exist which suits the current environment.
        string lieu = PluginVariants.Resolve(candidate.Location, host);
        var variant = string.Equals(lieu, candidate.Location, StringComparison.OrdinalIgnoreCase)
                      ? null : HarvestIdentityFromFile(lieu);

        if (variant is not null && variant.Runtime.FitnessFor(host) != RuntimeFitness.Incompatible)
        {
          Diagnostics.Logger.Add(Diagnostics.Level.Info, 
            $"The plugin at '{candidate.Location}' was built for {candidate.Runtime.Describe()} and was substituted with '{lieu}', which suits {host.Describe()}.");
          candidates.RemoveAt(i);
          // Skips a variant already among the candidates, so two incompatible copies that resolve
          // to the same variant only add it once.
          if (!ContainsLocation(candidates, lieu))
          {
            // The variant must be scoped too, because LoadPlugin refuses locations that are not
            // scoped; the incompatible original stays scoped but is not loaded in this pass.
            ScopePlugin(lieu);
            candidates.Add(variant);
          }

          continue;
        }

        RejectWrongRuntime(candidate, "No copy of this plugin for the current runtime was found.");
        candidates.RemoveAt(i);
        ++failures;
      }

      return failures;
    }

    /// <summary>
    /// Records that a plugin was built for an environment other than the one it is loaded into.
    /// </summary>
    private static FailureInfo RejectWrongRuntime(PluginIdentity candidate, string closing)
    {
      var host = PluginRuntime.Host;
      string reason = $"The plugin '{candidate.Name}' was built for {candidate.Runtime.Describe()}, but Rhino is running on {host.Describe()}.";
      if (!string.IsNullOrWhiteSpace(closing))
        reason += " " + closing;

      var failure = new FailureInfo(candidate.Location, reason, FailureKind.WrongRuntime);
      Diagnostics.Logger.Add(Diagnostics.Level.Error, "Plugin load failure: " + reason);

      ModifyState(s => s.AddFailedLocation(candidate.Location, failure));
      OnPluginFailed(candidate.Location, failure.Reason);
      return failure;
    }

    /// <summary>
    /// Tells whether any of the given candidates concerns the given location.
    /// </summary>
    private static bool ContainsLocation(List<PluginIdentity> candidates, string location)
    {
      foreach (var candidate in candidates)
      {
        if (string.Equals(candidate.Location, location, StringComparison.OrdinalIgnoreCase))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Finds plugins which claim identical plugin ids and fails all but one of each such group,
    /// based on what Rhino itself has registered and which candidate is the most plausible primary.
    /// </summary>
    private static int FailConflictingCandidates(List<PluginIdentity> candidates)
    {
      int failures = 0;
      var byId = new Dictionary<Guid, List<PluginIdentity>>();

      foreach (var candidate in candidates)
      {
        // Guid.Empty means no id was declared, so such candidates cannot conflict with each other
        // and are not grouped.
        if (candidate.Id == Guid.Empty)
          continue;

        if (!byId.TryGetValue(candidate.Id, out var group))
          byId.Add(candidate.Id, group = new List<PluginIdentity>());
        group.Add(candidate);
      }

      foreach (var group in byId.Values)
      {
        if (group.Count < 2)
          continue;

        var preferred = PickPreferredPlugin(group, out var preference);

        foreach (var other in group)
        {
          if (ReferenceEquals(other, preferred))
            continue;

          var conflict = new PluginConflict(preferred, other, preference);
          var failure = new FailureInfo(other.Location, conflict.Describe(), FailureKind.ConflictingPluginId, conflict);

          Diagnostics.Logger.Add(Diagnostics.Level.Error, "Plugin load failure: " + failure.Reason);
          ModifyState(s => s.AddFailedLocation(other.Location, failure));
          OnPluginFailed(other.Location, failure.Reason);

          // Removing from candidates is fine here because the loop iterates group, not candidates.
          candidates.Remove(other);
          ++failures;
        }
      }

      return failures;
    }

    /// <summary>
    /// Decides which of multiple candidates which claim the same plugin id deserves to remain
    /// scoped for loading. Exactly one wins, and the loser(s) are never loaded.
    /// </summary>
    private static PluginIdentity PickPreferredPlugin(List<PluginIdentity> group, out ConflictPreference preference)
    {
      // Narrow the group to the candidates fittest for the environment at hand.
      var fittest = FittestPlugins(group);
      // When runtime fitness alone singles out one candidate, Rhino's registration and versions
      // are not consulted.
      if (fittest.Count == 1)
      {
        preference = ConflictPreference.RuntimeMatch;
        return fittest[0];
      }

      group = fittest;

      // Next, whichever plugin Rhino itself recorded as the one which should occupy this id.
      string registered = null;

      // Any exception from Rhino is treated as no registration, so the decision falls back to
      // versions.
      try { registered = Rhino.PlugIns.PlugIn.PathFromId(group[0].Id); }
      catch { }

      if (!string.IsNullOrWhiteSpace(registered))
      {
        foreach (var candidate in group)
        {
          if (string.Equals(candidate.Location, registered, StringComparison.OrdinalIgnoreCase))
          {
            preference = ConflictPreference.RhinoRegistered;
            return candidate;
          }
        }
      }

      // Failing that, the freshest build.
      var preferred = group[0];
      bool tied = false;
      // tied only reflects the current maximum: versions 1.0, 1.0, 2.0 give preferred 2.0 with
      // tied false, while 2.0, 1.0, 2.0 end tied.
      for (int i = 1; i < group.Count; ++i)
      {
        int comparison = group[i].Version.CompareTo(preferred.Version);
        if (comparison > 0)
        {
          preferred = group[i];
          tied = false;
        }
        else if (comparison == 0)
        {
          tied = true;
        }
      }

      if (!tied)
      {
        preference = ConflictPreference.NewerVersion;
        return preferred;
      }

      // A tie cannot be settled by version either. Resolve it predictably all the same, favouring
      // plugins which are not on the custom plugin list.
      var tiedGroup = new List<PluginIdentity>();
      foreach (var candidate in group)
      {
        // Only candidates sharing the highest version enter the tie-break; lower versions lost
        // already.
        if (candidate.Version.CompareTo(preferred.Version) == 0)
          tiedGroup.Add(candidate);
      }

      tiedGroup.Sort(ComparePluginPreference);
      preference = ConflictPreference.Arbitrary;
      return tiedGroup[0];
    }

    /// <summary>
    /// All candidates which claim the same plugin id, narrowed down to the ones which fit the
    /// environment at hand best.
    /// </summary>
    /// <remarks>
    /// Incompatible plugins were already dealt with.
    /// </remarks>
    private static List<PluginIdentity> FittestPlugins(List<PluginIdentity> group)
    {
      var host = PluginRuntime.Host;
      var best = RuntimeFitness.Incompatible;

      foreach (var candidate in group)
      {
        var fitness = candidate.Runtime.FitnessFor(host);
        // Relies on RuntimeFitness being ordered so that a greater value means a better fit.
        if (fitness > best)
          best = fitness;
      }

      var fittest = new List<PluginIdentity>();
      foreach (var candidate in group)
      {
        // Several candidates can share the best fitness, and all of them go on to the next stage
        // of the decision.
        if (candidate.Runtime.FitnessFor(host) == best)
          fittest.Add(candidate);
      }

      return fittest;
    }

    /// <summary>
    /// Orders two tied candidates. Negative means the first one wins.
    /// </summary>
    private static int ComparePluginPreference(PluginIdentity a, PluginIdentity b)
    {
      // A plugin which is not on the custom plugin list comes first.
      bool customA = IsCustomPlugin(a.Location);
      bool customB = IsCustomPlugin(b.Location);
      if (customA != customB)
        return customA ? 1 : -1;

      // Location is the only thing left which can tell candidates apart in a replicable way.
      return string.Compare(a.Location, b.Location, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Proposes the existence of a new plugin.
    /// </summary>
    public static bool ScopePlugin(string location)
    {
      if (ModifyState(s => s.AddScopedLocation(location)))
      {
        OnPluginScoped(location);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Forgets a plugin from being scoped, if it had been scoped.
    /// </summary>
    public static bool ForgetPlugin(string location)
    {
      if (ModifyState(s => s.ForgetScopedLocation(location)))
      {
        OnPluginForgotten(location);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Removes a plugin from this instance.
    /// </summary>
    public static bool RemovePlugin(string location)
    {
      if (ModifyState(s => s.RemoveLocation(location)))
      {
        // Objects belonging to the removed plugin are cleared before subscribers learn of the
        // removal.
        ObjectProxies.RemoveUninstalledObjects();
        OnPluginRemoved(location);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Given a path to a *.rhp file, attempts to load and parse the document for type info.
    /// </summary>
    /// <returns>A <see cref="FailureInfo"/> describing what went wrong, the moment this fails.</returns>
    public static bool LoadPlugin(string location, out FailureInfo failure)
    {
      try
      {
        // File.Exists itself does not throw, but anything else raised while probing is reported as
        // NoFileAccess.
        if (!File.Exists(location))
        {
          string missing = $"There is no plugin file at '{location}'.";
          Diagnostics.Logger.Add(Diagnostics.Level.Error, missing);
          failure = new FailureInfo(location, missing, FailureKind.MissingFile, new FileNotFoundException(location));
          var missingFailure = failure;
          ModifyState(s => s.AddFailedLocation(location, missingFailure));
          OnPluginFailed(location, failure.Reason);
          return false;
        }
      }
      catch (Exception e)
      {
        string denied = $"Grasshopper cannot access '{location}'.";
        Diagnostics.Logger.Add(Diagnostics.Level.Error, denied);
        Diagnostics.Logger.Add(e, $"{nameof(PluginServer)}.{nameof(LoadPlugin)}()");
        failure = new FailureInfo(location, denied, FailureKind.NoFileAccess, e);
        var deniedFailure = failure;
        ModifyState(s => s.AddFailedLocation(location, deniedFailure));
        OnPluginFailed(location, failure.Reason);
        return false;
      }

      // _lock is the same lock ModifyState takes; Monitor is re-entrant, so the state updates
      // below still work on this thread.
      lock (_lock) // Don't allow parallel loading.
      {
        if (!CanPluginBeLoaded(location, out failure))
        {
          Diagnostics.Logger.Add(Diagnostics.Level.Error, $"Plugin load failure: {failure}");
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, failure.Reason);
          return false;
        }

        // A plugin whose id is already loaded, or which was built for another runtime,
        // is rejected before its assembly is loaded.
        var identity = HarvestIdentityFromFile(location);
        // A missing identity skips both pre-checks; the assembly is then loaded and checked by
        // HarvestPluginFromAssembly instead.
        if (identity is not null && FindLoadedConflict(identity, out failure))
        {
          Diagnostics.Logger.Add(Diagnostics.Level.Error, "Plugin load failure: " + failure.Reason);
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, failure.Reason);
          return false;
        }

        if (identity is not null && identity.Runtime.FitnessFor(PluginRuntime.Host) == RuntimeFitness.Incompatible)
        {
          failure = RejectWrongRuntime(identity, null);
          return false;
        }

        try
        {
          // Added before the assembly loads so IsLoading is already true during the load;
          // OnPluginLoaded or OnPluginFailed removes it again.
          _loading.Add(location);

          // Avoid loading ourselves again.
          // Note no other LoadPlugin(..) method is used here, if our core plugin exists, it was loaded before us!
          // Either way; OnPluginLoaded will add the loaded plugin to the state variable.
          Assembly newPlugin = null;
          var self = typeof(PluginServer).Assembly;
          // Ordinal, case-sensitive comparison; a path differing only in case would load this
          // assembly a second time.
          if (self.Location == location)
            newPlugin = self;
          else
            newPlugin = HostUtils.LoadAssemblyFrom(location);

          // Same-thread reentry into the overload taking an Assembly, which repeats the scoped,
          // loaded and failed checks.
          return LoadPlugin(location, newPlugin, out failure);
        }
        catch (BadImageFormatException badFormat)
        {
          Diagnostics.Logger.Add(badFormat, $"{nameof(PluginServer)}.{nameof(LoadPlugin)}()");
          failure = new FailureInfo(location, "File does not appear to be a .NET compliant assembly.", FailureKind.MissingAssemblyManifest, badFormat);
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, failure.Reason);
          return false;
        }
        catch (Exception e)
        {
          Diagnostics.Logger.Add(e, $"{nameof(PluginServer)}.{nameof(LoadPlugin)}()");
          failure = new FailureInfo(location, DescribeLoadException(e), ClassifyLoadException(e), e);
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, failure.Reason);
          return false;
        }
      }
    }

    /// <summary>
    /// Tells what sort of failure an exception which surfaced while loading a plugin stands for.
    /// </summary>
    private static FailureKind ClassifyLoadException(Exception exception)
    {
      // A change to Grasshopper's surface since the plugin was built shows up as one of these.
      if (exception is TypeLoadException or MissingMemberException or ReflectionTypeLoadException
                    or FileNotFoundException or FileLoadException)
      {
        return FailureKind.VersioningMismatch;
      }

      return FailureKind.ExceptedTypeHarvest;
    }

    /// <summary>
    /// Describes a failure to load a plugin, as Grasshopper ought to surface it to the user.
    /// </summary>
    private static string DescribeLoadException(Exception exception)
    {
      string message = exception.Message;

      // ReflectionTypeLoadException rarely has a message of its own.
      if (exception is ReflectionTypeLoadException reflection && reflection.LoaderExceptions is not null)
      {
        foreach (var loaderException in reflection.LoaderExceptions)
        {
          if (loaderException is not null && !string.IsNullOrWhiteSpace(loaderException.Message))
          {
            message = loaderException.Message;
            break;
          }
        }
      }

      if (string.IsNullOrWhiteSpace(message))
        message = "No further details were supplied.";

      // Keep the technical name around — it aids in communicating with the developer.
      string reason = $"{exception.GetType().Name}: {message}";

      var inner = exception.InnerException;
      if (inner is not null && !string.IsNullOrWhiteSpace(inner.Message) && inner.Message != exception.Message)
        reason += $" ({inner.GetType().Name}: {inner.Message})";

      return reason;
    }

    /// <summary>
    /// Loads a plugin from an existing Assembly.
    /// </summary>
    public static bool LoadPlugin(string location, Assembly assembly, out FailureInfo failure)
    {
      // Null is rejected before the lock is taken, so the failure is recorded without taking part
      // in serialized loading.
      if (assembly is null)
      {
        const string nonull = "Assembly may not be null.";
        Diagnostics.Logger.Add(Diagnostics.Level.Error, $"{nonull} {location}");
        failure = new FailureInfo(location, nonull, FailureKind.AssemblyNull, new NullReferenceException(nameof(assembly)));
        var nullFailure = failure;
        ModifyState(s => s.AddFailedLocation(location, nullFailure));
        OnPluginFailed(location, failure.Reason);
        return false;
      }

      lock (_lock) // Don't allow parallel loading.
      {
        if (!CanPluginBeLoaded(location, out failure))
        {
          Diagnostics.Logger.Add(Diagnostics.Level.Error, $"Plugin load failure: {failure}");
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, failure.Reason);
          return false;
        }

        // Raised after the location checks but before the assembly checks, so listeners may see
        // loading begin for a plugin that fails straight after.
        OnPluginLoading(location);

        if (!CanPluginBeLoaded(assembly, out failure))
        {
          Diagnostics.Logger.Add(Diagnostics.Level.Error, $"Plugin load failure: {failure}");
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, $"Validation failed for '{assembly.FullName}': '{failure}'");
          return false;
        }

        var newPlugin = HarvestPluginFromAssembly(assembly, out failure);

        if (newPlugin is null)
        {
          string failed = $"Plugin type failed for '{assembly.GetName()}': '{failure}'";
          Diagnostics.Logger.Add(Diagnostics.Level.Error, failed);
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, failed);
          return false;
        }

        try
        {
          // Types are harvested before OnLoaded, and the plugin only enters State after both
          // succeed, so a half-initialised plugin is never listed as loaded.
          newPlugin.HarvestTypes();
        }
        catch (ReflectionTypeLoadException rtle)
        {
          const string failed = "plugin type registration failed.";
          Diagnostics.Logger.Add(Diagnostics.Level.Error, failed);
          failure = new FailureInfo(location, failed, FailureKind.ExceptedTypeHarvest, rtle);
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, $"Type harvesting failed for '{assembly.GetName()}': '{rtle.Message}'");
          if (rtle.LoaderExceptions.IsNullOrEmpty() is false)
          {
            foreach (var loaderException in rtle.LoaderExceptions)
              Diagnostics.Logger.Add(loaderException, $"{nameof(PluginServer)}.{nameof(LoadPlugin)}()");
          }
          return false;
        }
        catch (Exception e)
        {
          const string failed = "plugin type registration failed.";
          Diagnostics.Logger.Add(Diagnostics.Level.Error, failed);
          failure = new FailureInfo(location, failed, FailureKind.ExceptedTypeHarvest, e);
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, $"Type harvesting failed for '{assembly.GetName()}': '{e.Message}'");
          return false;
        }

        try
        {
          newPlugin.OnLoaded();
        }
        catch (Exception e)
        {
          const string failed = "plugin type load completion failed.";
          Diagnostics.Logger.Add(Diagnostics.Level.Error, failed);
          failure = new FailureInfo(location, failed, FailureKind.LoadAborted, e);
          ModifyState(State.AddFailedLocation(location, failure));
          OnPluginFailed(location, $"Plugin load completion failed for '{assembly.GetName()}': '{e.Message}'");
          return false;
        }

        // The plugin enters State before PluginLoaded fires, so handlers can find it among the
        // loaded plugins.
        ModifyState(State.AddLoadedPlugin(location, newPlugin, assembly));

        OnPluginLoaded(location);
      }

      failure = null;
      return true;
    }

    #region Loading
    /// <summary>
    /// Locations which are on their way of loading.
    /// </summary>
    private static readonly HashSet<string> _loading = new();

    /// <summary>
    /// How many plugins are being loaded right now.
    /// </summary>
    internal static int LoadingCount
    {
      get { lock (_lock) return _loading.Count; }
    }

    /// <summary>
    /// Whether any scoped plugin is being loaded right now.
    /// </summary>
    /// <remarks>
    /// True while no lock could be had, since loading holds the lock: post-load work must wait for it.
    /// </remarks>
    public static bool IsLoading
    {
      get
      {
        // Loading holds _lock for the whole load, so failing to take the lock is read as a load in
        // progress rather than waiting for it to finish.
        if (!Monitor.TryEnter(_lock))
          return true;

        try { return _loading.Count > 0; }
        finally { Monitor.Exit(_lock); }
      }
    }

    private static bool CanPluginBeLoaded(string location, out FailureInfo failure)
    {
      if (string.IsNullOrWhiteSpace(location))
      {
        failure = new FailureInfo(location, "Location may not be empty.", FailureKind.MissingFile);
        return false;
      }

      if (!State.IsLocationScoped(location))
      {
        failure = new FailureInfo(location, $"The plugin from '{location}' must be scoped before it can be loaded.", FailureKind.NotYetScoped);
        return false;
      }

      if (State.IsLocationLoaded(location))
      {
        failure = new FailureInfo(location, $"The plugin from '{location}' has already been loaded.", FailureKind.AlreadyLoaded);
        return false;
      }

      if (State.IsLocationFailed(location))
      {
        failure = new FailureInfo(location, $"The plugin from '{location}' failed to load once already.", FailureKind.AlreadyFailed);
        return false;
      }

      failure = null;
      return true;
    }

    private static bool CanPluginBeLoaded(Assembly assembly, out FailureInfo failure)
    {
      if (assembly.ReflectionOnly)
      {
        failure = new FailureInfo(assembly.Location, $"plugin assembly was loaded into a Reflection-Only context.", FailureKind.AssemblyReflectionOnly);
        return false;
      }

      // Catches the same Assembly object arriving under another location string.
      foreach (var ass in State.LoadedAssemblies)
      {
        if (ass == assembly)
        {
          failure = new FailureInfo(assembly.Location, $"This plugin assembly has already been loaded.", FailureKind.AlreadyLoaded);
          return false;
        }
      }

      failure = null;
      return true;
    }
    
    /// <summary>
    /// Attempts to extract a properly formed Plugin from <paramref name="assembly"/>.
    /// </summary>
    private static Plugin HarvestPluginFromAssembly(Assembly assembly, out FailureInfo failure)
    {
      failure = null;
      Plugin plugin = null;
      bool foundNonEmptyCtor = false;

      // The first concrete Plugin subclass with a parameterless constructor wins; any further ones
      // are ignored.
      foreach (var type in assembly.ExportedTypes)
      {
        if (type.IsAbstract)
          continue;

        if (!type.IsKindOf(typeof(Plugin)))
          continue;

        // Types lacking a parameterless constructor are skipped but remembered, so the error can
        // say why no plugin was made.
        if (!type.HasEmptyConstructor())
        {
          foundNonEmptyCtor = true;
          continue;
        }

        try
        {
          plugin = Activator.CreateInstance(type) as Plugin;
          if (plugin is null)
          {
            failure = new FailureInfo(assembly.Location, "plugin core type could not be constructed.", FailureKind.ExceptedPluginInfo);
            return null;
          }
          break;
        }
        catch (Exception activate)
        {
          failure = new FailureInfo(assembly.Location, "plugin core type could not be constructed.", FailureKind.ExceptedPluginInfo, activate);
          return null;
        }
      }

      // A plugin lacking a parameter-less constructor is a sign of incorrect coding,
      // and that is worthy of an alert.
      if (plugin is null && foundNonEmptyCtor)
      {
        failure = new FailureInfo(assembly.Location, "plugin core type lacks a parameter-less constructor.", FailureKind.ExceptedPluginInfo);
        return null;
      }

      // But otherwise missing plugin cores most definitely call for a more graceful approach.
      if (plugin is null)
      {
        // Tell apart plugins referencing Grasshopper2 from Rhino-only assemblies.
        bool hasGrasshopper2 = false;
        bool hasRhinoCommon = false;
        foreach (var reference in assembly.GetReferencedAssemblies())
        {
          // Prefix match on the full name, so any assembly whose name starts with these strings
          // counts as well.
          if (reference.FullName.StartsWith("Grasshopper2"))
            hasGrasshopper2 = true;
          if (reference.FullName.StartsWith("RhinoCommon"))
            hasRhinoCommon = true;
        }

        if (hasGrasshopper2)
          failure = new FailureInfo(assembly.Location, $"plugin does not expose a public, non-abstract {nameof(Grasshopper2)}.{nameof(Framework)}.{nameof(Framework.Plugin)} type.", FailureKind.MissingPluginInfo);
        else if (hasRhinoCommon)
          failure = new FailureInfo(assembly.Location, "This is a Rhinoceros only plugin, it does not have any Grasshopper functionality.", FailureKind.NotAGrasshopperPlugin);
        else
          failure = new FailureInfo(assembly.Location, "This is not a Grasshopper plugin.", FailureKind.NotAGrasshopperPlugin);

        return null;
      }

      // Every plugin is identified by its assembly GUID. Without it, neither conflicts nor
      // re-loading can be recognized, so the plugin cannot reasonably be admitted.
      if (plugin.Id == Guid.Empty)
      {
        failure = new FailureInfo(assembly.Location, 
          $"plugin does not declare an id; add an [assembly: {nameof(Guid)}] attribute to the plugin project.",
          FailureKind.ExceptedPluginInfo);
        return null;
      }

      // There must only exist one loaded plugin under a given id.
      try
      {
        // Checks the id of the instantiated plugin, which can differ from the id read off the file
        // before loading.
        if (FindLoadedConflict(new PluginIdentity(assembly.Location, plugin.Id, plugin.Name, plugin.Version), out failure))
          return null;
      }
      catch (Exception e)
      {
        failure = new FailureInfo(assembly.Location, "plugin identity could not be determined.", FailureKind.ExceptedPluginInfo, e);
        return null;
      }

      failure = null;
      return plugin;
    }

    /// <summary>
    /// Has a plugin under <paramref name="candidate"/>'s id been loaded into this instance already?
    /// </summary>
    private static bool FindLoadedConflict(PluginIdentity candidate, out FailureInfo failure)
    {
      failure = null;
      // Plugins without an id are never treated as conflicting here; HarvestPluginFromAssembly
      // rejects them separately.
      if (candidate.Id == Guid.Empty)
        return false;

      foreach (var loaded in State.LoadedPlugins)
      {
        if (loaded.Id != candidate.Id)
          continue;

        // The loaded plugin is always named as the preferred one, since it cannot be unloaded in
        // favour of the newcomer.
        var conflict = new PluginConflict(new PluginIdentity(loaded.Location, loaded.Id, loaded.Name, loaded.Version), candidate, ConflictPreference.AlreadyLoaded);
        failure = new FailureInfo(candidate.Location, conflict.Describe(), FailureKind.ConflictingPluginId, conflict);
        return true;
      }

      return false;
    }
    #endregion Loading

    #region Load state
    private static int _loadState;

    /// <summary>
    /// The furthest stage Grasshopper has reached in getting itself ready for use.
    /// </summary>
    public static LoadState LoadState => (LoadState) Volatile.Read(ref _loadState);

    /// <summary>
    /// Signals that Grasshopper has reached a further stage of readiness. The event fires only
    /// the first time a stage is reached.
    /// </summary>
    public static event EventHandler LoadStateChanged;

    /// <summary>
    /// Advances the load stage by one step. Being a one step at a time, a stage is never missed
    /// out, and the event fires only for the step which was actually taken.
    /// </summary>
    /// <remarks>Internal event</remarks>
    internal static void AdvanceLoadState(LoadState next)
    {
      int expected = (int) next - 1;
      // Advances only from the stage directly before next, so a call for a stage that is not
      // exactly one step ahead does nothing, and of racing callers only the one whose
      // compare-exchange succeeds logs and raises LoadStateChanged.
      if (Interlocked.CompareExchange(ref _loadState, (int) next, expected) != expected)
        return;

      try
      {
        Diagnostics.Logger.Add(Diagnostics.Level.Event, $"Grasshopper load state advanced to {next}.");
        LoadStateChanged?.Invoke(null, System.EventArgs.Empty);
      }
      catch (Exception e)
      {
        Diagnostics.Logger.Add(e, $"{nameof(PluginServer)}.{nameof(LoadStateChanged)}");
      }
    }
    #endregion Load state

    /// <summary>
    /// Attempts to find the plugin which owns <paramref name="obj"/>.
    /// </summary>
    public static Plugin FindPluginForObject(IDocumentObject obj)
    {
      return FindPluginForObject(obj.GetType());
    }

    /// <summary>
    /// Attempts to find the plugin which <see cref="Plugin.OwnsObject(Type)"/> for <paramref name="objectType"/>.
    /// </summary>
    public static Plugin FindPluginForObject(Type objectType)
    {
      lock (_lock)
      {
        foreach (var plugin in State.LoadedPlugins)
        {
          if (plugin.OwnsObject(objectType))
            return plugin;
        }
      }
      return null;
    }

    internal static Plugin CorePlugin
    {
      get
      {
        lock (_lock)
        {
          foreach (var plugin in State.LoadedPlugins)
          {
            if (plugin.Id == GrasshopperCorePlugin.CoreId)
              return plugin;
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Enumerates all Grasshopper plugin files of the given kinds.
    /// </summary>
    public static IEnumerable<string> ComponentAssemblies(PluginKind kind)
    {
      if (kind.HasFlag(PluginKind.CoreAssembly))
      {
        foreach (var core in CorePlugins)
          yield return core;
      }

      if (kind.HasFlag(PluginKind.FringeAssembly))
      {
        foreach (var yak in YakPlugins)
          yield return yak;
      }

      if (kind.HasFlag(PluginKind.CustomAssembly))
      {
        foreach (var custom in CustomPlugins)
          yield return custom;
      }
    }

    /// <summary>
    /// Enumerates all Grasshopper plugins in the core components folder.
    /// </summary>
    public static IEnumerable<string> CorePlugins
    {
      get
      {
        return Directory.EnumerateFiles(Folders.CoreComponentsFolder, "*.rhp", SearchOption.TopDirectoryOnly);
      }
    }

    /// <summary>
    /// Enumerates all Grasshopper plugins found on the Rhino assembly search paths.
    /// </summary>
    public static IEnumerable<string> YakPlugins
    {
      get
      {
        HashSet<string> include = new HashSet<string>();
        HashSet<string> exclude = new HashSet<string>();

        bool includeModified = false;
        bool excludeModified = false;
        string includePath = Folders.SettingsFolder + @"RhinoPluginInclude.txt";
        string excludePath = Folders.SettingsFolder + @"RhinoPluginExclude.txt";

        foreach (var hash in ReadPluginHashes(includePath))
          include.Add(hash);

        foreach (var hash in ReadPluginHashes(excludePath))
          exclude.Add(hash);

        foreach (string path in Rhino.Runtime.HostUtils.GetAssemblySearchPaths())
        {
          if (string.IsNullOrWhiteSpace(path))
            continue;

          if (!Directory.Exists(path))
            continue;

          foreach (string file in Directory.EnumerateFiles(path, "*.rhp", SearchOption.TopDirectoryOnly))
          {
            // Ordinal, case-sensitive prefix test against the local plugin folder.
            if (file.StartsWith(Folders.PluginFolder))
              continue; // Skip locally scoped plugins.

            // The cache key combines path and last-write ticks, so rebuilding a file forces it to
            // be checked again.
            string hash = $"{file} ({File.GetLastWriteTimeUtc(file).Ticks})";
            if (include.Contains(hash))
            {
              yield return file;
              continue;
            }
            else if (exclude.Contains(hash))
              continue;

            // Only files with no cached verdict reach the metadata check, and the verdict is then
            // cached.
            if (IsCompliant(file) == FailureKind.None)
            {
              include.Add(hash);
              includeModified = true;
              yield return file;
              continue;
            }

            exclude.Add(hash);
            excludeModified = true;
            continue;
          }
        }

        // The cache files are written only once enumeration finishes; a caller that stops
        // iterating early leaves them untouched. An empty set deletes its file instead of writing
        // an empty one.
        if (include.Count == 0) File.Delete(includePath);
        else if (includeModified) File.WriteAllLines(includePath, include);

        if (exclude.Count == 0) File.Delete(excludePath);
        else if (excludeModified) File.WriteAllLines(excludePath, exclude);
      }
    }

    /// <summary>
    /// Reads a pair of Include/Exclude path list files while preventing exceptions from being thrown.
    /// </summary>
    private static string[] ReadPluginHashes(string path)
    {
      if ( !File.Exists(path) )
        return Array.Empty<string>();

      try 
      { 
        string[] lines = File.ReadAllLines(path);
        return lines;
      }
      catch (Exception e)
      {
        Diagnostics.Logger.Add(e, $"{nameof(PluginServer)}.{nameof(ReadPluginHashes)}({path})");
        return Array.Empty<string>();
      }
    }

    /// <summary>
    /// Enumerates all Grasshopper plugins loaded from manually specified files.
    /// </summary>
    public static IEnumerable<string> CustomPlugins
    {
      get
      {
        string settings = CustomPluginSettings;

        if (File.Exists(settings))
        {
          // Blank lines are dropped, and any read failure gives an empty list, the same as a
          // missing file.
          try { return File.ReadAllLines(settings).RemoveAll(line => string.IsNullOrWhiteSpace(line)); }
          catch { }
        }

        return Array.Empty<string>();
      }
    }

    /// <summary>
    /// Installs a plugin from manual override.
    /// </summary>
    public static FailureKind InstallCustomPlugin(string path)
    {
      if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        return FailureKind.MissingFile;

      // Materialised once, so the duplicate check and the rewritten list below use the same
      // snapshot of the settings file.
      string[] plugins = CustomPlugins.ToArray();
      foreach (var plugin in plugins)
      {
        if (IsSameCustomPlugin(plugin, path))
          return FailureKind.AlreadyLoaded;
      }

      var compliance = IsCompliant(path);
      if (compliance != FailureKind.None)
        return compliance;

      // A file which was built for a runtime incompatible with this one is not even scoped.
      var identity = HarvestIdentityFromFile(path);
      if (identity is not null && identity.Runtime.FitnessFor(PluginRuntime.Host) == RuntimeFitness.Incompatible)
        return FailureKind.WrongRuntime;
      
      if (!ScopePlugin(path))
        return FailureKind.AlreadyScoped;

      // The path is persisted only after a successful load, so a plugin that fails is not loaded
      // again at the next start.
      if (!LoadPlugin(path, out var failure))
        return failure.Kind;

      // The new entry goes at the end, after the existing entries.
      plugins = plugins.Append(path);
      File.WriteAllLines(CustomPluginSettings, plugins);
      return FailureKind.None;
    }

    /// <summary>
    /// Reads the identity off a plugin file and reports which variant of it suits the current
    /// runtime, without loading the file.
    /// </summary>
    internal static PluginInstallCandidate InspectCustomPlugin(string path)
    {
      var host = PluginRuntime.Host;
      var identity = HarvestIdentityFromFile(path);
      if (identity is null)
        return null;

      string lieu = PluginVariants.Resolve(path, host);
      var variant = string.Equals(lieu, path, StringComparison.OrdinalIgnoreCase)
                    ? null : HarvestIdentityFromFile(lieu);

      return new PluginInstallCandidate(path, identity.Runtime, variant?.Location, variant?.Runtime, host);
    }

    /// <summary>
    /// Uninstalls a plugin from a manual source.
    /// </summary>
    public static bool UninstallCustomPlugin(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
        return false;

      var plugins = CustomPlugins.ToArray();
      int count = plugins.Length;

      // Runs backwards so removing an entry does not skip the next; every entry matching the path
      // is removed.
      for (int i = plugins.Length - 1; i >= 0; --i)
      {
        if (IsSameCustomPlugin(plugins[i], path))
          plugins = plugins.RemoveAt(i);
      }

      // An unchanged length means the path was never listed, so neither State nor the file is
      // touched.
      if (count == plugins.Length)
        return false;

      RemovePlugin(path);
      File.WriteAllLines(CustomPluginSettings, plugins);
      return true;
    }

    /// <summary>Something (user) is asking GH to uninstall something (plugin)</summary>
    /// <returns>An appropriate feedback message if the given location is allowed to be uninstalled.</returns>
    public static string DescribeUninstall(string location)
    {
      if (string.IsNullOrWhiteSpace(location))
        return null;

      string name = State.FindPlugin(location)?.Name ?? Path.GetFileNameWithoutExtension(location);

      if ( IsCustomPlugin(location) )
      {
        return $"Do you wish to stop loading the '{name}' plugin?" + Environment.NewLine
             + Environment.NewLine + (
                $"The plugin file itself is left intact, so it can be easily re-installed anew.");
      }

      if ( YakBridge.IsYakPackage( location, out string package) )
      {
        return $"Do you wish to uninstall the '{package}' plugin?" + Environment.NewLine
            + Environment.NewLine + (
               $"Re-instating this plugin requires installing it anew through the Rhino _PackageManager command.");
      }

      return null;
    }

    /// <summary>
    /// Uninstalls a plugin from its original source.
    /// </summary>
    public static bool UninstallPlugin(string location, out string report)
    {
      if (string.IsNullOrWhiteSpace(location))
      {
        report = "Plugin location was not set.";
        return false;
      }

      if (IsCustomPlugin(location))
      {
        if (!UninstallCustomPlugin(location))
        {
          report = "Plugin could not be removed from the custom plugin list.";
          return false;
        }

        // Assemblies cannot be unloaded from the running process, so only the load list changes.
        report = "The plugin has been taken off the load list. It stays loaded until Rhino restarts.";
        return true;
      }

      if (!YakBridge.IsYakPackage(location, out string package))
      {
        report = "Plugin is not known to the Rhino package manager.";
        return false;
      }

      // Figure out where the package's own files live before Rhino gets to drop its registration.
      var versions = YakBridge.VersionFolders(package);

      if (YakBridge.Remove(package))
      {
        RemovePlugin(location);
        Diagnostics.Logger.Add(Diagnostics.Level.Info, $"Package '{package}' was uninstalled.");

        report = $"'{package}' has been uninstalled. Its components stay loaded until Rhino restarts.";
        return true;
      }

      int blocked = 0;
      foreach (string version in versions)
      {
        // A folder whose removal could not be scheduled is counted as blocked, and the message
        // then says removal waits for a restart.
        if (!FleetingPlugins.ScheduleRemoval(version))
          ++blocked;
      }

      // Reached only when YakBridge.Remove failed; without version folders nothing can be
      // scheduled, so the uninstall fails.
      if (versions.Length == 0)
      {
        report = $"No files could be found that were associated with the plugin.";
        return false;
      }

      RemovePlugin(location);
      Diagnostics.Logger.Add(Diagnostics.Level.Info, $"Package '{package}' was uninstalled, with {blocked} folder(s) awaiting deletion.");

      report = (blocked == 0)
             ? $"'{package}' has been uninstalled. Its components stay loaded until Rhino restarts."
             : $"'{package}' will be removed when Rhino restarts. It cannot be deleted while its components are loaded.";
      return true;
    }

    private static string CustomPluginSettings => Folders.SettingsFolder + @"CustomPluginInclude.txt";

    internal static bool IsCustomPlugin(string location)
    {
      if (string.IsNullOrWhiteSpace(location))
        return false;

      foreach (var plugin in CustomPlugins)
      {
        if (IsSameCustomPlugin(plugin, location))
          return true;
      }
      return false;
    }

    private static bool IsSameCustomPlugin(string entry, string location)
    {
      // An exact match saves the variant resolution; otherwise two paths count as the same when
      // they resolve to one variant.
      if (string.Equals(entry, location, StringComparison.Ordinal))
        return true;

      return string.Equals(
          PluginVariants.Resolve(entry), PluginVariants.Resolve(location),
          StringComparison.OrdinalIgnoreCase);
    }

    private static FailureKind IsCompliant(string file)
    {
      if (string.IsNullOrWhiteSpace(file))
        return FailureKind.MissingFile;

      if (!File.Exists(file))
        return FailureKind.MissingFile;

      try
      {
        using var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var fileReader = new PEReader(fileStream);

        // Inspect the metadata for a reference to Grasshopper.
        if (!ReferencesGrasshopper(fileReader))
          return FailureKind.NotAGrasshopperPlugin;

        // Enumerate types, looking for one which inherits from the plugin type.
        if (!ContainsPluginType(fileReader))
          return FailureKind.MissingPluginInfo;
      }
      catch ( Exception e )
      {
        // This is different than when no metadata exists.
        Diagnostics.Logger.Add(e, $"{nameof(PluginServer)}.{nameof(IsCompliant)}({file})");
        // A read or parse exception maps to ExceptedPluginInfo, kept apart from the reference and
        // plugin-class failures found in readable metadata.
        return FailureKind.ExceptedPluginInfo;
      }

      return FailureKind.None;
    }

    /// <summary>
    /// Reads the identity of an assembly straight off its file, without loading it.
    /// </summary>
    /// <remarks>
    /// Unlike <see cref="HarvestPluginFromAssembly"/>, no plugin types are materialized, which makes
    /// this safe to run ahead of loading.
    /// </remarks>
    internal static PluginIdentity HarvestIdentityFromFile(string file)
    {
      try
      {
        // FileShare.ReadWrite lets the file be inspected even while another process holds it open
        // for writing.
        using var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var fileReader = new PEReader(fileStream);

        if (!fileReader.HasMetadata)
          return null;

        var reader = fileReader.GetMetadataReader();
        if (!reader.IsAssembly)
          return null;

        var assembly  = reader.GetAssemblyDefinition();
        var id        = Guid.Empty;
        string name   = null;
        // The assembly version is the fallback; AssemblyFileVersionAttribute takes over when it
        // parses.
        var version   = assembly.Version;
        var runtime   = PluginRuntime.Unknown;

        foreach (var attributeHandle in assembly.GetCustomAttributes())
        {
          var attribute = reader.GetCustomAttribute(attributeHandle);
          string typeName = AttributeTypeName(reader, attribute, out string typeNamespace);

          // Both type name and namespace must match, so a same-named attribute from another
          // namespace is ignored.
          if (typeName == nameof(GuidAttribute) && typeNamespace == "System.Runtime.InteropServices")
          {
            if (Guid.TryParse(AttributeStringArgument(reader, attribute), out var parsed))
              id = parsed;
          }
          else if (typeName == nameof(AssemblyTitleAttribute) && typeNamespace == "System.Reflection")
          {
            name = AttributeStringArgument(reader, attribute);
          }
          else if (typeName == nameof(AssemblyFileVersionAttribute) && typeNamespace == "System.Reflection")
          {
            if (Version.TryParse(AttributeStringArgument(reader, attribute), out var parsed))
              version = parsed;
          }
          else if (typeName == nameof(TargetFrameworkAttribute) && typeNamespace == "System.Runtime.Versioning")
          {
            runtime = PluginRuntime.Parse(AttributeStringArgument(reader, attribute));
          }
        }

        // Without AssemblyTitleAttribute the file name serves as display name, e.g. 'Foo.rhp'
        // becomes 'Foo'.
        if (string.IsNullOrWhiteSpace(name))
          name = Path.GetFileNameWithoutExtension(file);

        // A library which the plugin compiles against is a hint, if nothing states the target outright.
        if (runtime.Kind == RuntimeKind.Unknown)
          runtime = ReadRuntimeFromReferences(reader);

        return new PluginIdentity(file, id, name, version, runtime);
      }
      catch (Exception e)
      {
        Diagnostics.Logger.Add(e, $"{nameof(PluginServer)}.{nameof(HarvestIdentityFromFile)}({file})");
        return null;
      }
    }

    /// <summary>
    /// Works out the environment a plugin was built for from the libraries it compiles against.
    /// </summary>
    /// <remarks>
    /// Used where a manifest states no target of its own.
    /// </remarks>
    private static PluginRuntime ReadRuntimeFromReferences(MetadataReader reader)
    {
      bool mscorlib = false, netstandard = false, systemRuntime = false;

      foreach (var referenceHandle in reader.AssemblyReferences)
      {
        var reference = reader.GetAssemblyReference(referenceHandle);
        string name = reader.GetString(reference.Name);

        if (name.Equals("mscorlib", StringComparison.OrdinalIgnoreCase))
          mscorlib = true;
        else if (name.Equals("netstandard", StringComparison.OrdinalIgnoreCase))
          netstandard = true;
        else if (name.Equals("System.Runtime", StringComparison.OrdinalIgnoreCase))
          systemRuntime = true;
      }

      // Checked in this order, so an assembly referencing both mscorlib and netstandard is classed
      // by mscorlib.
      if (mscorlib)
        return PluginRuntime.FromCoreLibrary("mscorlib");

      if (netstandard)
        return PluginRuntime.FromCoreLibrary("netstandard");

      if (systemRuntime)
        return PluginRuntime.FromCoreLibrary("System.Runtime");

      return PluginRuntime.Unknown;
    }
    
    /// <summary>
    /// The name of the type which the attribute instantiates, with its namespace as <paramref name="typeNamespace"/>.
    /// </summary>
    private static string AttributeTypeName(MetadataReader reader, CustomAttribute attribute, out string typeNamespace)
    {
      typeNamespace = null;

      switch (attribute.Constructor.Kind)
      {
        case HandleKind.MethodDefinition:
          {
            var constructor = reader.GetMethodDefinition((MethodDefinitionHandle) attribute.Constructor);
            var declaring = reader.GetTypeDefinition(constructor.GetDeclaringType());
            typeNamespace = reader.GetString(declaring.Namespace);
            return reader.GetString(declaring.Name);
          }
        case HandleKind.MemberReference:
          {
            var constructor = reader.GetMemberReference((MemberReferenceHandle) attribute.Constructor);
            if (constructor.Parent.Kind == HandleKind.TypeReference)
            {
              var declaring = reader.GetTypeReference((TypeReferenceHandle) constructor.Parent);
              typeNamespace = reader.GetString(declaring.Namespace);
              return reader.GetString(declaring.Name);
            }
            // A constructor whose parent is not a TypeReference, such as a generic instantiation,
            // gives no readable type name here and falls through to null.
            break;
          }
      }

      return null;
    }

    /// <summary>
    /// The single string argument of a custom attribute, if it has one.
    /// </summary>
    private static string AttributeStringArgument(MetadataReader reader, CustomAttribute attribute)
    {
      try
      {
        var decoded = reader.GetBlobReader(attribute.Value);
        // A custom attribute blob starts with the prolog value 1; anything else is not a
        // well-formed attribute value and yields null instead of a misread string.
        if (decoded.ReadUInt16() != 1)
          return null;

        // Only the first fixed argument is read, which is enough for the single-string
        // constructors of GuidAttribute, AssemblyTitleAttribute, AssemblyFileVersionAttribute and
        // TargetFrameworkAttribute.
        return decoded.ReadSerializedString();
      }
      catch (BadImageFormatException)
      {
        return null;
      }
    }

    private static bool ReferencesGrasshopper(PEReader fileReader)
    {
      if (!fileReader.HasMetadata)
        return false;

      var fileRerefence = fileReader.GetMetadataReader();
      if (!fileRerefence.IsAssembly)
        return false;

      foreach (var assemblyRef in fileRerefence.AssemblyReferences)
      {
        var assembly = fileRerefence.GetAssemblyReference(assemblyRef);
        if (fileRerefence.GetString(assembly.Name) == "Grasshopper2")
          return true;
      }

      return false;
    }

    private static bool ContainsPluginType(PEReader fileReader)
    {
      var reader = fileReader.GetMetadataReader();

      // Loop through all type definitions in the module.
      foreach (var typeHandle in reader.TypeDefinitions)
      {
        var type = reader.GetTypeDefinition(typeHandle);

        if (type.Attributes.HasFlag(TypeAttributes.Public) == false)
          continue;

        if (type.Attributes.HasFlag(TypeAttributes.Abstract))
          continue;

        if (IsDerivedFromPluginType(reader, type) == false)
          continue;

        if (HasEmptyConstructor(reader, type) == false)
          continue;

        return true;
      }

      return false;
    }

    /// <summary>
    /// Conducts an inheritance test.
    /// </summary>
    private static bool IsDerivedFromPluginType(MetadataReader reader, TypeDefinition type)
    {
      var baseType = type.BaseType;
      while (!baseType.IsNil)
      {
        // A base type defined in the same assembly is followed upward until an external reference
        // is reached or the chain ends at nil.
        if (baseType.Kind == HandleKind.TypeDefinition)
        {
          // A base type defined in this assembly; step one further up the inheritance chain.
          var baseTypeHandle = (TypeDefinitionHandle) baseType;
          var baseTypeDef = reader.GetTypeDefinition(baseTypeHandle);
          baseType = baseTypeDef.BaseType;
          continue;
        }
        else if (baseType.Kind == HandleKind.TypeReference)
        {
          // A base type defined elsewhere; it must be the plugin type itself.
          var baseTypeHandle = (TypeReferenceHandle) baseType;
          var baseTypeRef = reader.GetTypeReference(baseTypeHandle);
          // Only a direct reference to Grasshopper2.Framework.Plugin counts; a base class from any
          // other external assembly ends the walk with false, even if that class itself derives
          // from Plugin.
          if (reader.StringComparer.Equals(baseTypeRef.Namespace, "Grasshopper2.Framework") == false)
            break;

          if (reader.StringComparer.Equals(baseTypeRef.Name, nameof(Plugin)) == false)
            break;

          return true;
        }
        // TypeSpecification bases, such as generic instantiations, are not followed and count as
        // not derived.
        break;
      }
      return false;
    }

    /// <summary>
    /// Looks for a public ctor with no parameters.
    /// </summary>
    private static bool HasEmptyConstructor(MetadataReader reader, TypeDefinition type)
    {
      var methods = type.GetMethods();
      foreach (var handle in methods)
      {
        var method = reader.GetMethodDefinition(handle);

        bool isPublic = (method.Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.Public;
        // Constructors carry SpecialName in metadata; the name check below then separates .ctor
        // from .cctor and other special methods.
        bool isSpecial = (method.Attributes & MethodAttributes.SpecialName) == MethodAttributes.SpecialName;
        if (!(isPublic && isSpecial))
          continue;

        // Skip the static constructor (.cctor).
        if (reader.StringComparer.Equals(method.Name, ".ctor") == false)
          continue;

        var signature = reader.GetBlobReader(method.Signature);
        var header = signature.ReadSignatureHeader();
        // A constructor signature is never generic or static, so a header like that means there is
        // nothing usable in this type and the search stops.
        if (header.IsGeneric)
          return false;

        if (!header.IsInstance)
          return false;

        // Empty/Short ctor - no parameters.
        var paramCount = signature.ReadCompressedInteger();
        if (paramCount == 0)
          return true;
      }

      return false;
    }
  }
}
