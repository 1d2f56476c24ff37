/*
 * Resolves global names for a document by matching search strings against registered Shout
 * objects, taking each match's data tree and merging the trees into one result that is cached per
 * search string. Resolve records which objects asked for each search, in a success map or a
 * failure map. Adding, removing, renaming or expiring a shout drops the affected cache entries and
 * expires the recorded callers so that they ask again. A search that finds nothing here is passed
 * on to the parent document's ResolveGlobal. CreateResolver wraps Resolve in a per-caller adapter
 * that picks single values out of the tree by path and item index.
 */
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Expressions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2.Extensions;
using Grasshopper2.Data;
using Grasshopper2.Parameters.Special;

namespace Grasshopper2.Doc
{
    public sealed class GlobalServer
    {
        public GlobalServer(Document document)
        {
            // A null document throws ArgumentNullException.
            Document = document ?? throw new ArgumentNullException(nameof(document));
            _shouts = new List<Shout>();
        }

        public Document Document { get; }

        private readonly List<Shout> _shouts;
        /// <summary>
        /// Returns a copy, so later additions or removals do not change an array that has already
        /// been handed out.
        /// </summary>
        public IEnumerable<Shout> Shouts { get { return _shouts.ToArray(); } }

        /// <summary>
        /// Returns false for a shout already present, so it is never subscribed to twice. On
        /// success, expires callers whose searches may now resolve differently.
        /// </summary>
        internal bool AddShout(Shout shout)
        {
            lock (_lock)
            {
                foreach (var s in _shouts)
                {
                    if (shout == s) { return false; }
                }

                _shouts.Add(shout);
                shout.NameChanged += ShoutNameChangedHandler;
                shout.Expired += ShoutExpiredHandler;
                // Runs while _lock is held. The lock inside RespondToAddition re-enters on the
                // same thread, because C# lock is reentrant.
                RespondToAddition(shout);
                return true;
            }
        }

        internal bool RemoveShout(Shout shout)
        {
            lock (_lock)
            {
                if (_shouts.Remove(shout))
                {
                    shout.NameChanged -= ShoutNameChangedHandler;
                    shout.Expired -= ShoutExpiredHandler;
                    // Only successful searches can change when a shout leaves; a search that
                    // failed cannot start matching because of a removal.
                    RespondToRemoval(shout);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Drops the shout's cached tree and every cached result built from it, then expires the
        /// objects that used those results so they resolve again.
        /// </summary>
        private void ShoutExpiredHandler(object sender, ObjectEventArgs e)
        {
            if (sender is Shout shout)
            {
                lock (_lock)
                {
                    _shoutTrees.Remove(shout.InstanceId);

                    var affected = new HashSet<Guid>();
                    foreach (var kvp in _results.ToArray())
                    {
                        if (kvp.Value.Contains(shout))
                        {
                            // Every key in _results also has an entry in _successLocal, because
                            // both are added together in Resolve and removed together everywhere,
                            // so this indexer finds it.
                            affected.UnionWith(_successLocal[kvp.Key]);

                            _results.Remove(kvp.Key);
                            _successLocal.Remove(kvp.Key);
                        }
                    }

                    foreach (var id in affected)
                    {
                        var obj = Document.Objects.Find(id);
                        // Objects no longer in the document give null from Find and are skipped.
                        obj?.Expire();
                    }
                }
            }
        }

        private void ShoutNameChangedHandler(object sender, ObjectNameEventArgs e)
        {
            if (sender is Shout shout)
            {
                // Starts a new solution only when at least one object was expired, so that those
                // objects recompute.
                if (RespondToRenaming(shout) > 0)
                {
                    Document.Solution.Start(SolutionMode.Regular);
                }
            }
        }

        /// <summary>
        /// A new shout can satisfy a search that failed before, or join one that succeeded, which
        /// changes its merged tree. For example, if "w*" was cached from a shout named "width",
        /// adding one named "wall" makes that cached tree stale.
        /// </summary>
        private int RespondToAddition(Shout shout)
        {
            lock (_lock)
            {
                var affected = new HashSet<Guid>();

                // Iterates over a snapshot because entries are removed inside the loop.
                foreach (var kvp in _failedLocal.ToArray())
                {
                    if (IsMatch(kvp.Key, shout))
                    {
                        affected.UnionWith(kvp.Value);
                        _failedLocal.Remove(kvp.Key);
                    }
                }

                foreach (var kvp in _successLocal.ToArray())
                {
                    if (IsMatch(kvp.Key, shout))
                    {
                        affected.UnionWith(kvp.Value);
                        _successLocal.Remove(kvp.Key);
                        _results.Remove(kvp.Key);
                    }
                }

                foreach (var id in affected)
                {
                    var obj = Document.Objects.Find(id);
                    obj?.Expire();
                }

                // Counts distinct caller ids, including ids whose objects Find no longer returns.
                return affected.Count;
            }
        }

        private int RespondToRemoval(Shout shout)
        {
            lock (_lock)
            {
                var affected = new HashSet<Guid>();
                foreach (var kvp in _successLocal.ToArray())
                {
                    if (IsMatch(kvp.Key, shout))
                    {
                        affected.UnionWith(kvp.Value);
                        _successLocal.Remove(kvp.Key);
                        _results.Remove(kvp.Key);
                    }
                }

                foreach (var id in affected)
                {
                    var obj = Document.Objects.Find(id);
                    obj?.Expire();
                }

                _shoutTrees.Remove(shout.InstanceId);

                return affected.Count;
            }
        }

        /// <summary>
        /// Covers three cases: a failed search the new name now matches, a cached search the new
        /// name now joins, and a cached result that contains the shout but no longer matches it.
        /// </summary>
        private int RespondToRenaming(Shout shout)
        {
            lock (_lock)
            {
                var affected = new HashSet<Guid>();

                foreach (var kvp in _failedLocal.ToArray())
                {
                    if (IsMatch(kvp.Key, shout))
                    {
                        affected.UnionWith(kvp.Value);
                        _failedLocal.Remove(kvp.Key);
                    }
                }

                foreach (var kvp in _successLocal.ToArray())
                {
                    if (IsMatch(kvp.Key, shout))
                    {
                        affected.UnionWith(kvp.Value);
                        _successLocal.Remove(kvp.Key);
                        _results.Remove(kvp.Key);
                    }
                }

                // The old name is not available, so stale entries are found through each result's
                // shout list. The snapshot is taken after the loop above, so entries already
                // removed there are not visited again.
                foreach (var kvp in _results.ToArray())
                {
                    if (kvp.Value.Contains(shout) && !IsMatch(kvp.Key, shout))
                    {
                        affected.UnionWith(_successLocal[kvp.Key]);
                        _successLocal.Remove(kvp.Key);
                        _results.Remove(kvp.Key);
                    }
                }

                foreach (var id in affected)
                {
                    var obj = Document.Objects.Find(id);
                    obj?.Expire();
                }

                return affected.Count;
            }
        }

        /// <summary>
        /// Reports only objects that used a cached successful result containing this shout, split
        /// into Listen objects and all others. Callers of failed searches are not included.
        /// </summary>
        public void FindReferences(Shout shout, out IDocumentObject[] listenObjects, out IDocumentObject[] otherObjects)
        {
            lock (_lock)
            {
                var affected = new HashSet<Guid>();
                foreach (var kvp in _results)
                {
                    if (kvp.Value.Contains(shout))
                    {
                        affected.UnionWith(_successLocal[kvp.Key]);
                    }
                }

                var listens = new List<IDocumentObject>();
                var others = new List<IDocumentObject>();

                foreach (var id in affected)
                {
                    var obj = Document.Objects.Find(id);
                    if (obj != null)
                    {
                        if (obj is Listen) { listens.Add(obj); }
                        else { others.Add(obj); }
                    }
                }

                listenObjects = listens.ToArray();
                otherObjects = others.ToArray();
            }
        }

        /// <summary>
        /// Per-shout harvested trees keyed by InstanceId; an entry is dropped when its shout
        /// expires or is removed.
        /// </summary>
        private readonly Dictionary<Guid, ITree> _shoutTrees = new Dictionary<Guid, ITree>();
        /// <summary>
        /// If two calls miss at once, both harvest and the later store wins. Remove before Add
        /// keeps Add from throwing on the duplicate key.
        /// </summary>
        private ITree RecallOrHarvestTreeFromShout(Shout shout, Solution? solution, CallStack? callstack)
        {
            lock (_lock)
            {
                if (_shoutTrees.TryGetValue(shout.InstanceId, out var tree))
                {
                    return tree;
                }
            }

            var t = HarvestTreeFromShout(shout, solution, callstack);
            // A null tree is not stored, so the next call harvests again.
            if (t != null)
            {
                lock (_lock)
                {
                    _shoutTrees.Remove(shout.InstanceId);
                    _shoutTrees.Add(shout.InstanceId, t);
                }
            }
            return t;
        }

        /// <summary>
        /// A completed shout returns its existing data. Shouts that are expired, computing, faulted
        /// or cancelled are computed within a solution.
        /// </summary>
        private ITree HarvestTreeFromShout(Shout shout, Solution? solution, CallStack? callstack)
        {
            var state = shout.State;
            switch (state.Phase)
            {
                case Phase.Irrelevant:
                    throw new InvalidOperationException("Irrelevant solution objects cannot act as global value providers.");

                case Phase.Completed:
                    return state!.Data.Tree();

                case Phase.Expired:
                case Phase.Computing:
                case Phase.Faulted:
                case Phase.Cancelled:
                    // Without an explicit solution this falls back to the document's most recently
                    // completed one. If there is neither, it throws.
                    var sol = solution ?? shout.Document?.Solution.State.MostRecentlyCompleted;
                    if (sol == null)
                    {
                        throw new InvalidOperationException("Globals cannot be harvested from the document outside of solutions.");
                    }

                    // Throws OperationCanceledException if the solution has been cancelled, before
                    // any computing starts.
                    sol.Token.ThrowIfCancellationRequested();
                    var data = shout.Compute(sol, callstack ?? CallStack.Empty);
                    return data.Tree();
            }

            throw new InvalidOperationException("Unrecognised state phase.");
        }

        /// <summary>
        /// Rules are tried in order: a pattern with "*" or "?" is wildcard-matched against the
        /// name; otherwise a string that parses as a Guid matches only the shout with that
        /// InstanceId; otherwise the name must equal the search exactly and case-sensitively. A
        /// null UserName is compared as an empty string.
        /// </summary>
        public static bool IsMatch(string search, Shout shout)
        {
            string n = shout.UserName ?? string.Empty;

            if (search.Contains("*") || search.Contains("?"))
            {
                return n.WildcardMatch(search, StringComparison.Ordinal);
            }
            else
            {
                if (Guid.TryParse(search, out Guid id))
                {
                    return shout.InstanceId == id;
                }
                else
                {
                    return string.Equals(n, search, StringComparison.Ordinal);
                }
            }
        }

        /// <summary>
        /// Copies the list under the lock and filters outside it, keeping only the shouts that
        /// IsMatch accepts, in list order.
        /// </summary>
        public Shout[] FindShouts(string search)
        {
            Shout[] shouts;
            lock (_lock)
            {
                shouts = _shouts.ToArray();
            }

            shouts = shouts.RemoveAll(s => !IsMatch(search, s));

            return shouts;
        }

        /// <summary>
        /// Holds the shouts that matched a search together with their merged tree.
        /// </summary>
        private readonly struct Resolution
        {
            public readonly ITree? Tree;
            public readonly Shout[] Shouts;

            public Resolution(Shout[]? shouts, ITree? tree)
            {
                Tree = tree;
                // The constructor replaces null with an empty array, but the parameterless default
                // used for a no-match leaves Shouts null. Resolve checks it with IsNullOrEmpty, so
                // such values are never stored.
                Shouts = shouts ?? new Shout[0];
            }

            public bool Contains(Shout shout)
            {
                for (int i = 0; i < Shouts.Length; i++)
                {
                    if (shout == Shouts[i]) { return true; }
                }
                return false;
            }
        }

        /// <summary>
        /// Guards _shouts, _shoutTrees and the three search dictionaries below.
        /// </summary>
        private readonly object _lock = new object();
        private readonly Dictionary<string, Resolution> _results = new Dictionary<string, Resolution>();
        /// <summary>
        /// Maps each search that found nothing here to the callers that asked for it. _successLocal
        /// does the same for searches cached in _results.
        /// </summary>
        private readonly Dictionary<string, HashSet<Guid>> _failedLocal = new Dictionary<string, HashSet<Guid>>();
        private readonly Dictionary<string, HashSet<Guid>> _successLocal = new Dictionary<string, HashSet<Guid>>();

        /// <summary>
        /// Order: a cached hit; then a known local failure, which returns null when there is no
        /// parent; then a fresh local resolution; then the parent document. Only local successes
        /// are cached, and parent results are always fetched again.
        /// </summary>
        public ITree? Resolve(string search, IDocumentObject caller, Solution? solution, CallStack callstack)
        {
            lock (_lock)
            {
                if (_results.TryGetValue(search, out var result))
                {
                    // Records the caller even on a cache hit, so that a later change to a
                    // contributing shout expires it.
                    _successLocal[search].Add(caller.InstanceId);
                    return result.Tree;
                }

                bool failedLocal = _failedLocal.TryGetValue(search, out var failhashset);
                // A search that failed locally is never retried here until an add or rename clears
                // it; with no parent document the answer is null at once. The caller is recorded
                // either way, so an add that clears the failure expires it.
                if (failedLocal)
                    failhashset.Add(caller.InstanceId);
                if (failedLocal && Document.Parent == null)
                {
                    return null;
                }

                if (!failedLocal)
                {
                    // Any shout that has to compute receives the call stack extended with the
                    // caller.
                    result = ResolveInThisDocument(search, solution, callstack + caller);

                    // Needs both matching shouts and a non-null merged tree; anything less is
                    // recorded as a local failure.
                    if (!result.Shouts.IsNullOrEmpty() && result.Tree != null)
                    {
                        _results.Add(search, result);
                        _successLocal.Add(search, new HashSet<Guid> { caller.InstanceId });
                        return result.Tree;
                    }

                    _failedLocal.Add(search, new HashSet<Guid> { caller.InstanceId });
                }

                // Reached after a local failure. The parent's answer is returned without being
                // cached here.
                var parentResult = ResolveInParentDocument(search, solution, caller);
                if (parentResult != null)
                {
                    return parentResult;
                }

                return null;
            }
        }

        private Resolution ResolveInThisDocument(string search, Solution? solution, CallStack callstack)
        {
            var shouts = FindShouts(search);
            if (shouts.IsNullOrEmpty())
            {
                // No matching shouts gives the default Resolution with a null tree.
                return new Resolution();
            }

            var trees = new ITree[shouts.Length];
            for (int i = 0; i < shouts.Length; i++)
            {
                // Trees are gathered in the order of the shout list, and each shout's tree is
                // recalled from cache or harvested.
                trees[i] = RecallOrHarvestTreeFromShout(shouts[i], solution, callstack);
            }

            return new Resolution(shouts, Data.Garden.MergeITrees(trees));
        }

        private ITree? ResolveInParentDocument(string search, Solution? solution, IDocumentObject caller)
        {
            // Null when the document has no parent.
            return Document.Parent?.ResolveGlobal(search, caller, solution);
        }

        public Resolver CreateResolver(IDocumentObject caller, Solution? solution, CallStack? stack)
        {
            var resolver = new GlobalResolver(this, caller, solution, stack);
            // The returned resolver chains GlobalResolver.Resolve onto an empty resolver.
            return Resolver.Empty.Append(resolver.Resolve);
        }

        /// <summary>
        /// Binds one caller, solution and call stack, and remembers each name's tree for its own
        /// lifetime.
        /// </summary>
        private sealed class GlobalResolver
        {
            private readonly GlobalServer _server;
            private readonly ConcurrentDictionary<string, ITree?> _cache = new ConcurrentDictionary<string, ITree?>();

            public GlobalResolver(GlobalServer server, IDocumentObject obj, Solution? solution, CallStack? stack)
            {
                _server = server;

                Object = obj;
                Solution = solution;
                CallStack = stack;
            }

            public Solution? Solution { get; }
            public CallStack? CallStack { get; }
            public IDocumentObject Object { get; }

            public bool Resolve(string name, int path, int item, out object? value)
            {
                // Null results are cached too, so a name that failed stays failed for this
                // resolver. Under concurrency the factory may run more than once for the same
                // name.
                var tree = _cache.GetOrAdd(name, n => _server.Resolve(n, Object, Solution, CallStack));

                if (tree == null)
                {
                    value = null;
                    return false;
                }

                if (tree.PathCount == 0)
                {
                    value = null;
                    return false;
                }

                // An index past the end is clamped to the last path or item. For example, with 3
                // paths, path 7 reads path 2.
                path = Math.Min(path, tree.PathCount - 1);
                var twig = tree.Twigs[path];

                item = Math.Min(item, twig.LeafCount - 1);
                var pear = twig[item];

                if (pear == null)
                {
                    value = null;
                }
                else if (pear.Type == typeof(double))
                {
                    // Whole-valued doubles that IsInteger32 accepts come back as int: 4.0 gives 4,
                    // while 4.5 stays a double.
                    var v = (double)pear.Item;
                    if (v.IsInteger32())
                    {
                        value = (int)v;
                    }
                    else
                    {
                        value = v;
                    }
                }
                else
                {
                    value = pear.Item;
                }

                // True means the name resolved, even when the chosen item was null.
                return true;
            }
        }
    }
}
