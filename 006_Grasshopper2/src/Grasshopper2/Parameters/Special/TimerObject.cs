using System;
using System.Collections.Generic;
using System.Threading;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Toolbar;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Special
{
    /// <summary>
    /// Special object that recomputes a chosen set of targeted document objects
    /// on a regular, user-specified time interval.
    /// </summary>
    [IoId("00000000-f5cd-4ad4-b894-78beac6fbe39")]
    [Author("ObleDor")]
    public sealed class TimerObject : DocumentObject, IGuidAware
    {
        #region Fields

        private TimeSpan _delay;
        private bool _running;
        private bool _manual;
        private Guid[]? _targetIds;
        private readonly Timer _timer;
        private readonly object _targetLock = new object();
        private DateTime _nextDue = DateTime.MaxValue;

        private const long Milli10 = 10 * TimeSpan.TicksPerMillisecond;
        private const long Milli20 = 20 * TimeSpan.TicksPerMillisecond;
        private const long Milli50 = 50 * TimeSpan.TicksPerMillisecond;
        private const long Milli100 = 100 * TimeSpan.TicksPerMillisecond;
        private const long Milli200 = 200 * TimeSpan.TicksPerMillisecond;
        private const long Milli500 = 500 * TimeSpan.TicksPerMillisecond;
        private const long Second1 = 1 * TimeSpan.TicksPerSecond;
        private const long Second2 = 2 * TimeSpan.TicksPerSecond;
        private const long Second3 = 3 * TimeSpan.TicksPerSecond;
        private const long Second5 = 5 * TimeSpan.TicksPerSecond;
        private const long Second10 = 10 * TimeSpan.TicksPerSecond;
        private const long Second30 = 30 * TimeSpan.TicksPerSecond;
        private const long Minute1 = 1 * TimeSpan.TicksPerMinute;
        private const long Minute2 = 2 * TimeSpan.TicksPerMinute;
        private const long Minute5 = 5 * TimeSpan.TicksPerMinute;
        private const long Minute15 = 15 * TimeSpan.TicksPerMinute;
        private const long Minute30 = 30 * TimeSpan.TicksPerMinute;
        private const long Minute60 = 60 * TimeSpan.TicksPerMinute;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="TimerObject"/>.
        /// </summary>
        public TimerObject( )
          : base(new Nomen("Timer",
                           "Recompute targeted objects using a schedule.",
                           "Params", "Util", 1, Rank.Obscure))
        {
            _delay = TimeSpan.FromSeconds(1);
            DelayText = FormatDelay(_delay);
            // A new timer stays idle until the user enables it; 1 s is the starting delay.
            _running = false; // default OFF: a new timer does nothing until the user enables it
            _timer = new Timer(Tick);
            DocumentChanged += DocumentChangedHandler;
        }

        protected override IAttributes? CreateAttributes( )
        {
            return new TimerAttributes(this);
        }

        /// <summary>
        /// Deserializes a <see cref="TimerObject"/>.
        /// </summary>
        /// <param name="reader">The reader to use for deserialization.</param>
        public TimerObject(IReader reader)
          : base(reader)
        {
            // The timer is created unarmed here. Firing only begins once the object joins a
            // document and DocumentChangedHandler finds it armable.
            _timer = new Timer(Tick);
            DocumentChanged += DocumentChangedHandler;

            // Read The running flag
            _running = reader.Boolean("Running");

            // Read the delay
            _delay = reader.TimeSpan("Delay");

            // Read the manual flag (optional: defaults to scheduled)
            if (reader.HasItem("Manual"))
                _manual = reader.Boolean("Manual");

            DelayText = FormatDelay(_delay);

            // Read the target ids
            if (reader.HasItem("Targets"))
                _targetIds = reader.GuidArray("Targets") ?? Array.Empty<Guid>();
        }

        /// <summary>
        /// Serializes this TimerObject to the specified <paramref name="writer"/>.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);

            // Write the delay.
            writer.TimeSpan("Delay", Delay);

            // Write the running flag
            writer.Boolean("Running", Running);

            // Write the manual flag (only when set)
            if (Manual)
                writer.Boolean("Manual", true);

            // Write the target ids.
            writer.GuidArray("Targets", TargetIds);
        }

        #endregion

        #region Properties

        /// <inheritdoc/>
        public override IObjectConnectivity Connectivity => new ObjectConnectivity(InstanceId);

        /// <summary>
        /// Gets and sets the time delay between each solution.
        /// </summary>
        public TimeSpan Delay
        {
            get => _delay;
            set
            {
                // The delay is clamped to the 10 ms to 60 min range the UI offers. Example: 5 ms
                // becomes 10 ms, and 2 hours becomes 60 minutes.
                value = TimeSpan.FromTicks(value.Ticks.Clip(Milli10, Minute60));
                // Comparison happens after clamping, so setting an out-of-range value that clamps
                // to the current delay changes nothing and does not re-arm.
                if (value != _delay)
                {
                    _delay = value;
                    DelayText = FormatDelay(value);
                    if (Armable( ))
                        Schedule( );                     // re-arm so the new delay takes effect
                }
            }
        }

        /// <summary>
        /// Returns the given <paramref name="delay"/> as a concise string.
        /// </summary>
        /// <param name="delay">The delay.</param>
        /// <returns>The converted string.</returns>
        public static string FormatDelay(TimeSpan delay)
        {
            // Zero or negative delays show as "----". The clamped Delay setter never produces
            // them, but FormatDelay is public and accepts any value.
            if (delay.Ticks <= 0)
                return "----";
            var sec = delay.TotalSeconds;
            // Example: 250 ms gives "250ms". Only the millisecond component is shown below one
            // second.
            if (sec < 1)
                return delay.Milliseconds + "ms";
            if (sec < 60)
                return sec.IsInteger32( ) ? (sec == 1 ? "1 second" : (int)sec + " seconds") : string.Format("{0:0.0} seconds", sec);
            var min = delay.TotalMinutes;
            if (min < 60)
                return min.IsInteger32( ) ? (min == 1 ? "1 minute" : (int)min + " minutes") : $"{delay.Minutes}:{delay.Seconds}";
            var h = delay.TotalHours;
            if (h < 24)
                return h.IsInteger32( ) ? (h == 1 ? "1 hour" : (int)h + " hours") : $"{delay.Hours}:{delay.Minutes}:{delay.Seconds}";
            return delay.ToString( );
        }

        /// <summary>
        /// Gets the <see cref="Delay"/> in a simplified format.
        /// </summary>
        public string DelayText { get; private set; }

        /// <summary>
        /// Gets the text that should be displayed in the Attributes area without
        /// modifying <see cref="DelayText"/>.
        /// </summary>
        public string DelayDisplayText => Manual ? "Manual" : DelayText;

        /// <summary>
        /// Gets whether the timer is currently running. The value can also be set, which is
        /// used by special undo records.
        /// </summary>
        public bool Running
        {
            get => _running;
            set
            {
                // Only a real change re-arms, so setting the same value does not restart the
                // current period.
                if (value != _running)
                {
                    _running = value;
                    if (Armable( ))
                        Schedule( );
                    else
                        HaltTimer( );
                }
            }
        }

        /// <summary>
        /// Gets and sets whether the timer operates in manual mode. In manual mode the
        /// timer never runs on its own; targets are only expired and solved when
        /// <see cref="TriggerOnce"/> is called.
        /// Saved as the optional "Manual" item, defaulting to scheduled.
        /// </summary>
        public bool Manual
        {
            get => _manual;
            set
            {
                if (value != _manual)
                {
                    _manual = value;
                    // Entering manual mode always halts the timer, even while Running stays true.
                    // Leaving manual mode re-arms only if the timer is otherwise armable.
                    if (value)
                        HaltTimer( );
                    else if (Armable( ))
                        Schedule( );
                }
            }
        }

        /// <summary>
        /// Gets the number of targets in this <see cref="TimerObject"/>.
        /// </summary>
        public int TargetCount => TargetIds.Length;

        /// <summary>
        /// Gets all the target ids.
        /// </summary>
        public Guid[] TargetIds => _targetIds ?? Array.Empty<Guid>();

        /// <summary>
        /// Gets whether the given id is one of the targets of this timer.
        /// </summary>
        /// <param name="id">The id to search for.</param>
        public bool IsTarget(Guid id)
        {
            var comp = TargetIds;
            for (int i = 0; i < comp.Length; i++)
            {
                if (comp[i] == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets all targets that live in the same document as this <see cref="TimerObject"/>.
        /// Unknown target ids are ignored.
        /// </summary>
        public IEnumerable<IDocumentObject> Targets
        {
            get
            {
                // The id array is read once, so targets added or removed during enumeration do not
                // affect this pass.
                var ids = TargetIds;
                var doc = Document;
                if (doc is null)
                    yield break;

                for (int i = 0; i < ids.Length; i++)
                {
                    var target = doc.Objects.Find(ids[i]);
                    if (target is not null)
                        yield return target;
                }
            }
        }

        #endregion


        /// <inheritdoc/>
        void IGuidAware.ApplyIdMap(Dictionary<Guid, Guid> map)
        {
            // The ids are rewritten in place in the array TargetIds returns. When _targetIds is
            // null this is an empty array and nothing changes.
            var ids = TargetIds;
            for (int i = 0; i < ids.Length; i++)
            {
                if (map.TryGetValue(ids[i], out var mapped))
                    ids[i] = mapped;
            }
            _targetIds = ids;
        }

        #region Methods

        /// <summary>
        /// Adds a target to this timer object.
        /// </summary>
        /// <param name="id">The new target id.</param>
        /// <returns>False if the id is this object itself or already a target.</returns>
        public bool AddTarget(Guid id)
        {
            // A timer may not target itself.
            if (id == InstanceId)
                return false;

            // The duplicate check and the append share one lock, so two concurrent adds of the
            // same id cannot both succeed.
            lock (_targetLock)
            {
                if (TargetIds.FirstIndexOf(id) >= 0)
                    return false;
                _targetIds = TargetIds.Append(id);
                Attributes?.InvalidateLayout( );
            }
            return true;
        }

        /// <summary>
        /// Removes an existing target from this component.
        /// </summary>
        /// <param name="id">The target identifier.</param>
        public bool RemoveTarget(Guid id)
        {
            lock (_targetLock)
            {
                int index = TargetIds.FirstIndexOf(id);
                if (index < 0)
                    return false;
                _targetIds = TargetIds.RemoveAt(index);
                Attributes?.InvalidateLayout( );
            }
            return true;
        }

        /// <summary>
        /// Adds an undo record for the current target list.
        /// </summary>
        /// <param name="verb">The action verb.</param>
        internal void AddTargetUndoRecord(string verb = "Change")
        {
            AddUndoRecord(new Undo.VerbNoun(verb, "Targets"),
                          new TimerTargetAction(this));
        }

        #region Input Panel

        /// <inheritdoc/>
        public override void AppendToInputPanel(UI.InputPanel.InputPanel panel)
        {
            AppendUserNameInput(panel);
            AppendModeInput(panel);
            AppendDelaysInput(panel);
        }


        // Adds a category with Scheduled / Manual radio toggles to switch the timer's mode.
        private void AppendModeInput(UI.InputPanel.InputPanel panel)
        {
            using var cat = panel.BeginCategory("Mode");

            var bar    = panel.AddBar(true);
            var sched  = new Nomen("Scheduled",
                                   "Targets are recomputed automatically at the configured interval.",
                                   "Mode",
                                   "Timer");
            var manual = new Nomen("Manual",
                                   "Targets are only recomputed when manually triggered.",
                                   "Mode",
                                   "Timer");

            var scheduled = bar.AddRadioToggle(AbstractIcon.FromName("Clock"), sched, !Manual,
                                               state => { if (state) Mode_Changed(false); });
            var manually  = bar.AddRadioToggle(AbstractIcon.FromName("Manual"), manual, Manual,
                                               state => { if (state) Mode_Changed(true); });

            scheduled.OnColour = Eto.Drawing.OpenColor.Teal7;
            manually.OnColour  = Eto.Drawing.OpenColor.Cyan7;
            scheduled.Style = manually.Style = IconTextStyle.Both;
        }

        // Creates three bars of radio toggles, one for each range of delays.
        private void AppendDelaysInput(UI.InputPanel.InputPanel panel)
        {
            using var cat = panel.BeginCategory("Schedule");

            var barMil = panel.AddBar(true);
            var barSec = panel.AddBar(true);
            var barMin = panel.AddBar(true);

            barMil.AddRadioToggle(null, new Nomen("10", "Set a ten millisecond refresh schedule.", "Milliseconds", "Delay"), Delay.Ticks == Milli10,   state => { if (state) DelayChange(Milli10);  return; });
            barMil.AddRadioToggle(null, new Nomen("20", "Set a twenty millisecond refresh schedule.", "Milliseconds", "Delay"), Delay.Ticks == Milli20,   state => { if (state) DelayChange(Milli20);  return; });
            barMil.AddRadioToggle(null, new Nomen("50", "Set a fifty millisecond refresh schedule.", "Milliseconds", "Delay"), Delay.Ticks == Milli50,   state => { if (state) DelayChange(Milli50);  return; });
            barMil.AddRadioToggle(null, new Nomen("100", "Set a one hundred millisecond refresh schedule.", "Milliseconds", "Delay"), Delay.Ticks == Milli100,   state => { if (state) DelayChange(Milli100);  return; });
            barMil.AddRadioToggle(null, new Nomen("200", "Set a two hundred millisecond refresh schedule.", "Milliseconds", "Delay"), Delay.Ticks == Milli200,    state => { if (state) DelayChange(Milli200);  return; });
            barMil.AddRadioToggle(null, new Nomen("500", "Set a half second refresh schedule.", "Milliseconds", "Delay"), Delay.Ticks == Milli500,    state => { if (state) DelayChange(Milli500);  return; });

            barSec.AddRadioToggle(null, new Nomen("1", "Set a one second refresh schedule.", "Seconds", "Delay"), Delay.Ticks == Second1,    state => { if (state) DelayChange(Second1);   return; });
            barSec.AddRadioToggle(null, new Nomen("2", "Set a two second refresh schedule.", "Seconds", "Delay"), Delay.Ticks == Second2,   state => { if (state) DelayChange(Second2);   return; });
            barSec.AddRadioToggle(null, new Nomen("3", "Set a three second refresh schedule.", "Seconds", "Delay"), Delay.Ticks == Second3,   state => { if (state) DelayChange(Second3);   return; });
            barSec.AddRadioToggle(null, new Nomen("5", "Set a five second refresh schedule.", "Seconds", "Delay"), Delay.Ticks == Second5,   state => { if (state) DelayChange(Second5);   return; });
            barSec.AddRadioToggle(null, new Nomen("10", "Set a ten second refresh schedule.", "Seconds", "Delay"), Delay.Ticks == Second10,  state => { if (state) DelayChange(Second10);  return; });
            barSec.AddRadioToggle(null, new Nomen("30", "Set a thirty second refresh schedule.", "Seconds", "Delay"), Delay.Ticks == Second30,  state => { if (state) DelayChange(Second30);  return; });

            barMin.AddRadioToggle(null, new Nomen("1", "Set a 1 minute refresh schedule.", "Minutes", "Delay"), Delay.Ticks == Minute1,   state => { if (state) DelayChange(Minute1);  return; });
            barMin.AddRadioToggle(null, new Nomen("2", "Set a 2 minute refresh schedule.", "Minutes", "Delay"), Delay.Ticks == Minute2,  state => { if (state) DelayChange(Minute2);  return; });
            barMin.AddRadioToggle(null, new Nomen("5", "Set a 5 minute refresh schedule.", "Minutes", "Delay"), Delay.Ticks == Minute5,  state => { if (state) DelayChange(Minute5);  return; });
            barMin.AddRadioToggle(null, new Nomen("15", "Set a quarter hour refresh schedule.", "Minutes", "Delay"), Delay.Ticks == Minute15, state => { if (state) DelayChange(Minute15); return; });
            barMin.AddRadioToggle(null, new Nomen("30", "Set a half hour refresh schedule.", "Minutes", "Delay"), Delay.Ticks == Minute30, state => { if (state) DelayChange(Minute30); return; });
            barMin.AddRadioToggle(null, new Nomen("60", "Set a one hour refresh schedule.", "Minutes", "Delay"), Delay.Ticks == Minute60, state => { if (state) DelayChange(Minute60); return; });

            int ith = 0;
            // Off colours step through shades 0 to 5 of each family in toggle order, while the on
            // colour is always shade 9.
            foreach (RadioToggle toggle in barMil.Elements)
            {
                toggle.OffColour = Eto.Drawing.OpenColor.Create(Eto.Drawing.OpenColor.Family.Pink, ith++);
                toggle.OnColour = Eto.Drawing.OpenColor.Create(Eto.Drawing.OpenColor.Family.Pink, 9);
            }
            ith = 0;
            foreach (RadioToggle toggle in barSec.Elements)
            {
                toggle.OffColour = Eto.Drawing.OpenColor.Create(Eto.Drawing.OpenColor.Family.Teal, ith++);
                toggle.OnColour = Eto.Drawing.OpenColor.Create(Eto.Drawing.OpenColor.Family.Teal, 9);
            }
            ith = 0;
            foreach (RadioToggle toggle in barMin.Elements)
            {
                toggle.OffColour = Eto.Drawing.OpenColor.Create(Eto.Drawing.OpenColor.Family.Yellow, ith++);
                toggle.OnColour = Eto.Drawing.OpenColor.Create(Eto.Drawing.OpenColor.Family.Yellow, 9);
            }


            // Associating the bars makes all eighteen delay toggles act as one radio group, so
            // only one delay is selected across the three bars.
            barMil.Bundle.Associate(barSec);
            barMil.Bundle.Associate(barMin);
        }

        #endregion

        #endregion


        #region DocumentObject

        /// <inheritdoc/>
        public override void Expire(){}

        /// <inheritdoc/>
        public override SolutionData Compute(Solution solution, CallStack stack)
        {
            // The timer produces no data; its effect is purely to expire and solve other objects.
            return SolutionData.Empty(solution.Id);
        }

        /// <inheritdoc/>
        public override ObjectSolutionState State => ObjectSolutionState.Irrelevant;

        #endregion

        #region Scheduling

        // Tracks the document so the timer arms when added to a live document (and stops
        // the rearm loop when removed).
        private void DocumentChangedHandler(object sender, ObjectDocumentEventArgs e)
        {
            // The handler is detached from the old document before it is attached to the new one,
            // so a timer moved between documents listens to only one solution.
            if (e.OldDocument is not null)
                e.OldDocument.Solution.SolutionStopped -= SolutionStoppedHandler;
            if (e.NewDocument is not null)
            {
                e.NewDocument.Solution.SolutionStopped += SolutionStoppedHandler;
                if (Armable( ))
                    Schedule( );
            }
            else
                HaltTimer( );
        }

        // When the document's solution completes, re-arm the timer using the saved due time.
        // This catches the case where the timer backed off while a solution was running,
        // so the timer doesn't die once that solution has finished.
        private void SolutionStoppedHandler(object? sender, SolutionEventArgs e)
        {
            // This re-arms with the saved due time only, and never calls Schedule. Otherwise every
            // solution in the document, including ones this timer did not start, would push the
            // next beat a full delay later.
            if (Armable()) ArmTimer();
        }

        // Timer callback: runs on a thread-pool thread, never on the Rhino UI thread, so
        // we never block the UI. If a solution is running we retry shortly; otherwise we
        // schedule the next solution after Delay and expire and solve the targets.
        private void Tick(object? state)
        {
            if (!Armable( ))
                return;

            var doc = Document;
            if (doc is null)
                return;

            // Never stack overlapping solutions: if the previous solution is still
            // running, do not queue the next one. Just back off and try again shortly.
            if (doc.Solution.State.CurrentlyRunning is not null)
            {
                // The retry keeps polling every 10 ms while the solution runs, so a tick is never
                // lost even if the stopped event is missed.
                RetryShortly( );
                return;
            }

            // Schedule next solution an exact Delay after this solve.
            Schedule( );

            // Trigger the solution.
            TriggerOnce();
        }

        /// <summary>
        /// Invalidates and solves all targets, unless a solution is already running.
        /// This has no effect on the <see cref="Running"/> property.
        /// </summary>
        internal void TriggerOnce( )
        {
            var doc = Document;
            if (doc is null)
                return;

            // Don't fire AT a solution that's already in flight (prevents rapid restarts/churn).
            if (doc.Solution.State.CurrentlyRunning is not null)
                return;

            // Targets skips ids not found in the document, so num counts only live targets. No
            // solution is started when none resolve.
            int num = 0;
            foreach (var target in Targets)
            {
                num++;
                target.Expire( );
            }
            // The display is refreshed even when there are no targets, so the object's appearance
            // stays current after a manual trigger.
            OnDisplayChanged( );
            if (num > 0)
                doc.Solution.Start(SolutionMode.Regular);     // non-blocking: just kicks off the solution
        }

        // Arm only when the timer should actually do work right now.
        private bool Armable() => _running && !_manual && Document is not null;

        // Save a future due time and (re)arm; this is the ONLY place we set _nextDue.
        // Never call this for a retry — use RetryShortly so _nextDue isn't pushed out
        // forever (that would freeze the timer until an external event rearms it).
        private void Schedule()
        {
            // Every scheduled beat is measured from now. Example: with a 500 ms delay and a tick
            // at 12:00:00.000, the next due time is 12:00:00.500, however long the solve takes.
            _nextDue = DateTime.UtcNow + _delay;
            ArmTimer();
        }

        // Arm the timer one-shot using the SAVED future due time. Self-correcting and never
        // clobbers _nextDue: it clamps a missed/overdue due time to fire immediately, and
        // clamps a huge/corrupt time back into the valid range.
        private void ArmTimer()
        {
            // This re-arms from the saved due time instead of restarting a full delay. A solve
            // that finished late therefore fires at once rather than drifting a whole period.
            var wait = _nextDue - DateTime.UtcNow;
            if (wait < TimeSpan.Zero)
                wait = TimeSpan.Zero;        // overdue/clock change -> fire now
            // Capping at one delay means a due time far in the future, for example after the
            // system clock moved backwards, still fires within one period. Example: with a 2 s
            // delay and a due time 10 minutes away, the timer waits 2 s.
            if (wait > _delay)
                wait = _delay;               // never sleep past the configured delay
            // One-shot: the period is infinite, so each firing must be re-armed explicitly by
            // Schedule, RetryShortly or the SolutionStopped handler.
            _timer.Change(wait, Timeout.InfiniteTimeSpan);
        }

        // The solution is still running when the delay elapses: check back shortly WITHOUT
        // touching the saved due time, so the next solve stays on its original beat.
        private void RetryShortly()
        {
            // _nextDue stays untouched here. When the blocking solution stops,
            // SolutionStoppedHandler re-arms against the original due time, which is then overdue
            // and fires immediately.
            _timer.Change(TimeSpan.FromMilliseconds(10), Timeout.InfiniteTimeSpan);
        }

        // Disable / abort: stop firing until the timer is armed again.
        private void HaltTimer()
        {
            _timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }
        #endregion

        #region Toggles

        /// <summary>
        /// Sets the mode of the timer, if different from the current value.
        /// </summary>
        /// <param name="manual">The new state (<c>true</c> for manual mode, <c>false</c> for scheduled).</param>
        private void Mode_Changed(bool manual)
        {
            if (Manual != manual)
            {
                // The undo record is added before the change so that it captures the old Manual
                // value.
                AddUndoRecord(new Undo.VerbNoun("Timer", "Mode"),
                              new Undo.Actions.PropertyAction(this, nameof(Manual), Undo.Effects.ExpireSolution, true));
                Manual = manual;

                Attributes.InvalidateLayout( );
                OnLayoutChanged( );
            }
        }

        /// <summary>
        /// Sets the delay to the given number of ticks, if different from the current value.
        /// </summary>
        /// <param name="ticks">The new delay in ticks.</param>
        private void DelayChange(long ticks)
        {
            var newDelay = new TimeSpan(ticks);
            if (Delay != newDelay)
            {
                Delay = newDelay;

                Attributes.InvalidateLayout( );
                OnLayoutChanged( );
            }
        }
        #endregion
        #region Undo Records

        /// <summary>
        /// Represents an undo/redo process that can replace the objects targeted by a <see cref="TimerObject"/>.
        /// </summary>
        [IoId("00000000-2ce2-45b8-a4de-8e9f1eb592eb")]
        public sealed class TimerTargetAction : Undo.Actions.ObjectAction<TimerObject>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TimerTargetAction"/>.
            /// </summary>
            public TimerTargetAction(TimerObject owner)
              : base(owner.InstanceId, Undo.Effects.ExpireLayout)
            {
                // The undo record keeps the target array as it is at the moment the record is
                // created.
                Targets = owner.TargetIds;
            }

            /// <summary>
            /// Deserializes a <see cref="TimerTargetAction"/>.
            /// </summary>
            /// <param name="reader">The reader to use for deserialization.</param>
            public TimerTargetAction(IReader reader)
              : base(reader)
            {
                Targets = reader.GuidArray("Targets");
            }

            /// <inheritdoc/>
            public override void Store(IWriter writer)
            {
                base.Store(writer);
                writer.GuidArray("Targets", Targets ?? Array.Empty<Guid>());
            }

            /// <summary>
            /// Gets or sets the serialized array of target ids.
            /// </summary>
            public Guid[] Targets { get; set; }

            /// <inheritdoc/>
            protected override void PerformUndoInternalT(Doc.Document doc, TimerObject obj)
            {
                // Swap so the second call will undo. This preserves the original target order.

                var oldTargets = obj.TargetIds;
                // Undo swaps the stored and current arrays, so applying the same swap again
                // restores the other state. That is why redo simply calls undo.
                obj._targetIds = Targets;
                Targets = oldTargets;
            }

            /// <inheritdoc/>
            protected override void PerformRedoInternalT(Doc.Document doc, TimerObject obj)
            {
                PerformUndoInternalT(doc, obj);
            }
        }

        #endregion
    }
}
