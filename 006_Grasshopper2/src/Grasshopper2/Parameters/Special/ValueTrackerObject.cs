/*
 * Records each incoming number as a timestamped sample in a per-stream track, and passes the input
 * tree through with simplified paths. Process flattens the tree and hands the numbers to Record.
 * Record appends them by position when their count matches the existing tracks, and otherwise
 * calls Reconcile to rematch values to tracks by closeness. Both paths then prune samples older
 * than the period. Record, ClearSamples and Snapshot share the tracks under one lock. Display
 * settings live in CustomValues, and each setter that changes a value adds an undo record before
 * writing.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using System;
using System.Collections.Generic;
using System.Globalization;
using Eto.Drawing;
using IEtoColour = Eto.Drawing.Color;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parsing;

namespace Grasshopper2.Parameters.Special {
    [IoId("00000000-8f37-4e52-a1c0-7e3b5f0a9d84")]
    [Author("DrateNia")]
    public sealed class ValueTrackerObject : Component {
        /// <summary>
        /// Lower bound for the history length. Both PeriodSeconds and SetPeriod clamp to it, so a
        /// stored or typed 0.2 becomes 1 second.
        /// </summary>
        public const double MinimumPeriod = 1.0;

        /// <summary>
        /// CustomValues keys for the persisted settings. Each property below supplies its own
        /// default when its key is absent.
        /// </summary>
        private const string KeyPeriod = "Period";
        private const string KeyDomainAuto = "DomainAuto";
        private const string KeyDomainMin = "DomainMin";
        private const string KeyDomainMax = "DomainMax";
        private const string KeyLockY = "LockY";
        private const string KeyShowMarker = "ShowMarker";
        private const string KeyShowValues = "ShowValues";
        private const string KeyShowGradient = "ShowGradient";
        /// <summary>
        /// Key pattern given to the undo records of SetDomain and SetDomainAuto. Its prefix is
        /// shared by the auto flag and both bound keys.
        /// </summary>
        private const string KeyDomainAll = "Domain*";

        /// <summary>
        /// Set while an Enter or Escape handler rewrites its text field. The TextChanged handler
        /// then ignores that write instead of feeding it back into a setter.
        /// </summary>
        bool _syncingPeriod;
        bool _syncingDomain;
        /// <summary>
        /// Guards _tracks and the point lists inside it. Reconcile and PruneNoLock run only from
        /// Record, inside this lock.
        /// </summary>
        readonly object _sync = new object();
        /// <summary>
        /// One track per position in the flattened input. Reconcile and ClearSamples replace the
        /// whole list rather than editing it.
        /// </summary>
        List<Track> _tracks = new List<Track>();

        public ValueTrackerObject()
          : base(new Nomen("Value Tracker", "Track and display changes to one or more numbers over time.", "Params", "Util", 1, Rank.Obscure)) { }

        public ValueTrackerObject(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs) {
            inputs.AddNumber("Numbers", "Nm", "The value or values to track over time. All branches are flattened into the tracked streams.",
                Access.Tree, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs) {
            outputs.AddNumber("Numbers", "Nm", "The tracked values, passed straight through (tree structure preserved).", Access.Tree);
        }

        protected override IAttributes CreateAttributes() { return new ValueTrackerAttributes(this); }

        /// <summary>
        /// The stored value is clamped on every read and defaults to 10 seconds.
        /// </summary>
        public double PeriodSeconds { get { return Math.Max(MinimumPeriod, CustomValues.Get(KeyPeriod, 10.0)); } }
        public bool AutoDomain { get { return CustomValues.Get(KeyDomainAuto, true); } }
        public double DomainMinimum { get { return CustomValues.Get(KeyDomainMin, 0.0); } }
        public double DomainMaximum { get { return CustomValues.Get(KeyDomainMax, 1.0); } }
        public bool LockY { get { return CustomValues.Get(KeyLockY, false); } }
        public bool ShowTimeMarker { get { return CustomValues.Get(KeyShowMarker, true); } }
        public bool ShowValues { get { return CustomValues.Get(KeyShowValues, true); } }
        public bool ShowGradientFill { get { return CustomValues.Get(KeyShowGradient, true); } }
        public IEtoColour GraphColour { get { return OpenColor.Blue8; } }

        /// <summary>
        /// Clamping happens before the comparison, so a request for 0.3 while the period is already
        /// 1 is a no-op with no undo record.
        /// </summary>
        public void SetPeriod(double seconds) {
            seconds = Math.Max(MinimumPeriod, seconds);
            if (seconds == PeriodSeconds) return;
            RecordUndo("Adjust", KeyPeriod, KeyPeriod);
            CustomValues.Set(KeyPeriod, seconds);
            ExpireDisplay();
        }

        public void SetDomain(double min, double max) {
            // Reversed bounds are swapped, so (5, 2) is stored as 2 to 5.
            if (max < min) { var t = max; max = min; min = t; }
            // Only a manual range with identical bounds is skipped. While auto-fit is on, even the
            // currently stored numbers switch the range to manual.
            if (!AutoDomain && min == DomainMinimum && max == DomainMaximum) return;
            RecordUndo("Set", "Value Range", KeyDomainAll);
            CustomValues.Set(KeyDomainAuto, false);
            CustomValues.Set(KeyDomainMin, min);
            CustomValues.Set(KeyDomainMax, max);
            ExpireDisplay();
        }

        public void SetDomainAuto() {
            if (AutoDomain) return;
            RecordUndo("Auto-fit", "Value Range", KeyDomainAll);
            CustomValues.Set(KeyDomainAuto, true);
            ExpireDisplay();
        }

        /// <summary>
        /// Unlike the other setters, this one does not call ExpireDisplay.
        /// </summary>
        public void SetLockY(bool locked) {
            if (locked == LockY) return;
            RecordUndo(locked ? "Lock" : "Unlock", "Value Range", KeyLockY);
            CustomValues.Set(KeyLockY, locked);
        }

        public void SetShowTimeMarker(bool on) { SetFlag(KeyShowMarker, on, ShowTimeMarker, "Time Marker"); }
        public void SetShowValues(bool on) { SetFlag(KeyShowValues, on, ShowValues, "Value Labels"); }
        public void SetShowGradientFill(bool on) { SetFlag(KeyShowGradient, on, ShowGradientFill, "Gradient Fill"); }

        /// <summary>
        /// Shared by the three display toggles. The caller passes the property's current value so
        /// an unchanged flag adds no undo record.
        /// </summary>
        void SetFlag(string key, bool on, bool current, string noun) {
            if (on == current) return;
            RecordUndo("Toggle", noun, key);
            CustomValues.Set(key, on);
            ExpireDisplay();
        }

        /// <summary>
        /// Labels the record with a verb and noun such as Toggle Gradient Fill. It wraps the key
        /// pattern in a CustomValueAction carrying Effects.InvalidateLayout.
        /// </summary>
        void RecordUndo(string verb, string noun, string keyPattern) {
            AddUndoRecord(new VerbNoun(verb, noun), new CustomValueAction(this, keyPattern, Effects.InvalidateLayout));
        }

        public override void AppendToInputPanel(InputPanel panel) {
            AppendUserNameInput(panel);
            AppendStateInput(panel, true, false);
            AppendDisplayInput(panel);
            AppendPeriodInput(panel);
            AppendDomainInput(panel);
        }

        void AppendDisplayInput(InputPanel panel) {
            var marker = new RadioToggle(null, new Nomen("Time Marker", "Show the red time line and its scrolling time label."),
                ShowTimeMarker, SetShowTimeMarker);
            var values = new RadioToggle(null, new Nomen("Axis Values", "Label the values along the Y-axis."),
                ShowValues, SetShowValues);
            var gradient = new RadioToggle(null, new Nomen("Gradient Fill", "Fill the area under each trace with a fading gradient."),
                ShowGradientFill, SetShowGradientFill);
            using (panel.BeginCategory("Display")) {
              panel.AddBar(false, marker);
              panel.AddBar(false, values);
              panel.AddBar(false, gradient);
            }
        }

        void AppendPeriodInput(InputPanel panel) {
            var field = new TextField(null, new Nomen(KeyPeriod, "Seconds of history shown across the width of the graph. Duration is limited to at least one second."),
                PeriodSeconds.ToString("0.###", CultureInfo.InvariantCulture)) {
                Placeholder = "??",
                Suffix = " seconds",
                Validator = IsNumber,
            };
            // Every parseable edit applies at once. SetPeriod's equality check stops repeated
            // values from adding undo records.
            field.TextChanged += (sender, s) => {
                if (_syncingPeriod) return;
                double seconds;
                if (TryParseSeconds(s, out seconds)) SetPeriod(seconds);
            };
            // Rewrites the field with the stored, clamped period, so a typed 0.5 shows as 1. The
            // flag suppresses the resulting TextChanged, and finally clears it even if SetText
            // throws.
            field.EnterPressed = () => { _syncingPeriod = true; try { field.SetText(PeriodSeconds.ToString("0.###", CultureInfo.InvariantCulture)); } finally { _syncingPeriod = false; } };
            field.EscapePressed = () => { _syncingPeriod = true; try { field.SetText(PeriodSeconds.ToString("0.###", CultureInfo.InvariantCulture)); } finally { _syncingPeriod = false; } };
            using (panel.BeginCategory("X Duration")) {
                panel.AddBar(false, field);
            }
        }

        void AppendDomainInput(InputPanel panel) {
            var field = new TextField(null, new Nomen("Y-Domain", "Displayed numeric range. Leave blank to auto-fit the data,\nor type an interval in the form $<min> to <max>$."),
                AutoDomain ? string.Empty : FormatInterval(DomainMinimum, DomainMaximum)) {
                Placeholder = "automatic",
                Validator = IsValidDomain,
            };
            // Blank text or "auto" restores auto-fit. Any other text is trimmed and must parse as
            // an interval before SetDomain is called.
            field.TextChanged += (sender, s) => {
                if (_syncingDomain) return;
                if (IsAuto(s)) { SetDomainAuto(); return; }
                double min, max;
                if (TryParseInterval(s.Trim(), out min, out max)) SetDomain(min, max);
            };
            // Shows an empty field in auto mode; otherwise it shows the stored bounds as "min to
            // max".
            field.EnterPressed = () => { _syncingDomain = true; try { field.SetText(AutoDomain ? string.Empty : FormatInterval(DomainMinimum, DomainMaximum)); } finally { _syncingDomain = false; } };
            field.EscapePressed = () => { _syncingDomain = true; try { field.SetText(AutoDomain ? string.Empty : FormatInterval(DomainMinimum, DomainMaximum)); } finally { _syncingDomain = false; } };

            var lockToggle = new RadioToggle(null, new Nomen("Lock", "Lock the value range. This disables mouse driven Y-axis label rescaling."),
                LockY, SetLockY);
            lockToggle.SetSizeLimits(50, 50);
            using (panel.BeginCategory("Y Domain")) {
                panel.AddBar(false, field, Spacer.Default(), lockToggle);
            }
        }

        /// <summary>
        /// Validator for the period field. It accepts any parseable number and leaves the
        /// one-second limit to SetPeriod.
        /// </summary>
        static bool IsNumber(string s) {
            double value;
            return TryParseSeconds(s, out value);
        }

        /// <summary>
        /// seconds stays 0 on failure. On success it holds whatever Interpret.Number reads using
        /// the default fragmentation.
        /// </summary>
        static bool TryParseSeconds(string s, out double seconds) {
            seconds = 0.0;
            var result = Interpret.Number(Fragments.Create(s, Fragmentation.Default));
            if (!result.Success) return false;
            seconds = result.Value;
            return true;
        }

        /// <summary>
        /// Null, whitespace-only text and any casing of "auto" all count as automatic.
        /// </summary>
        static bool IsAuto(string s) {
            s = (s ?? string.Empty).Trim();
            return s.Length == 0 || s.Equals("auto", StringComparison.OrdinalIgnoreCase);
        }

        static bool IsValidDomain(string s) {
            double min, max;
            return IsAuto(s) || TryParseInterval(s.Trim(), out min, out max);
        }

        /// <summary>
        /// On failure min and max stay 0 and 1, matching the defaults of DomainMinimum and
        /// DomainMaximum. T0 and T1 are copied unordered; SetDomain sorts them.
        /// </summary>
        static bool TryParseInterval(string s, out double min, out double max) {
            min = 0.0; max = 1.0;
            var result = Interpret.Interval(Fragments.Create(s, Fragmentation.Intervals));
            if (!result.Success) return false;
            min = result.Value.T0;
            max = result.Value.T1;
            return true;
        }

        /// <summary>
        /// Uses the invariant culture with at most three decimals, so 0.12345 and 2 give "0.123 to
        /// 2".
        /// </summary>
        static string FormatInterval(double min, double max) {
            string low = min.ToString("0.###", CultureInfo.InvariantCulture);
            string high = max.ToString("0.###", CultureInfo.InvariantCulture);
            return low + " to " + high;
        }

        /// <summary>
        /// All values of one call share a single UTC tick stamp. When the count equals the track
        /// count, value i goes to track i with no matching. Only a change in count triggers
        /// Reconcile.
        /// </summary>
        void Record(double[] values) {
            long now = DateTime.UtcNow.Ticks;
            lock (_sync) {
                if (values.Length == _tracks.Count) {
                    for (int i = 0; i < values.Length; i++) _tracks[i].Add(now, values[i], i);
                } else {
                    Reconcile(values, now);
                }
                PruneNoLock(now);
            }
        }

        /// <summary>
        /// Greedy matching. Every value is scored against every old track by value gap plus half
        /// the index gap, and the cheapest pairs are taken first. Example: old tracks A (last value
        /// 0, index 0) and B (10, index 1), new values [10, 0, 5]. Span is 10 and length 3. Value
        /// 10 with B scores 0.167 and value 0 with A scores 0.167, so both match. Value 5 finds
        /// both tracks taken and gets a new track.
        /// </summary>
        void Reconcile(double[] values, long now) {
            var previous = _tracks;
            var assigned = new Track[values.Length];
            var claimed = new bool[values.Length];
            var used = new HashSet<int>();
            var used2 = new HashSet<Track>();

            double lo = double.PositiveInfinity, hi = double.NegativeInfinity;
            foreach (var track in previous) {
                if (track.LastValue < lo) lo = track.LastValue;
                if (track.LastValue > hi) hi = track.LastValue;
            }
            for (int i = 0; i < values.Length; i++) {
                if (values[i] < lo) lo = values[i];
                if (values[i] > hi) hi = values[i];
            }
            // The floor keeps the division defined when every value is equal and hi - lo is zero.
            double span = Math.Max(1e-9, hi - lo);
            // Index gaps are normalised by the longer of the two lists, floored at 1.
            int listLength = Math.Max(1, Math.Max(values.Length, previous.Count));

            var pairs = new List<(double score, int item, Track track)>();
            for (int i = 0; i < values.Length; i++) {
                foreach (var track in previous) {
                    double valueDistance = Math.Abs(values[i] - track.LastValue) / span;
                    // A LastIndex of -1, which a Track has before its first Add, counts as the
                    // full index distance of 1.
                    double indexDistance = track.LastIndex < 0 ? 1.0 : (double)Math.Abs(i - track.LastIndex) / listLength;
                    pairs.Add((valueDistance + 0.5 * indexDistance, i, track));
                }
            }
            // Cheapest pairs come first. Each item and each track is claimed at most once, so
            // surplus old tracks are dropped and surplus items stay null.
            pairs.Sort((a, b) => a.score.CompareTo(b.score));
            foreach (var pair in pairs) {
                if (claimed[pair.item] || used2.Contains(pair.track)) continue;
                assigned[pair.item] = pair.track;
                claimed[pair.item] = true;
                used2.Add(pair.track);
            }

            // Matched tracks keep their colours. Marking those as used first means new tracks
            // never take a surviving track's colour.
            foreach (var track in assigned) if (track != null) used.Add(track.ColourIndex);
            var next = new List<Track>(values.Length);
            for (int i = 0; i < values.Length; i++) {
                var track = assigned[i] ?? new Track(AllocColour(used));
                track.Add(now, values[i], i);
                next.Add(track);
            }
            _tracks = next;
        }

        /// <summary>
        /// Returns the lowest free index and reserves it; with {0, 2} in use it returns 1 and adds
        /// it to the set.
        /// </summary>
        static int AllocColour(HashSet<int> used) {
            int index = 0;
            while (used.Contains(index)) index++;
            used.Add(index);
            return index;
        }

        /// <summary>
        /// Keeps one point older than the cutoff. With a cutoff of 100 and points at 80, 90 and
        /// 105, the first in-window index is 2, so keep is 1 and only 80 is removed.
        /// </summary>
        void PruneNoLock(long now) {
            long cutoff = now - (long)(PeriodSeconds * TimeSpan.TicksPerSecond);
            foreach (var track in _tracks) {
                var list = track.Points;
                int keep = 0;
                for (int i = 0; i < list.Count; i++) {
                    if (list[i].Ticks >= cutoff) { keep = i - 1; break; }
                }
                if (keep > 0) list.RemoveRange(0, keep);
            }
        }

        /// <summary>
        /// Copies each point list under the lock, so the returned arrays are unaffected by later
        /// Record or prune calls.
        /// </summary>
        public TrackData[] Snapshot() {
            lock (_sync) {
                var result = new TrackData[_tracks.Count];
                for (int i = 0; i < _tracks.Count; i++) {
                    result[i] = new TrackData(_tracks[i].ColourIndex, _tracks[i].Points.ToArray());
                }
                return result;
            }
        }

        /// <summary>
        /// Dropping every track also frees every colour, so the next input allocates colours again
        /// from 0.
        /// </summary>
        void ClearSamples() {
            lock (_sync) { _tracks = new List<Track>(); }
        }

        /// <summary>
        /// Collects the non-null numbers of every branch in iteration order. That order is the
        /// position Record uses to match values to tracks.
        /// </summary>
        protected override void Process(IDataAccess access) {
            var items = new List<double>();
            Tree<double> tree;
            if (access.GetTree<double>(0, out tree) && tree != null) {
                foreach (var number in tree.NonNullItems) items.Add(number);
            }
            // Missing or empty input clears the history instead of recording nothing.
            if (items.Count > 0) {
                Record(items.ToArray());
            } else {
                ClearSamples();
            }
            // No output is set when the input tree is missing.
            if (tree != null) access.SetTree(0, tree.WithSimplifiedPaths(PathAlignment.Leading));
        }

        /// <summary>
        /// One sample: a UTC tick stamp and the value recorded at that moment.
        /// </summary>
        public readonly struct Point {
            public Point(long ticks, double value) { Ticks = ticks; Value = value; }

            public long Ticks { get; }
            public double Value { get; }
        }
        /// <summary>
        /// Read-only copy of one track handed out by Snapshot.
        /// </summary>
        public readonly struct TrackData {
            public TrackData(int colourIndex, Point[] points) { ColourIndex = colourIndex; Points = points; }

            public int ColourIndex { get; }
            public Point[] Points { get; }
        }
        /// <summary>
        /// Mutable history of one stream. LastValue and LastIndex feed the scoring in Reconcile,
        /// and ColourIndex is fixed for the track's lifetime.
        /// </summary>
        sealed class Track {
            public double LastValue { get; private set; } = double.NaN;
            public int LastIndex { get; private set; } = -1;
            public readonly List<Point> Points = new List<Point>();

            public Track(int colourIndex) { ColourIndex = colourIndex; }

            public int ColourIndex { get; }

            /// <summary>
            /// Also records which input position produced the value, which Reconcile compares
            /// against new positions.
            /// </summary>
            public void Add(long ticks, double value, int index) {
                Points.Add(new Point(ticks, value));
                LastValue = value;
                LastIndex = index;
            }
        }
    }
}
