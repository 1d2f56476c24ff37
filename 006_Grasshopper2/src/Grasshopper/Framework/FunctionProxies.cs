using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Parallel;
using Grasshopper.Types.Functions;
using Grasshopper.UI;
using Grasshopper.UI.TabbedPanel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Grasshopper.Framework
{
    /// <summary>
    /// Represents a collection of all known functions along with their proxy counterparts.
    /// </summary>
    public static class FunctionProxies
    {

        /// <summary>
        /// Guards every read and write of the dictionary.
        /// </summary>
        private static readonly object _lock = new object();
        private static readonly Dictionary<Guid, FunctionProxy> _proxies = new Dictionary<Guid, FunctionProxy>();

        /// <summary>
        /// Gets the total number of function objects.
        /// </summary>
        public static int Count
        {
            get { lock (_lock) return _proxies.Count; }
        }

        /// <summary>
        /// Returns true iff the specified id corresponds to an object that is
        /// already known to the grasshopper core ecosystem.
        /// </summary>
        public static bool IsKnownId(Guid id)
        {
            lock (_lock) return _proxies.ContainsKey(id);
        }

        /// <summary>
        /// Attempts to find the proxy registered under the specified id.
        /// </summary>
        /// <returns>A well-known function proxy, or null.</returns>
        public static FunctionProxy FindById(Guid id)
        {
            lock (_lock)
                if (_proxies.TryGetValue(id, out var holder))
                    return holder;

            return null;
        }
        
        /// <summary>
        /// Attempts to find a proxy which corresponds to the type of the specified object.
        /// </summary>
        /// <returns>A well-known function object, or null.</returns>
        public static FunctionProxy FindByType(Type type)
        {
            lock (_lock)
                foreach (var proxy in _proxies.Values)
                {
                    if (proxy.Type == type)
                        return proxy;
                }

            return null;
        }

        /// <summary>
        /// Gets all registered proxies.
        /// </summary>
        public static IEnumerable<FunctionProxy> Proxies
        {
            get
            {
                // The values are copied first so that enumeration works on a snapshot.
                FunctionProxy[] array;
                lock (_lock)
                    array = _proxies.Values.ToArray();
                foreach (var result in array)
                    yield return result;
            }
        }

        /// <summary>
        /// Gets the default display tab rules for <see cref="Function"/> subclasses.
        /// </summary>
        public static Rules DefaultRules
        {
            get
            {
                var stream = Folders.TryFindResourceUri(null, "DefaultFunctionLayout.txt");
                var rules = Rules.FromString(Folders.GetResourceAsString(null, stream), out var _);

                return rules;
            }
        }

        #region Registration

        /// <summary>
        /// Attempts to register a function type for legacy purposes only.
        /// </summary>
        public static bool RegisterObject(Type functionType, Plugin plugin)
        {
            Guid id = default;
            try
            {
                // Types without an empty constructor, or without an IO id, are skipped quietly. A
                // duplicate id throws, and the throw is logged through the catch below.
                if (!functionType.HasEmptyConstructor())
                    return false;

                if (!functionType.TryGetIoId(ref id))
                    return false;

                lock (_lock)
                {
                    if (_proxies.ContainsKey(id))
                        throw new Exception($"Function '{functionType.Name}' cannot be loaded since it has a conflicting id: {id}");

                    var timer = new System.Diagnostics.Stopwatch();
                    timer.Start();

                    var object0 = Activator.CreateInstance(functionType);
                    var elapsed = timer.Elapsed;
                    // Only constructors slower than 20 ms are logged.
                    if (elapsed.TotalMilliseconds > 20)
                        Logger.Add(Level.Timer, $"Initial construction of '{functionType}' took {elapsed.TotalMilliseconds:0} milliseconds.");

                    // If the created object is not a Function, nothing is registered, yet the
                    // method still returns true.
                    if (object0 is Function function)
                    {
                        var proxy = new FunctionProxy(function, plugin);
                        _proxies.Add(id, proxy);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Add(e, $"{nameof(FunctionProxies)}.{nameof(FunctionProxies.RegisterObject)}()");
                return false;
            }
        }

        #endregion

        #region Search

        #region Internal Classes

        private sealed class ProxySearchProcess : ParallelProcess<int, FunctionProxy>
        {
            private readonly string[] _keys;
            private readonly bool _includeObsolete;

            public ProxySearchProcess(string[] keys, bool includeObsolete = false)
            {
                _keys = keys;
                _includeObsolete = includeObsolete;
            }

            protected override int Process(FunctionProxy proxy, CancellationToken token)
            {
                // int.MinValue puts hidden and excluded-obsolete proxies at the bottom after the
                // descending sort. They can still fill result slots when there are few proxies.
                if (proxy.Nomen.Rank == Rank.Hidden)
                    return int.MinValue;
                if (proxy.Obsolete && !_includeObsolete)
                    return int.MinValue;

                var p1 = Prose.MatchPenalty(_keys, proxy.Nomen.Name, StringComparison.OrdinalIgnoreCase);
                var p2 = Prose.MatchPenalty(_keys, proxy.CleanedInfo, StringComparison.OrdinalIgnoreCase);
                // A match in the info text counts 2 below an equal match in the name. The better
                // of the two matches is then used.
                p2 -= 2;
                var penalty = Math.Max(p1, p2);
                // Rank only adjusts weak scores, those below -2. Obscure lowers the score by 1,
                // Important raises it by 1 and Vital raises it by 2.
                if (penalty < -2)
                {
                    switch (proxy.Nomen.Rank)
                    {
                        case Rank.Obscure:
                            penalty -= 1;
                            break;

                        case Rank.Important:
                            penalty += 1;
                            break;

                        case Rank.Vital:
                            penalty += 1;
                            penalty += 1;
                            break;
                    }
                }

                return penalty;
            }
        }

        #endregion

        /// <summary>
        /// Computes the best matching proxies.
        /// </summary>
        /// <param name="query">The query string. This is a space separated list of keywords.</param>
        /// <param name="maxResults">The quantity of results to return.</param>
        public static FunctionProxy[] Search(string query, int maxResults)
        {
            if (string.IsNullOrEmpty(query))
                return Array.Empty<FunctionProxy>();

            if (maxResults <= 0)
                throw new ArgumentException("'maxResults' parameter must be strictly positive.");

            var keys = query.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            FunctionProxy[] proxies;
            lock (_lock)
                proxies = _proxies.Values.ToArray();

            var search = new ProxySearchProcess(keys);
            var penalties = search.Perform(proxies);
            // Sorts the proxies by ascending penalty score, then reverses the order so the highest
            // score comes first.
            Array.Sort(penalties, proxies);
            Array.Reverse(proxies);

            if (proxies.Length > maxResults)
                Array.Resize(ref proxies, maxResults);

            return proxies;
        }

        #endregion

    }

}
