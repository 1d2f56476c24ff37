/*
 * Keeps a registry of function types keyed by their IO id, each wrapped in a FunctionProxy
 * together with the plugin it came from. RegisterObject fills the registry by building one sample
 * instance per type. Count, IsKnownId, FindById and FindByType read it under a single lock and see
 * every proxy. Proxies and Search instead copy the values to an array under the lock, then filter
 * outside it. Through IsBrowsable, they leave out functions from fleetingly installed plugins.
 * Search scores each proxy with a parallel process and returns the best-scoring ones first,
 * trimmed to a maximum count.
 */
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Grasshopper2.Parallel;
using Grasshopper2.Types.Functions;
using Grasshopper2.UI;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.TabbedPanel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Grasshopper2.Framework
{
  public static class FunctionProxies
  {
    /// <summary>Number of known function proxies.</summary>
    public static int Count
    {
      get
      {
        // The dictionary is not thread-safe, so even this count read takes the lock; the count
        // includes proxies that IsBrowsable would hide.
        lock (_lock)
          return _proxies.Count;
      }
    }

    /// <summary>Whether an id belongs to a registered function type.</summary>
    public static bool IsKnownId(Guid id)
    {
      lock (_lock)
        return _proxies.ContainsKey(id);
    }

    /// <summary>The proxy for an id, or null if the id is unknown.</summary>
    public static FunctionProxy FindById(Guid id)
    {
      lock (_lock)
      {
        if (_proxies.TryGetValue(id, out FunctionProxy proxy))
          return proxy;
      }
      return null;
    }

    /// <summary>
    /// The proxy whose type is exactly the given type, or null.
    /// </summary>
    public static FunctionProxy FindByType(Type type)
    {
      lock (_lock)
      {
        foreach (FunctionProxy candidate in _proxies.Values)
        {
          // A linear scan with exact type equality, so a subclass or base class of a registered
          // type does not match.
          if (candidate.Type == type)
            return candidate;
        }
      }
      return null;
    }

    /// <summary>Enumerates a snapshot of all browsable function proxies.</summary>
    public static IEnumerable<FunctionProxy> Proxies
    {
      get
      {
        FunctionProxy[] array;
        // Only the copy is taken under the lock, and the browsability check runs outside it, so a
        // registration during enumeration cannot invalidate the iterator.
        lock (_lock)
          array = _proxies.Values.ToArray();
        foreach (FunctionProxy proxy in array)
        {
          if (IsBrowsable(proxy))
            yield return proxy;
        }
      }
    }

    // True if this proxy may be surfaced in a generic listing of the catalogue.
    // A fleetingly installed plugin's functions are excluded here.
    internal static bool IsBrowsable(FunctionProxy proxy)
    {
      if (proxy == null)
        return false;
      return !FleetingPlugins.IsFleeting(proxy.Plugin.Id);
    }

    // Packaged default library function layout.
    public static Rules DefaultRules
    {
      get
      {
        // The resource is located, read and parsed again on each get, and any parse message from
        // FromString is discarded.
        string uri = Folders.TryFindResourceUri(null, "DefaultFunctionLayout.txt");
        string resource = Folders.GetResourceAsString(null, uri);
        return Rules.FromString(resource, out _);
      }
    }

    private static readonly object _lock = new();
    private static readonly Dictionary<Guid, FunctionProxy> _proxies = new();

    public static bool RegisterObject(Type functionType, Plugin plugin)
    {
      Guid instanceId = default;
      try
      {
        // Types without a parameterless constructor or without an IO id are refused with false and
        // nothing is logged.
        if (!functionType.HasEmptyConstructor())
          return false;
        if (!GrasshopperIO.IO.TryGetIoId(functionType, out instanceId, false))
          return false;
        lock (_lock)
        {
          // A duplicate id keeps the first registration; the exception is caught below, logged,
          // and the call returns false.
          if (_proxies.ContainsKey(instanceId))
          {
            throw new Exception($"Function '{functionType.Name}' cannot be loaded since it has a conflicting id: {instanceId}");
          }
          Stopwatch stop = new();
          stop.Start();
          // Construction runs inside the lock, so a slow constructor blocks every other registry
          // reader; anything over 20 ms is logged at Timer level.
          object instance = Activator.CreateInstance(functionType);
          TimeSpan elapsed = stop.Elapsed;
          if (elapsed.TotalMilliseconds > 20)
            Logger.Add(Level.Timer, $"Initial construction of '{functionType}' took {elapsed.TotalMilliseconds:0} milliseconds.");
          // If the instance is not a Function, nothing is added, yet the call still reaches the
          // true return.
          if (instance is Function func)
          {
            FunctionProxy fp = new(func, plugin);
            _proxies.Add(instanceId, fp);
          }
        }
        return true;
      }
      catch (Exception error) { Logger.Add(error, nameof(FunctionProxies) + "." + nameof(RegisterObject) + "()"); }
      return false;
    }

    public static FunctionProxy[] Search(string query, int maxResults)
    {
      // A null or empty query returns no results, but a whitespace-only query passes this check
      // and splits into zero keys.
      if (string.IsNullOrEmpty(query))
        return Array.Empty<FunctionProxy>();
      if (maxResults <= 0)
      {
        throw new ArgumentException($"'{nameof(maxResults)}' parameter must be strictly positive.");
      }
      string[] keys = query.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
      FunctionProxy[] array;
      lock (_lock)
        array = _proxies.Values.ToArray();
      ProxySearchProcess search = new(keys, false);
      // Sorts the proxies by the scores Perform returns, ascending, which relies on each score
      // sitting at the same index as its proxy. The reverse then puts the highest score first, and
      // excluded proxies scored int.MinValue sort last.
      Array.Sort(search.Perform(array), array);
      Array.Reverse(array);
      if (array.Length > maxResults)
        Array.Resize(ref array, maxResults);
      return array;
    }

    /// <summary>
    /// Produces one int score per proxy, where a higher score ranks earlier in Search.
    /// </summary>
    private sealed class ProxySearchProcess : ParallelProcess<int, FunctionProxy>
    {
      private readonly string[] _keys;
      private readonly bool _includeObsolete;
      public ProxySearchProcess(string[] keys, bool includeObsolete = false)
      {
        _keys = keys;
        // Search always passes false, so obsolete functions never score above int.MinValue from
        // there.
        _includeObsolete = includeObsolete;
      }
      protected override int Process(FunctionProxy proxy, System.Threading.CancellationToken token)
      {
        if (proxy.Nomen.Rank == Rank.Hidden)
          return int.MinValue;
        // Hide fleetingly installed plugins' functions from search, same as IsBrowsable
        // hides them from the catalogue.
        if (!IsBrowsable(proxy))
          return int.MinValue;
        if (proxy.Obsolete && !_includeObsolete)
          return int.MinValue;
        int name = Prose.MatchPenalty(_keys, proxy.SearchableNomen.Name, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);
        int info = Prose.MatchPenalty(_keys, proxy.SearchableNomen.Info, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);
        // The description score is lowered by 2, so it beats a name match only when it is clearly
        // better. For example, name -5 and info -1 give info -3 and a sum of -3.
        info -= 2;
        int sum = Math.Max(name, info);
        // Rank nudges apply only to scores below -2: Vital adds 2, Important adds 1 and Obscure
        // subtracts 1. For example, -4 on a Vital proxy becomes -2, while a score of -2 or higher
        // is left unchanged.
        if (sum < -2)
        {
          switch (proxy.Nomen.Rank)
          {
            case Rank.Important:
              sum++;
              break;
            case Rank.Obscure:
              sum--;
              break;
            case Rank.Vital:
              sum++;
              sum++;
              break;
          }
        }
        return sum;
      }
    }
  }
}
