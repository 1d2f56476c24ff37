using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Grasshopper.Data;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Special;

namespace Grasshopper.Doc
{
    /// <summary>
    /// Represents the server object for global names and values.
    /// </summary>
    public sealed class GlobalServer
    {
        /// <summary>
        /// Registration order is kept; lookups return matches in this order, so merged trees follow
        /// the order in which shouts were added.
        /// </summary>
        private readonly List<Shout> _shouts;
        private readonly object _lock = new object();
        /// <summary>
        /// Harvested trees keyed by shout instance id. An entry is dropped when its shout expires
        /// or is removed, so the next lookup harvests again.
        /// </summary>
        private readonly Dictionary<Guid, ITree> _shoutTrees = new Dictionary<Guid, ITree>();
        /// <summary>
        /// Cached lookups keyed by the exact search string. A key is in _results exactly when it is
        /// also in _successLocal, and every removal below drops both together.
        /// </summary>
        private readonly Dictionary<string, SearchResult> _results = new Dictionary<string, SearchResult>();
        /// <summary>
        /// Search strings that found no shout, mapped to the ids of the objects that asked. These
        /// objects are expired once a matching shout is added or renamed into a match.
        /// </summary>
        private readonly Dictionary<string, HashSet<Guid>> _failedLocal = new Dictionary<string, HashSet<Guid>>();
        /// <summary>
        /// Search strings that found shouts, mapped to the ids of every object that read the cached
        /// result. These objects are expired when the result is invalidated.
        /// </summary>
        private readonly Dictionary<string, HashSet<Guid>> _successLocal = new Dictionary<string, HashSet<Guid>>();

        /// <summary>
        /// Constructs a new server for global names and values.
        /// </summary>
        /// <param name="document"></param>
        public GlobalServer(Document document)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
            _shouts = new List<Shout>();
        }

        /// <summary>
        /// Gets the document associated with the server.
        /// </summary>
        public Document Document { get; }

        /// <summary>
        /// Gets all the shout objects the server knows about.
        /// </summary>
        public IEnumerable<Shout> Shouts => _shouts.ToArray();

        /// <summary>
        /// Adds a new shout to the global server. Adding shouts will expire all places.
        /// </summary>
        /// <param name="shout">Shout to add. If the shout is already in the list it will not be added.</param>
        /// <returns>True if the shout was added, false if it was already in the list.</returns>
        internal bool AddShout(Shout shout)
        {
            lock (_lock)
            {
                // Duplicates are detected by reference, so a shout that overrides equality can't
                // hide a second registration of the same instance.
                foreach (var d in _shouts)
                {
                    if (ReferenceEquals(shout, d)) return false;
                }

                _shouts.Add(shout);
                shout.NameChanged += ShoutNameChangedHandler;
                shout.Expired += ShoutExpiredHandler;

                // Called only after the shout is in the list, so a waiting object that re-resolves
                // during its own expiration can already find it.
                RespondToAddition(shout);
                return true;
            }
        }
        /// <summary>
        /// Removes a shout from the global server. Removing shouts will expire all places.
        /// </summary>
        /// <param name="shout">Shout to remove. If the shout is not in the list, no exceptions will be raised.</param>
        /// <returns>True if the shout was removed, false if it wasn't in the list.</returns>
        internal bool RemoveShout(Shout shout)
        {
            lock (_lock)
            {
                // Handlers are detached only if the shout was registered, so a repeated removal
                // never unsubscribes handlers that another registration still relies on.
                if (_shouts.Remove(shout))
                {
                    shout.NameChanged -= ShoutNameChangedHandler;
                    shout.Expired -= ShoutExpiredHandler;
                    RespondToRemoval(shout);

                    return true;
                }
            }

            return false;
        }
        private void ShoutExpiredHandler(object sender, ObjectEventArgs e)
        {
            if (sender is Shout s)
            {
                lock (_lock)
                {
                    // A stale tree must be dropped before dependents expire; otherwise they would
                    // re-read the old value from this cache.
                    _shoutTrees.Remove(s.InstanceId);

                    var toExpire = new HashSet<Guid>();
                    // Snapshot the dictionary because entries are removed while iterating.
                    foreach (var kvp in _results.ToArray())
                    {
                        if (!kvp.Value.Contains(s)) continue;
                        // Safe to index: every key in _results has a matching _successLocal entry.
                        toExpire.UnionWith(_successLocal[kvp.Key]);
                        _results.Remove(kvp.Key);
                        _successLocal.Remove(kvp.Key);
                    }

                    foreach (var place in toExpire)
                    {
                        // An object that is no longer in the document returns null and is skipped.
                        Document.Objects.Find(place)?.Expire();
                    }
                }
            }
        }
        private void ShoutNameChangedHandler(object sender, ObjectNameEventArgs e)
        {
            // A new solution starts only when at least one dependent object was actually expired.
            if (sender is Shout s && RespondToRenaming(s) > 0)
                Document.Solution.Start();
        }
        
        private int RespondToAddition(Shout shout)
        {
            lock (_lock)
            {
                var expire = new HashSet<Guid>();

                // Any search that failed before and now matches the new shout has to be retried,
                // so its waiting objects are expired and the failure record is forgotten.
                foreach (var kvp in _failedLocal.ToArray())
                {
                    if (!IsMatch(kvp.Key, shout)) continue;
                    expire.UnionWith(kvp.Value);
                    _failedLocal.Remove(kvp.Key);
                }

                // Successful searches that match the new shout must also be rebuilt, because their
                // merged tree does not yet include it.
                foreach (var kvp in _successLocal.ToArray())
                {
                    if (!IsMatch(kvp.Key, shout)) continue;
                    expire.UnionWith(kvp.Value);
                    _successLocal.Remove(kvp.Key);
                    _results.Remove(kvp.Key);
                }

                foreach (var id in expire)
                {
                    Document.Objects.Find(id)?.Expire();
                }

                return expire.Count;
            }
        }
        private int RespondToRemoval(Shout shout)
        {
            lock (_lock)
            {
                var expire = new HashSet<Guid>();

                // Failed searches are left alone: removing a shout cannot make a failed search
                // succeed.
                foreach (var kvp in _successLocal.ToArray())
                {
                    if (!IsMatch(kvp.Key, shout)) continue;
                    expire.UnionWith(kvp.Value);
                    _successLocal.Remove(kvp.Key);
                    _results.Remove(kvp.Key);
                }

                foreach (var id in expire)
                {
                    Document.Objects.Find(id)?.Expire();
                }

                // Done last, and also done when nothing matched, so a removed shout never leaves a
                // cached tree behind.
                _shoutTrees.Remove(shout.InstanceId);
                return expire.Count;
            }
        }
        private int RespondToRenaming(Shout shout)
        {
            lock (_lock)
            {
                var expire = new HashSet<Guid>();

                // Under its new name the shout may now satisfy searches that previously found
                // nothing or found other shouts.
                foreach (var kvp in _failedLocal.ToArray())
                {
                    if (IsMatch(kvp.Key, shout))
                    {
                        expire.UnionWith(kvp.Value);
                        _failedLocal.Remove(kvp.Key);
                    }
                }
                foreach (var kvp in _successLocal.ToArray())
                {
                    if (IsMatch(kvp.Key, shout))
                    {
                        expire.UnionWith(kvp.Value);
                        _successLocal.Remove(kvp.Key);
                        _results.Remove(kvp.Key);
                    }
                }

                // Even though we're only changing the name, we actually need to kick
                // out any places with names that no longer match the search.
                foreach (var kvp in _results.ToArray())
                {
                    if (kvp.Value.Contains(shout) && !IsMatch(kvp.Key, shout))
                    {
                        expire.UnionWith(_successLocal[kvp.Key]);
                        _successLocal.Remove(kvp.Key);
                        _results.Remove(kvp.Key);
                    }
                }

                foreach (var id in expire)
                {
                    Document.Objects.Find(id)?.Expire();
                }

                return expire.Count;
            }
        }

        /// <summary>
        /// Finds all IDocumentObjects that reference the supplied shout by its name.
        /// </summary>
        /// <param name="shout">Shout to analyse (must be registered).</param>
        /// <param name="listenObjects">Objects that reference the shout via listens.</param>
        /// <param name="otherObjects">Objects that reference the shout.</param>
        public void FindReferences(Shout shout, out IDocumentObject[] listenObjects, out IDocumentObject[] otherObjects)
        {
            lock (_lock)
            {
                var places = new HashSet<Guid>();
                // Only cached successful lookups are inspected. Callers of failed lookups, and
                // callers whose results were already invalidated, are not reported.
                foreach (var kvp in _results)
                {
                    if (kvp.Value.Contains(shout))
                        places.UnionWith(_successLocal[kvp.Key]);
                }

                var listenList = new List<IDocumentObject>();
                var otherList = new List<IDocumentObject>();
                foreach (var place in places)
                {
                    var obj = Document.Objects.Find(place);
                    if (obj is null) continue;
                    if (obj is Listen)
                        listenList.Add(obj);
                    else otherList.Add(obj);
                }

                listenObjects = listenList.ToArray();
                otherObjects = otherList.ToArray();
            }
        }

        private ITree RecallOrHarvestTreeFromShout(Shout shout, Solution solution, CallStack callstack)
        {
            lock (_lock)
            {
                // The lock is released before harvesting, because harvesting may compute the shout
                // and re-enter the server.
                if (_shoutTrees.TryGetValue(shout.InstanceId, out var tree))
                    return tree;
            }

            var harvested = HarvestTreeFromShout(shout, solution, callstack);
            // Null harvests are not cached, so a later lookup tries again.
            if (harvested != null)
                lock (_lock)
                {
                    // Another thread may have stored a tree in the meantime. Removing first stops
                    // Add from throwing, and the newest harvest wins.
                    _shoutTrees.Remove(shout.InstanceId);
                    _shoutTrees.Add(shout.InstanceId, harvested);
                }

            return harvested;
        }
        private ITree HarvestTreeFromShout(Shout shout, Solution solution, CallStack callstack)
        {
            var state = shout.State;
            switch (state.Phase)
            {
                case Phase.Irrelevant:
                    throw new InvalidOperationException("Irrelevant solution objects cannot act as global value providers.");
                case Phase.Completed:
                    // A completed shout already holds its data, so no computation is needed.
                    return state.Data.Tree();

                case Phase.Expired:
                case Phase.Computing:
                case Phase.Cancelled:
                case Phase.Faulted:
                    // With no solution given, the document's most recently completed solution is
                    // used. This throws when neither exists.
                    var ss = solution ?? shout.Document?.Solution.MostRecentlyCompleted;
                    if (ss is null)
                        throw new InvalidOperationException("Globals cannot be harvested from the document outside of solutions.");

                    ss.Token.ThrowIfCancellationRequested();
                    // A null call stack is replaced with the empty stack, so Compute always
                    // receives one.
                    return shout.Compute(ss, callstack ?? CallStack.Empty).Tree();

                default:
                    throw new InvalidOperationException("Unrecognised state phase.");
            }
        }

        /// <summary>
        /// True if a wildcard search string matches a shout command.
        /// This includes instance id, and current shout name.
        /// Search is case sensitive.
        /// </summary>
        /// <param name="search">The search term for a shout.</param>
        /// <param name="shout">Shout to test against.</param>
        /// <returns>True if the shout could match the search term.</returns>
        public static bool IsMatch(string search, Shout shout)
        {
            // A shout without a user name matches only wildcard patterns that accept an empty
            // string, or its own id.
            var name = shout.UserName ?? string.Empty;

            // Wildcards take precedence: a string holding '*' or '?' is never treated as an id,
            // even if the rest of it is one.
            if (search.Contains("*") || search.Contains("?"))
                return name.WildcardMatch(search, StringComparison.Ordinal);


            // A search that parses as a Guid matches by id only. A shout whose user name looks
            // like a Guid cannot be found by that name.
            if (Guid.TryParse(search, out var id))
                return shout.InstanceId == id;

            return string.Equals(name, search, StringComparison.Ordinal);
        }

        /// <summary>
        /// Finds all shouts for a particular search term where the search term may be
        /// the instance id or user supplied shout name and can contain wildcard characters.
        /// </summary>
        /// <param name="search">String to lookup as an instance id or user supplied shout name.</param>
        /// <returns>An array of shouts that may be empty but never null.</returns>
        public Shout[] FindShouts(string search)
        {
            Shout[] array;
                lock (_lock)
                {
                    array = _shouts.ToArray();
                }
                // Matching runs outside the lock on a snapshot, so concurrent additions do not
                // affect this result.
                array = array.RemoveAll(s => !IsMatch(search, s));

            return array;
        }

        /// <summary>
        /// Resolves a global name. If no values are found, null is returned.
        /// </summary>
        /// <param name="search">Search token.</param>
        /// <param name="caller">Calling object.</param>
        /// <param name="solution">Solution requesting harvest operation.</param>
        /// <param name="callstack">Active call stack that lead to the need for global harvest.</param>
        /// <returns>A resulting tree, or null if no shouts are found.</returns>
        public ITree Resolve(string search, IDocumentObject caller, Solution solution, CallStack callstack)
        {
            lock (_lock)
            {
                if (_results.TryGetValue(search, out var periphery))
                {
                    // The caller is recorded even on a cache hit, so that it is expired later if
                    // this result is invalidated.
                    _successLocal[search].Add(caller.InstanceId);
                    return periphery.Tree;
                }
                
                var hasEventListeners = ResolveExternal != null;
                var hasFailedBefore = _failedLocal.TryGetValue(search, out var locals);
                
                // A cached failure is returned without searching again, unless external handlers
                // might supply a value.
                if (hasFailedBefore)
                    locals.Add(caller.InstanceId);
                if (!hasEventListeners && hasFailedBefore)
                {
                    return null;
                }

                // A search that failed before is not retried locally. Only the external event gets
                // a chance, and no new failure entry is added.
                if (!hasFailedBefore)
                {
                    // The caller is added to the call stack so that shout computation can see the
                    // chain of calls that led to this lookup.
                    periphery = ResolveAnew(search, solution, callstack + caller);
                    // An empty lookup returns the default SearchResult, whose Shouts array is
                    // null. That is why this test is null-tolerant.
                    if (!periphery.Shouts.IsNullOrEmpty())
                    {
                        _results.Add(search, periphery);
                        _successLocal.Add(search, new HashSet<Guid> {caller.InstanceId});
                        return periphery.Tree;
                    }

                    _failedLocal.Add(search, new HashSet<Guid> {caller.InstanceId});
                }

                // Values from the event are not cached and the caller is not tracked as a success,
                // so the event is raised on every lookup.
                if (ResolveViaEvent(search, caller, solution, out var tree))
                {
                    return tree ?? null;
                }

                return null;
            }
        }
        private bool ResolveViaEvent(string search, IDocumentObject caller, Solution solution, out ITree tree)
        {
            // The delegate is copied before use, so an unsubscription after the null check cannot
            // cause a null invocation.
            var handler = ResolveExternal;
            if (handler == null)
            {
                tree = null;
                return false;
            }

            var args = new ResolveGlobalEventArgs(search, solution, caller);
            handler(this, args);
            tree = args.Tree;
            return tree != null;
        }
        private SearchResult ResolveAnew(string search, Solution solution, CallStack callstack)
        {
            var shouts = FindShouts(search);
            // Returning default leaves Shouts null, which Resolve treats as a failure.
            if (shouts.IsNullOrEmpty()) return default;

            var trees = new ITree[shouts.Length];

            for (var i = 0; i < shouts.Length; i++)
            {
                var shout = shouts[i];
                trees[i] = RecallOrHarvestTreeFromShout(shout, solution, callstack);
            }

            return new SearchResult(shouts, Garden.MergeITrees(trees));
        }

        /// <summary>
        /// Represents an event that is raised when a search query could not be resolved via
        /// the regular shout mechanism. This call always runs in a lock. 
        /// </summary>
        public event EventHandler<ResolveGlobalEventArgs> ResolveExternal;

        /// <summary>
        /// Creates a global resolver acting on a particular owner and script context.
        /// </summary>
        /// <param name="caller">Caller object active. Cannot be null.</param>
        /// <param name="solution">Solution with active script context. Can be null.</param>
        /// <param name="stack">Call stack with active script context. Can be null.</param>
        /// <returns>A resolver instance for this server.</returns>
        public Resolver CreateResolver(IDocumentObject caller, Solution solution, CallStack stack) =>
            Resolver.Empty.Append(new GlobalResolver(this, caller, solution, stack).Resolve);

        private readonly struct SearchResult
        {
            public readonly ITree Tree;
            public readonly Shout[] Shouts;

            public SearchResult(Shout[] shouts, ITree tree)
            {
                Tree = tree;
                // A null array is stored as an empty one, so Contains never has to test for null.
                Shouts = shouts ?? new Shout[0];
            }

            public bool Contains(Shout shout)
            {
                for (var i = 0; i < Shouts.Length; i++)
                {
                    if (ReferenceEquals(shout, Shouts[i])) return true;
                }
                return false;
            }
        }

        private sealed class GlobalResolver
        {
            private readonly GlobalServer _server;
            /// <summary>
            /// Each name is resolved at most once per resolver. Null results are cached as well, so
            /// a name that misses keeps missing for the life of this resolver.
            /// </summary>
            private readonly ConcurrentDictionary<string, ITree> _cache = new ConcurrentDictionary<string, ITree>();

            public GlobalResolver(GlobalServer server, IDocumentObject obj, Solution solution, CallStack stack)
            {
                _server = server;
                Object = obj;
                Solution = solution;
                CallStack = stack;
            }

            public Solution Solution { get; }
            public CallStack CallStack { get; }
            public IDocumentObject Object { get; }

            public bool Resolve(string name, int path, int item, out object value)
            {
                var store = _cache.GetOrAdd(name,
                    n => _server.Resolve(n, Object, Solution, CallStack));
                if (store is null)
                {
                    value = null;
                    return false;
                }

                // A tree with no paths is reported as unresolved, the same as a null result.
                if (store.PathCount == 0)
                {
                    value = null;
                    return false;
                }

                // Out-of-range indices are clamped to the last path and the last item. For
                // example, path 5 in a tree with 3 paths reads path 2.
                path = Math.Min(path, store.PathCount - 1);
                var twig = store.Twigs[path];

                // A twig with zero leaves gives index -1 here. Its behaviour depends on the twig
                // indexer.
                item = Math.Min(item, twig.LeafCount - 1);
                var pear = twig[item];

                // An empty leaf is still a successful lookup, with a null value.
                if (pear.IsEmpty)
                    value = null;
                else value = pear.Item;
                return true;
            }
        }
    }

    /// <summary>
    /// Represents an upgrade exception.
    /// </summary>
    /// <seealso cref="Exception" />
    public sealed class UpgradeException : Exception
    {
        /// <summary>
        /// Creates a new upgrade exception.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public UpgradeException(string message)
            : base(message) { }
    }

}
