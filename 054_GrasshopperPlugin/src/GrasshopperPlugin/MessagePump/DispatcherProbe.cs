/*
 * Attaches static handlers to the current thread's WPF dispatcher hooks through reflection and
 * keeps a tally of posted operations for each handler name, with the time spent and a few sample
 * posting stacks. Start resolves the Dispatcher type, the Hooks object, its events and the
 * argument accessors, then subscribes. Stop unsubscribes and drops in-flight timings, and Reset
 * clears the accumulated statistics. OnPosted counts each posting, stamps a ring buffer and
 * sometimes records a stack. OnStarted remembers when an operation began, and OnCompleted, also
 * bound to OperationAborted, adds the elapsed milliseconds to that name's tally. One lock guards
 * all shared tables, and the query methods copy the data out under it before sorting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace GrasshopperPlugin.MessagePump
{
    /// <summary>
    /// Reads the WPF Dispatcher's hook events through Dispatcher.Hooks, found by reflection.
    ///
    /// WindowsBase is not referenced at compile time, so the Dispatcher type is looked up among the loaded assemblies. The event handler type is
    /// only known at run time, so the handlers have to be built with Delegate.CreateDelegate against the type that was just looked up.
    /// </summary>
    internal static class DispatcherProbe
    {
        /// <summary>
        /// Guards the tallies, the running table, the ring buffer and its counters, because
        /// OnPosted can run on any posting thread while queries run elsewhere.
        /// </summary>
        static readonly object _lock = new object();
        /// <summary>
        /// Per-name totals keyed by the string NameOf builds, so operations from the same method at
        /// the same priority share one Tally.
        /// </summary>
        static readonly Dictionary<string, Tally> _byHandler = new Dictionary<string, Tally>();
        /// <summary>
        /// Operations that have started but not yet completed or aborted, mapped to their name and
        /// start timestamp.
        /// </summary>
        static readonly Dictionary<object, (string Name, long Start)> _running = new Dictionary<object, (string, long)>();
        /// <summary>
        /// Ring buffer of posting timestamps. Once it is full, each new posting overwrites the
        /// oldest, so PostedLastSecond never reports more than 4096.
        /// </summary>
        static readonly long[] _postedTicks = new long[4096];
        /// <summary>
        /// The thread that called Start. Postings from any other thread count toward
        /// FromOtherThreads.
        /// </summary>
        static int _uiThreadId;
        /// <summary>
        /// Next slot to write in _postedTicks, which wraps back to 0 after 4095.
        /// </summary>
        static int _postedNext;
        static long _totalPosted;
        const int MaxStacksPerHandler = 3;

        /// <summary>
        /// Reflection results cached by Start. The handler delegates are kept so Stop removes
        /// exactly the instances that were added.
        /// </summary>
        static object _hooks;
        static EventInfo _postedEvent, _startedEvent, _completedEvent, _abortedEvent;
        static Delegate _postedHandler, _startedHandler, _completedHandler, _abortedHandler;
        static PropertyInfo _operationProperty, _priorityProperty;
        static FieldInfo _methodField;

        public static bool IsRunning { get; private set; }
        public static string Error { get; private set; }

        /// <summary>
        /// Must be called on the thread whose dispatcher is to be observed. Returns true when
        /// hooked or already hooked. On failure it sets Error and returns false. A thrown exception
        /// also calls Stop to undo any partial subscriptions.
        /// </summary>
        public static bool Start()
        {
            if (IsRunning) return true;
            Error = null;
            try
            {
                var dispatcherType = FindType("System.Windows.Threading.Dispatcher");
                if (dispatcherType == null) { Error = "WindowsBase is not loaded, no WPF Dispatcher to observe."; return false; }

                var fromThread = dispatcherType.GetMethod("FromThread", BindingFlags.Public | BindingFlags.Static);
                // WPF's FromThread gives null when the thread has no dispatcher, and Start then
                // ends with an error instead of creating one.
                var dispatcher = fromThread?.Invoke(null, new object[] { System.Threading.Thread.CurrentThread });
                if (dispatcher == null) { Error = "This thread has no WPF Dispatcher."; return false; }

                var hooksProperty = dispatcherType.GetProperty("Hooks");
                _hooks = hooksProperty?.GetValue(dispatcher);
                if (_hooks == null) { Error = "Dispatcher.Hooks is unavailable."; return false; }

                var hooksType = _hooks.GetType();
                _postedEvent = hooksType.GetEvent("OperationPosted");
                _startedEvent = hooksType.GetEvent("OperationStarted");
                _completedEvent = hooksType.GetEvent("OperationCompleted");
                _abortedEvent = hooksType.GetEvent("OperationAborted");
                // Started and Aborted are optional. Without Started no timings are ever recorded,
                // but postings are still counted.
                if (_postedEvent == null || _completedEvent == null) { Error = "Dispatcher.Hooks has no OperationPosted/OperationCompleted events."; return false; }

                // This one handler type is used for every subscription below.
                var handlerType = _postedEvent.EventHandlerType;

                // The handler parameters are (object sender, DispatcherHookEventArgs e), and the operation and its delegate are reachable from there.
                var invoke = handlerType.GetMethod("Invoke");
                // Any of the three accessors may end up null, and NameOf then falls back to
                // placeholder names instead of failing.
                var argumentsType = invoke.GetParameters()[1].ParameterType;
                _operationProperty = argumentsType.GetProperty("Operation");
                var operationType = _operationProperty?.PropertyType;
                _priorityProperty = operationType?.GetProperty("Priority");
                _methodField = operationType?.GetField("_method", BindingFlags.Instance | BindingFlags.NonPublic);

                // CreateDelegate can bind OnPosted, with its (object, EventArgs) signature, to the
                // run-time handler type because a method parameter may be a base type of the
                // delegate's parameter.
                _postedHandler = Delegate.CreateDelegate(handlerType, typeof(DispatcherProbe).GetMethod(nameof(OnPosted), BindingFlags.Static | BindingFlags.NonPublic));
                _completedHandler = Delegate.CreateDelegate(handlerType, typeof(DispatcherProbe).GetMethod(nameof(OnCompleted), BindingFlags.Static | BindingFlags.NonPublic));
                _postedEvent.AddEventHandler(_hooks, _postedHandler);
                _completedEvent.AddEventHandler(_hooks, _completedHandler);

                if (_startedEvent != null)
                {
                    _startedHandler = Delegate.CreateDelegate(handlerType, typeof(DispatcherProbe).GetMethod(nameof(OnStarted), BindingFlags.Static | BindingFlags.NonPublic));
                    _startedEvent.AddEventHandler(_hooks, _startedHandler);
                }
                if (_abortedEvent != null)
                {
                    // An aborted operation never completes, so it has to be forgotten too, or its entry lingers forever.
                    _abortedHandler = Delegate.CreateDelegate(handlerType, typeof(DispatcherProbe).GetMethod(nameof(OnCompleted), BindingFlags.Static | BindingFlags.NonPublic));
                    _abortedEvent.AddEventHandler(_hooks, _abortedHandler);
                }

                // Set only after every subscription succeeded.
                _uiThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                IsRunning = true;
                return true;
            }
            catch (Exception ex)
            {
                Error = "Could not attach to the WPF Dispatcher: " + ex.Message;
                Stop();
                return false;
            }
        }

        /// <summary>
        /// Removal errors are swallowed so that the state is always cleared, which also lets
        /// Start's failure path call it. _byHandler is kept, so statistics stay readable after
        /// stopping. In-flight timings are dropped because their completions will no longer arrive.
        /// </summary>
        public static void Stop()
        {
            try
            {
                if (_hooks != null)
                {
                    if (_postedHandler != null) _postedEvent?.RemoveEventHandler(_hooks, _postedHandler);
                    if (_startedHandler != null) _startedEvent?.RemoveEventHandler(_hooks, _startedHandler);
                    if (_completedHandler != null) _completedEvent?.RemoveEventHandler(_hooks, _completedHandler);
                    if (_abortedHandler != null) _abortedEvent?.RemoveEventHandler(_hooks, _abortedHandler);
                }
            }
            catch (Exception) { }

            _postedHandler = _startedHandler = _completedHandler = _abortedHandler = null;
            _hooks = null;
            IsRunning = false;
            lock (_lock) { _running.Clear(); }
        }

        /// <summary>
        /// Clears the statistics without touching the subscriptions, so it can run while hooked.
        /// </summary>
        public static void Reset()
        {
            lock (_lock)
            {
                _byHandler.Clear();
                _running.Clear();
                Array.Clear(_postedTicks, 0, _postedTicks.Length);
                _postedNext = 0;
                _totalPosted = 0;
            }
        }

        public static long TotalPosted { get { lock (_lock) return _totalPosted; } }

        /// <summary>How many operations were posted in the last second.</summary>
        public static int PostedLastSecond()
        {
            // Timestamps at or after this cutoff count. For example, with a Frequency of
            // 10,000,000 the window is the last 10,000,000 ticks.
            var cutoff = Stopwatch.GetTimestamp() - Stopwatch.Frequency;
            int n = 0;
            lock (_lock)
            {
                // Scans the whole buffer instead of walking back from _postedNext, so slot order
                // does not matter.
                for (int i = 0; i < _postedTicks.Length; i++)
                    if (_postedTicks[i] >= cutoff) n++;
            }
            return n;
        }

        /// <summary>The handlers that are posting the most, ordered by count or by time spent.</summary>
        public static (string Name, int Count, double Ms)[] Top(int count, bool byTime = false)
        {
            // Copies the data under the lock and sorts outside it in descending order. A count of
            // 0 gives an empty array.
            var list = new List<(string, int, double)>();
            lock (_lock)
            {
                foreach (var kvp in _byHandler)
                    list.Add((kvp.Key, kvp.Value.Count, kvp.Value.Milliseconds));
            }
            if (byTime) list.Sort((a, b) => b.Item3.CompareTo(a.Item3));
            else list.Sort((a, b) => b.Item2.CompareTo(a.Item2));
            if (list.Count > count) list.RemoveRange(count, list.Count - count);
            return list.ToArray();
        }

        /// <summary>
        /// Like Top, but always ordered by count, and it adds the thread split and the stacks. The
        /// stacks are copied to arrays, so later additions are not visible to the caller.
        /// </summary>
        public static HandlerInfo[] TopDetailed(int count)
        {
            var list = new List<HandlerInfo>();
            lock (_lock)
            {
                foreach (var kvp in _byHandler)
                    list.Add(new HandlerInfo { Name = kvp.Key, Count = kvp.Value.Count, FromOtherThreads = kvp.Value.FromOtherThreads, Milliseconds = kvp.Value.Milliseconds, Stacks = kvp.Value.Stacks.ToArray() });
            }
            list.Sort((a, b) => b.Count.CompareTo(a.Count));
            if (list.Count > count) list.RemoveRange(count, list.Count - count);
            return list.ToArray();
        }

        /// <summary>
        /// A detached copy of one Tally for callers outside the lock.
        /// </summary>
        public sealed class HandlerInfo
        {
            public string Name;
            public int Count;
            public int FromOtherThreads;
            public double Milliseconds;
            public string[] Stacks;
        }

        /// <summary>
        /// Mutable per-name totals, changed only under _lock. Milliseconds grows only for
        /// operations whose start was seen.
        /// </summary>
        sealed class Tally
        {
            public int Count;
            public int FromOtherThreads;
            public double Milliseconds;
            public readonly List<string> Stacks = new List<string>(MaxStacksPerHandler);
        }

        /// <summary>
        /// Runs on whichever thread posts. The name is built outside the lock, and every exception
        /// is swallowed so the posting call is unaffected.
        /// </summary>
        static void OnPosted(object sender, EventArgs e)
        {
            try
            {
                var name = NameOf(e);
                var offThread = Thread.CurrentThread.ManagedThreadId != _uiThreadId;

                bool capture;
                lock (_lock)
                {
                    _totalPosted++;
                    _postedTicks[_postedNext] = Stopwatch.GetTimestamp();
                    // For example, after a write at slot 4095 the index returns to 0.
                    _postedNext = (_postedNext + 1) % _postedTicks.Length;

                    if (!_byHandler.TryGetValue(name, out var tally)) _byHandler[name] = tally = new Tally();
                    tally.Count++;
                    if (offThread) tally.FromOtherThreads++;

                    // The stack is what answers where something posts from, not just that it posts. Walking it is costly, so it is taken only for
                    // the first two postings of a handler and every 97th after that, and at most a few are kept per handler.
                    capture = tally.Stacks.Count < MaxStacksPerHandler && (tally.Count <= 2 || tally.Count % 97 == 0);
                }

                // The stack is walked outside the lock so other threads are not held up. The limit
                // is checked again afterwards because another posting of the same name may have
                // filled the slots meanwhile. Identical stacks are stored once, so if postings 1
                // and 2 give the same stack, the next attempt comes at posting 97, then 194, until
                // three distinct stacks are kept.
                if (capture)
                {
                    var stack = PostingStack(offThread);
                    if (stack != null)
                    {
                        lock (_lock)
                        {
                            if (_byHandler.TryGetValue(name, out var tally) && tally.Stacks.Count < MaxStacksPerHandler && !tally.Stacks.Contains(stack))
                                tally.Stacks.Add(stack);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Keyed by the operation object so that OnCompleted can find it. The name is computed at
        /// start.
        /// </summary>
        static void OnStarted(object sender, EventArgs e)
        {
            try
            {
                var op = _operationProperty?.GetValue(e);
                if (op == null) return;
                var name = NameOf(e);
                lock (_lock) _running[op] = (name, Stopwatch.GetTimestamp());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Also bound to OperationAborted. Operations missing from _running, such as those started
        /// before Start or seen without a Started event, are ignored and add no time.
        /// </summary>
        static void OnCompleted(object sender, EventArgs e)
        {
            try
            {
                var op = _operationProperty?.GetValue(e);
                if (op == null) return;
                lock (_lock)
                {
                    if (!_running.TryGetValue(op, out var start)) return;
                    _running.Remove(op);
                    // For example, 50,000 ticks at a Frequency of 10,000,000 is 5 ms.
                    var ms = (Stopwatch.GetTimestamp() - start.Start) * 1000.0 / Stopwatch.Frequency;
                    // A name can start without ever having been counted as posted, for instance
                    // when it was posted before Start, so its tally is created here with Count 0.
                    if (!_byHandler.TryGetValue(start.Name, out var tally)) _byHandler[start.Name] = tally = new Tally();
                    tally.Milliseconds += ms;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds the grouping key "priority: Owner.Method" and falls back to placeholders when any
        /// reflected accessor or value is missing.
        /// </summary>
        static string NameOf(EventArgs e)
        {
            var op = _operationProperty?.GetValue(e);
            if (op == null) return "(unknown)";
            var priority = _priorityProperty?.GetValue(op)?.ToString() ?? "?";
            var self = (_methodField?.GetValue(op) as Delegate)?.Method;
            if (self == null) return priority + ": (unknown method)";

            // The named type is the lambda's wrapper display class, which is unhelpful, so it is collapsed to the type that declares it.
            var owner = self.DeclaringType;
            while (owner != null && owner.Name.StartsWith("<", StringComparison.Ordinal) && owner.DeclaringType != null) owner = owner.DeclaringType;
            var ownerName = owner?.FullName ?? "?";

            var method = self.Name;
            // For example, "<Refresh>b__12_0" becomes "Refresh (lambda)". A name starting with
            // "<>" has its '>' at index 1 and is left unchanged.
            if (method.StartsWith("<", StringComparison.Ordinal)) { var rb = method.IndexOf('>'); method = rb > 1 ? method.Substring(1, rb - 1) + " (lambda)" : method; }

            var target = (_methodField?.GetValue(op) as Delegate)?.Target?.GetType();
            // The target type is appended only when it differs from the declaring type and is not
            // compiler-named, as with a delegate to an inherited method on a subclass instance.
            if (target != null && target != self.DeclaringType && !target.Name.StartsWith("<", StringComparison.Ordinal)) return $"{priority}: {ownerName}.{method} on {target.FullName}";
            return $"{priority}: {ownerName}.{method}";
        }

        /// <summary>
        /// The stack as it stands inside OnPosted. The leading frames from WPF, Eto and this probe are skipped, so what is left is the posting code;
        /// up to seven frames of it are kept.
        /// </summary>
        static string PostingStack(bool otherThread)
        {
            try
            {
                // Skips this method's own frame and requests no file information.
                var trace = new StackTrace(1, false);
                var sb = new StringBuilder();
                sb.Append(otherThread ? "worker thread " + Thread.CurrentThread.ManagedThreadId : "UI thread");

                int shown = 0;
                // True while still in the leading run of framework frames. The first other frame
                // clears it, and framework frames after that point are listed too.
                bool passedTheDispatcher = true;
                for (int i = 0; i < trace.FrameCount && shown < 7; i++)
                {
                    var frame = trace.GetFrame(i);
                    var method = frame?.GetMethod();
                    var declaringType = method?.DeclaringType;
                    // Frames without a declaring type are skipped and do not end the leading run.
                    if (declaringType == null) continue;

                    var isDispatcher = declaringType.Namespace is string ns && (ns.StartsWith("System.Windows", StringComparison.Ordinal) || ns.StartsWith("Eto.", StringComparison.Ordinal) || ns == "Eto" || ns.StartsWith("GrasshopperPlugin.MessagePump", StringComparison.Ordinal) || ns.StartsWith("MS.Internal", StringComparison.Ordinal));
                    if (passedTheDispatcher && isDispatcher) continue;
                    passedTheDispatcher = false;

                    var owner = declaringType;
                    while (owner.Name.StartsWith("<", StringComparison.Ordinal) && owner.DeclaringType != null) owner = owner.DeclaringType;
                    sb.Append(" <- ").Append(owner.FullName).Append('.').Append(method.Name);
                    shown++;
                }
                // Null when only framework frames were found, so OnPosted stores nothing.
                return shown == 0 ? null : sb.ToString();
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Searches only the assemblies already loaded and returns the first match. An assembly
        /// that throws during the lookup is skipped.
        /// </summary>
        static Type FindType(string fullName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try { var t = assembly.GetType(fullName, throwOnError: false); if (t != null) return t; }
                catch (Exception) { }
            }
            return null;
        }
    }
}
