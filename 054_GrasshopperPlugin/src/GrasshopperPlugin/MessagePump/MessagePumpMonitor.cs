/*
 * Counts the Win32 messages the calling UI thread retrieves, and optionally those it is sent,
 * through thread hooks, and times how long a queued repaint waits for its WM_PAINT. Start installs
 * the hooks and a 100 ms timer. The timer's Watch opens a pump-blocked episode when no message has
 * been retrieved for ThresholdMs, or a repaint-starved one when a repaint has been pending that
 * long. A pump-blocked episode closes when Watch sees traffic again, and a repaint-starved one
 * when the hook sees WM_PAINT. The hooks, the timer thread and readers share every counter under
 * one lock. Episode reports are queued, and DrainDeferred on the UI thread prints them and raises
 * EpisodesChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Grasshopper2.Diagnostics;
using Rhino;

namespace GrasshopperPlugin.MessagePump
{
    /// <summary>
    /// Watches the UI thread's Win32 message pump through thread hooks (retrieved messages, and sent
    /// messages when asked for). A watchdog opens an episode when the pump stays silent, or a pending
    /// repaint (QS_PAINT) goes unserved, for longer than the threshold, and closes it when the pump or
    /// the WM_PAINT comes back. Windows only.
    /// </summary>
    internal static class MessagePumpMonitor
    {
        /// <summary>
        /// Win32 hook ids and flags: WH_GETMESSAGE sees each message as GetMessage or PeekMessage
        /// returns it, WH_CALLWNDPROC sees sent messages before the window procedure runs,
        /// PM_REMOVE marks a message taken off the queue, and QS_PAINT is the queue-status bit for
        /// a pending repaint.
        /// </summary>
        const int WH_GETMESSAGE = 3, WH_CALLWNDPROC = 4, PM_REMOVE = 1, QS_PAINT = 0x0020;
        const uint WM_PAINT = 0x000F;

        delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SetWindowsHookExW(int idHook, HookProc lpfn, IntPtr hmod, uint dwThreadId);
        [DllImport("user32.dll")]
        static extern bool UnhookWindowsHookEx(IntPtr hhk);
        [DllImport("user32.dll")]
        static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        static extern uint GetQueueStatus(uint flags);
        [DllImport("kernel32.dll")]
        static extern uint GetCurrentThreadId();

        /// <summary>
        /// Guards every mutable field below, because the hook callbacks run on the UI thread, Watch
        /// runs on a timer thread, and snapshots and draining run on callers' threads.
        /// </summary>
        static readonly object _lock = new object();
        // The delegates are kept in fields so the hooks never call a collected delegate.
        static readonly HookProc _getMessageProc = GetMessageHook;
        static readonly HookProc _sentProc = SentMessageHook;
        /// <summary>
        /// Hook handles; IntPtr.Zero means that hook is not installed.
        /// </summary>
        static IntPtr _getMessageHook, _sentHook;
        static Timer _watchdog;
        static bool _hookSent;

        /// <summary>
        /// Counts per message number: _total holds every retrieved message, _pending those
        /// retrieved while a repaint waited, and _sent the messages sent to the thread.
        /// </summary>
        static readonly Dictionary<uint, int> _total = new Dictionary<uint, int>();
        static readonly Dictionary<uint, int> _pending = new Dictionary<uint, int>();
        static readonly Dictionary<uint, int> _sent = new Dictionary<uint, int>();
        /// <summary>
        /// One sample per served repaint: the milliseconds from the first time QS_PAINT was seen to
        /// the WM_PAINT that followed.
        /// </summary>
        static readonly List<double> _paintWaits = new List<double>();
        static readonly List<Episode> _episodes = new List<Episode>();
        /// <summary>
        /// Episode report lines queued under the lock and emptied by DrainDeferred.
        /// </summary>
        static readonly Queue<string> _deferred = new Queue<string>();
        /// <summary>
        /// Tick timestamps from Now; _pendingSinceMs is zero while no repaint is waiting, so it
        /// doubles as the waiting flag.
        /// </summary>
        static long _startedMs, _lastPumpMs, _lastPaintMs, _pendingSinceMs;
        static long _totalMessages, _totalSent, _totalSentCrossThread;
        /// <summary>
        /// Rate window: _secondCount counts the messages since _secondStartMs, and _lastSecondCount
        /// holds the count of the last finished window.
        /// </summary>
        static long _secondStartMs;
        static int _secondCount, _lastSecondCount;
        static bool _episodesChanged;

        public static event EventHandler EpisodesChanged;

        public static bool IsSupported => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        public static bool IsRunning { get; private set; }
        public static int ThresholdMs { get; set; } = 1000;

        /// <summary>
        /// A 64-bit millisecond tick that does not wrap, so differences between stored timestamps
        /// stay valid.
        /// </summary>
        static long Now => Environment.TickCount64;

        /// <summary>Hooks sent messages too; changing it while running hooks or unhooks at once.</summary>
        public static bool HookSentMessages
        {
            get => _hookSent;
            set
            {
                // The flag is stored even while stopped, and Start reapplies it through this
                // setter.
                _hookSent = value;
                if (!IsRunning)
                    return;
                // Installs or removes the hook only when its state differs, so repeated
                // assignments never install a second hook.
                if (value && _sentHook == IntPtr.Zero)
                    _sentHook = SetWindowsHookExW(WH_CALLWNDPROC, _sentProc, IntPtr.Zero, GetCurrentThreadId());
                else if (!value && _sentHook != IntPtr.Zero)
                {
                    UnhookWindowsHookEx(_sentHook);
                    _sentHook = IntPtr.Zero;
                }
            }
        }

        /// <summary>Must be called on the UI thread: the hooks watch the calling thread.</summary>
        public static bool Start(out string error)
        {
            error = null;
            if (!IsSupported)
            {
                error = "The message pump monitor relies on Win32 message hooks and only runs on Windows.";
                return false;
            }
            if (IsRunning)
                return true;

            // A null module handle with a thread id gives a thread hook: the callback runs in this
            // process for messages of the calling thread only.
            _getMessageHook = SetWindowsHookExW(WH_GETMESSAGE, _getMessageProc, IntPtr.Zero, GetCurrentThreadId());
            if (_getMessageHook == IntPtr.Zero)
            {
                error = "Could not hook the message pump (Win32 error " + Marshal.GetLastWin32Error() + ").";
                return false;
            }

            // Resetting _lastPumpMs to now keeps the first Watch from measuring a gap back to an
            // old or zero tick and opening an episode at once.
            lock (_lock)
                _startedMs = _lastPumpMs = _secondStartMs = Now;
            IsRunning = true;
            // Runs now that IsRunning is true, so the setter's install path applies the stored
            // flag.
            HookSentMessages = _hookSent;
            DispatcherProbe.Start();
            // Watch runs every 100 ms on a thread-pool thread, so an episode opens within about
            // 100 ms of its gap reaching the threshold.
            _watchdog = new Timer(_ => Watch(), null, 100, 100);
            Logger.Add(Level.Info, $"Message pump monitor started, threshold {ThresholdMs} ms.");
            return true;
        }

        public static void Stop()
        {
            if (!IsRunning)
                return;
            IsRunning = false;
            _watchdog?.Dispose();
            _watchdog = null;
            UnhookWindowsHookEx(_getMessageHook);
            _getMessageHook = IntPtr.Zero;
            if (_sentHook != IntPtr.Zero)
                UnhookWindowsHookEx(_sentHook);
            _sentHook = IntPtr.Zero;
            DispatcherProbe.Stop();
            // Open episodes get an end time and the reason, and their reports wait in the queue
            // for the next DrainDeferred.
            lock (_lock)
            {
                foreach (var e in _episodes.Where(e => e.IsOpen))
                    Close(e, "monitor stopped");
            }
            Logger.Add(Level.Info, "Message pump monitor stopped.");
        }

        public static void Reset()
        {
            lock (_lock)
            {
                // Timestamps and a repaint wait in progress are kept. Setting _episodesChanged
                // makes the next DrainDeferred raise EpisodesChanged, so views drop the cleared
                // episodes.
                _total.Clear();
                _pending.Clear();
                _sent.Clear();
                _paintWaits.Clear();
                _episodes.Clear();
                _totalMessages = _totalSent = _totalSentCrossThread = 0;
                _secondCount = _lastSecondCount = 0;
                _episodesChanged = true;
            }
            DispatcherProbe.Reset();
        }

        static IntPtr GetMessageHook(int code, IntPtr wParam, IntPtr lParam)
        {
            // Non-negative codes only, since negative ones must go straight to CallNextHookEx.
            // Only messages removed from the queue count, so a peek followed by a get is tallied
            // once.
            if (code >= 0 && wParam.ToInt64() == PM_REMOVE)
            {
                // MSG starts with the window handle, followed by the message number.
                uint message = (uint)Marshal.ReadInt32(lParam, IntPtr.Size);
                // GetQueueStatus returns the current status bits in the high word and the bits
                // changed since the last call in the low word. Shifting by 16 tests whether a
                // repaint is pending right now.
                bool paintQueued = ((GetQueueStatus(QS_PAINT) >> 16) & QS_PAINT) != 0;
                lock (_lock)
                {
                    long now = Now;
                    _lastPumpMs = now;
                    _totalMessages++;
                    // Worked example: the window started at 10000 and a message arrives at 11200,
                    // so 1200 ms have passed and the count moves to _lastSecondCount. At 12500
                    // instead, the 2500 ms gap means a silent second passed, so the last second
                    // reads 0.
                    if (now - _secondStartMs >= 1000)
                    {
                        _lastSecondCount = now - _secondStartMs < 2000 ? _secondCount : 0;
                        _secondCount = 0;
                        _secondStartMs = now;
                    }
                    _secondCount++;
                    Tally(_total, message);

                    // The wait length is recorded only if a wait had started. Example: pending
                    // since 5000 and WM_PAINT at 5300 adds a 300 ms sample.
                    if (message == WM_PAINT)
                    {
                        if (_pendingSinceMs != 0)
                            _paintWaits.Add(now - _pendingSinceMs);
                        _pendingSinceMs = 0;
                        _pending.Clear();
                        _lastPaintMs = now;
                        foreach (var e in _episodes.Where(e => e.IsOpen && e.Kind == EpisodeKind.PaintStarved))
                            Close(e, "WM_PAINT retrieved");
                    }
                    else
                    {
                        // A wait starts at the first non-paint message retrieved while QS_PAINT is
                        // set. Every message from then until WM_PAINT is tallied in _pending, and
                        // a repaint-starved episode reports those tallies.
                        if (paintQueued && _pendingSinceMs == 0)
                            _pendingSinceMs = now;
                        if (_pendingSinceMs != 0)
                            Tally(_pending, message);
                    }
                }
            }
            // Always passes the message on to the next hook in the chain, whether or not it was
            // counted.
            return CallNextHookEx(IntPtr.Zero, code, wParam, lParam);
        }

        static IntPtr SentMessageHook(int code, IntPtr wParam, IntPtr lParam)
        {
            if (code >= 0)
            {
                // CWPSTRUCT holds lParam, wParam, then the message number; wParam of the hook is zero
                // when another thread sent the message.
                uint message = (uint)Marshal.ReadInt32(lParam, 2 * IntPtr.Size);
                lock (_lock)
                {
                    _totalSent++;
                    if (wParam == IntPtr.Zero)
                        _totalSentCrossThread++;
                    Tally(_sent, message);
                }
            }
            return CallNextHookEx(IntPtr.Zero, code, wParam, lParam);
        }

        /// <summary>
        /// Adds the key with a count of 1 the first time a message number is seen.
        /// </summary>
        static void Tally(Dictionary<uint, int> counts, uint message) =>
            counts[message] = counts.TryGetValue(message, out int n) ? n + 1 : 1;

        /// <summary>Runs on a timer thread: opens and closes episodes against the threshold.</summary>
        static void Watch()
        {
            lock (_lock)
            {
                long now = Now;
                // At most one pump-blocked episode is open at a time, and its start is backdated
                // to the last retrieved message. Example: threshold 1000, last message at 20000
                // and Watch at 21050 open an episode starting at 20000. If a message then arrives
                // at 21400, a later Watch sees a gap under 1000 and closes it.
                var blocked = _episodes.FirstOrDefault(e => e.IsOpen && e.Kind == EpisodeKind.PumpBlocked);
                if (blocked is null && now - _lastPumpMs >= ThresholdMs)
                    Open(EpisodeKind.PumpBlocked, _lastPumpMs, _total);
                else if (blocked is not null && now - _lastPumpMs < ThresholdMs)
                    Close(blocked, "pump resumed");

                // Watch only opens repaint-starved episodes; GetMessageHook closes them when
                // WM_PAINT arrives, and Stop closes any still open.
                if (_pendingSinceMs != 0 && now - _pendingSinceMs >= ThresholdMs && !_episodes.Any(e => e.IsOpen && e.Kind == EpisodeKind.PaintStarved))
                    Open(EpisodeKind.PaintStarved, _pendingSinceMs, _pending);
            }
        }

        static void Open(EpisodeKind kind, long startMs, Dictionary<uint, int> counts)
        {
            // The episode keeps the eight highest counts as they stood when it opened. Its report,
            // queued now, reads as ongoing.
            var episode = new Episode { Kind = kind, StartMs = startMs, Top = Top(counts, 8) };
            _episodes.Add(episode);
            _episodesChanged = true;
            _deferred.Enqueue("GH2MessagePump: " + Describe(episode, Now, _startedMs));
        }

        static void Close(Episode episode, string reason)
        {
            // The end is kept at least one tick after the start, so an episode closed within the
            // tick it began still ends after it starts.
            episode.EndMs = Math.Max(episode.StartMs + 1, Now);
            episode.EndReason = reason;
            _episodesChanged = true;
            _deferred.Enqueue("GH2MessagePump: " + Describe(episode, Now, _startedMs));
        }

        /// <summary>On the UI thread: prints and logs the episode reports the watchdog queued, then raises EpisodesChanged.</summary>
        public static void DrainDeferred()
        {
            string[] lines;
            bool changed;
            lock (_lock)
            {
                // The queue is copied and cleared under the lock, then written out after it.
                // RhinoApp.WriteLine, the logger and event handlers therefore run without holding
                // the lock that the hooks wait on.
                lines = _deferred.ToArray();
                _deferred.Clear();
                changed = _episodesChanged;
                _episodesChanged = false;
            }
            foreach (var line in lines)
            {
                RhinoApp.WriteLine(line);
                Logger.Add(Level.Warning, line);
            }
            if (changed)
                EpisodesChanged?.Invoke(null, EventArgs.Empty);
        }

        static (uint Message, int Count)[] Top(Dictionary<uint, int> counts, int count) =>
            counts.OrderByDescending(kv => kv.Value).Take(count).Select(kv => (kv.Key, kv.Value)).ToArray();

        public static Snapshot TakeSnapshot(int top)
        {
            // The dispatcher figures come from DispatcherProbe and are read before this class's
            // lock is taken.
            var s = new Snapshot
            {
                DispatcherHooked = DispatcherProbe.IsRunning,
                DispatcherError = DispatcherProbe.Error ?? string.Empty,
                DispatcherTotal = DispatcherProbe.TotalPosted,
                DispatcherLastSecond = DispatcherProbe.PostedLastSecond(),
                TopDispatcher = DispatcherProbe.Top(top),
            };
            lock (_lock)
            {
                s.Running = IsRunning;
                s.SentHooked = _sentHook != IntPtr.Zero;
                s.ThresholdMs = ThresholdMs;
                s.NowMs = Now;
                s.StartedMs = _startedMs;
                s.LastPumpMs = _lastPumpMs;
                s.LastPaintMs = _lastPaintMs;
                s.PendingSinceMs = _pendingSinceMs;
                s.ViewportDirty = _pendingSinceMs != 0;
                s.TotalMessages = _totalMessages;
                s.TotalSent = _totalSent;
                s.TotalSentCrossThread = _totalSentCrossThread;
                // The stored rate expires: if 2 s pass from the window start without a new window
                // starting, the snapshot reports 0 instead of a stale count.
                s.RetrievedLastSecond = s.NowMs - _secondStartMs < 2000 ? _lastSecondCount : 0;
                s.TopTotal = Top(_total, top);
                s.TopPending = Top(_pending, top);
                s.TopSent = Top(_sent, top);
                s.PaintWaits = _paintWaits.ToArray();
                s.Episodes = _episodes.ToArray();
            }
            return s;
        }

        /// <summary>One line: when the episode began (seconds since the start), its kind, length and the messages retrieved during it.</summary>
        public static string Describe(Episode episode, long nowMs, long startedMs)
        {
            string kind = episode.Kind == EpisodeKind.PaintStarved ? "repaint starved" : "pump blocked";
            string state = episode.IsOpen ? "ongoing" : episode.EndReason;
            string top = string.Join(", ", episode.Top.Select(t => $"{Win32MessageNames.Get(t.Message)}×{t.Count}"));
            // Example: an episode that began 12500 ms after the start prints "+12.5s". An episode
            // with no tallied messages gets no "; " suffix.
            return $"+{(episode.StartMs - startedMs) / 1000.0:0.0}s {kind} {episode.DurationMs(nowMs)} ms ({state}){(top.Length == 0 ? "" : "; " + top)}";
        }

        public static void WriteReport(Action<string> write)
        {
            // A single snapshot feeds every line, so the totals, lists and episodes all come from
            // the same moment.
            var s = TakeSnapshot(12);
            write($"Message pump monitor {(s.Running ? "on" : "off")}, threshold {s.ThresholdMs} ms.");
            write($"Retrieved {s.TotalMessages} messages ({s.RetrievedLastSecond}/s), sent {s.TotalSent} ({s.TotalSentCrossThread} cross-thread).");
            foreach (var (message, count) in s.TopTotal)
                write($"  {Win32MessageNames.Get(message)}: {count}");
            // Average and Max throw on an empty array, hence the length check.
            if (s.PaintWaits.Length > 0)
                write($"Repaint waits: {s.PaintWaits.Length}, mean {s.PaintWaits.Average():0} ms, longest {s.PaintWaits.Max():0} ms.");
            write($"Episodes: {s.Episodes.Length}.");
            foreach (var episode in s.Episodes)
                write("  " + Describe(episode, s.NowMs, s.StartedMs));
            if (s.DispatcherHooked)
            {
                write($"WPF Dispatcher operations: {s.DispatcherTotal} ({s.DispatcherLastSecond}/s).");
                foreach (var (name, count, ms) in s.TopDispatcher)
                    write($"  {name}: {count} ({ms:0} ms)");
            }
        }
    }
}
