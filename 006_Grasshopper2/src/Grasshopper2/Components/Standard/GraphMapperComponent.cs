using System;
using System.Linq;

using Eto.Drawing;

using Grasshopper2.Doc;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

using GrasshopperIO;
using Rhino.Geometry;

using UiNumber = Grasshopper2.UI.UiNumber;

namespace Grasshopper2.Components.Standard
{
    [IoId("00000000-8f4b-4e01-b16b-9f2b8e2a010a")]
    [Author("ObleDor")]
    public sealed class GraphMapperComponent : Component
    {
        private NumberSlider? _ratioSlider;
        private bool _syncingRatioSlider;

        // Keys stored in CustomValues.
        private const string KeyLockX = "LockX";
        private const string KeyLockY = "LockY";
        private const string KeyDomainMin = "DomainMin";
        private const string KeyDomainMax = "DomainMax";
        private const string KeyCodomainMin = "CodomainMin";
        private const string KeyCodomainMax = "CodomainMax";
        private const string KeyRatio = "Ratio";

        internal FunctionEditorBase Editor { get; } = new()
        {
            AllowCreate = false,
            AllowDelete = false
        };

        // Guards access to Editor’s FunctionUi data against the serialisation threads
        internal readonly object EditorLock = new();

        /// <summary>
        /// Constructor for the GraphMapperComponent. This is called when a new component is created.
        /// </summary>
        public GraphMapperComponent() : base(new Nomen("Graph Mapper",
            "Run numbers through one or more functions.", "Params", "Input", 20, Rank.Obscure))
        {
            // When this is set the constructor returns early, leaving the editor without hooks,
            // frame or functions.
            if (_optimiseConstuctor.Value) return;

            // Hook the editor’s callbacks before seeding any content so the initial constraints
            // and curves both flow through to CustomValues / the solution.
            HookEditor();

            // Seed a default frame in terms of normalised domain and codomain.
            Editor.SetFrameLimits(0, 1, 0, 1);

            // Seed the editor with a single function that has its control grips switched on
            var func = new BlendFunction(BlendFunction.Kind.Cubic, new Point2d(0, 0), new Point2d(0.5, 0.5), new Point2d(1, 1)).Ui;
            func.GripsOn = true;
            Editor.Add(func);
        }

        /// <summary>
        /// Called to serialize the component contents into a grasshopper chunk.
        /// </summary>
        /// <param name="writer"> Provides a destination for the data. </param>
        public override void Store(IWriter writer)
        {
            // Important to call this
            base.Store(writer);
            // Serialisation runs on other threads, so frame and functions are read together under
            // the same lock that guards the editor.
            lock (EditorLock)
            {
                writer.EtoFrameF("Frame", Editor.Frame);
                writer.StorableArray("Functions", Editor.All);
            }
        }

        /// <summary>
        /// Constructor for the GraphMapperComponent. This is called when the old component is read from a file.
        /// </summary>
        /// <param name="reader"> Provides a source for previously serialised data. </param>
        public GraphMapperComponent(IReader reader) : base(reader)
        {
            // Grab the stored frame data before anything else so the editor limits are correct
            // when the functions are deserialised and laid out.
            var frameF = reader.EtoFrameF("Frame");
            // The frame is applied before the functions are added, so they are laid out inside the
            // stored limits.
            Editor.SetFrameLimits(frameF.X.Min, frameF.X.Max, frameF.Y.Min, frameF.Y.Max, markFresh: true);
            HookEditor();
            // Entries that fail to read come back as null and are dropped rather than added to the
            // editor.
            var functions = reader.StorableArray<FunctionUi>("Functions").RemoveAll(f => f == null);
            foreach (var f in functions)
                f.GripsOn = true;
            Editor.Add(functions);
        }
        private void HookEditor()
        {
            Editor.FunctionsChanged += (_, __) =>
            {
                ClampGripCoordinates();
                Document?.Solution.DelayedExpire(this);
            };
            // Sync constraints: custom values -> editor on load, editor -> custom values on change.
            Editor.Constraints = ReadSettingsFromCustomValues();
            Editor.ConstraintsChanged += (_, __) => WriteSettingsToCustomValues(Editor.Constraints);
            // The undo record keeps the frame and constraints from before the change, taken from
            // the event arguments, together with the current size and pivot.
            Editor.AxisChanged += (_, e) => AddUndoRecord(
                new VerbNoun("Adjust", "Graph Axis"),
                new GraphMapperUndoAction(this, GraphMapperUndoAction.Kind.Axis,
                    new GraphState(e.OldFrame, e.OldConstraints, GraphSize, Attributes?.Pivot ?? default)));
            // Capture the pre-edit function state on drag start (lazily, while only one exists).
            Editor.BeginEdit += (_, __) => BeginFunctionEdit();
            Editor.CompleteEdit += (_, __) => CommitFunctionEdit();
        }
        private GraphConstraints ReadSettingsFromCustomValues()
        {
            var ratio = CustomValues.Get(KeyRatio, 1.0);
            var domain = new Interval(CustomValues.Get(KeyDomainMin, 0.0), CustomValues.Get(KeyDomainMax, 1.0));
            var codomain = new Interval(CustomValues.Get(KeyCodomainMin, 0.0), CustomValues.Get(KeyCodomainMax, 1.0));
            var lockX = CustomValues.Get(KeyLockX, false);
            var lockY = CustomValues.Get(KeyLockY, false);
            return new GraphConstraints(ratio, domain, lockX, codomain, lockY);
        }
        private void WriteSettingsToCustomValues(GraphConstraints c)
        {
            CustomValues.Set(KeyRatio, c.Ratio);
            CustomValues.Set(KeyDomainMin, c.X.T0);
            CustomValues.Set(KeyDomainMax, c.X.T1);
            CustomValues.Set(KeyCodomainMin, c.Y.T0);
            CustomValues.Set(KeyCodomainMax, c.Y.T1);
            CustomValues.Set(KeyLockX, c.LockX);
            CustomValues.Set(KeyLockY, c.LockY);
            Attributes?.InvalidateLayout();
            // The layout is invalidated and announced so the node resizes to match the new
            // constraints.
            OnLayoutChanged();
        }

        /// <summary>
        /// Provides the bespoke renderer instead of the platform’s node-graph drawer.
        /// </summary>
        protected override IAttributes CreateAttributes() => new GraphMapperAttributes(this);

        /// <summary>
        /// The graph panel’s own geometry, stored on the attributes rather than in CustomValues.
        /// Falls back to the stored value or default when Attributes is not yet attached.
        /// </summary>
        internal SizeF GraphSize
        {
            // Without graph attributes the size falls back to CustomValues, so it can be read and
            // set before attributes exist.
            get => Attributes is GraphMapperAttributes a ? a.GraphSize : CustomValues.Get("GraphMapper.Size", GraphMapperAttributes.DefaultSize);
            set
            {
                if (Attributes is GraphMapperAttributes a) a.GraphSize = value;
                else CustomValues.Set("GraphMapper.Size", value);
            }
        }

        /// <summary>
        /// Snapshot of the graph view: frame, constraints, size and where it is hung from.
        /// Reads all under the editor lock because the serializer reads these from another thread.
        /// </summary>
        internal GraphState CaptureGraphState()
        {
            lock (EditorLock)
                return new GraphState(Editor.Frame, Editor.Constraints, GraphSize, Attributes?.Pivot ?? default);
        }

        /// <summary>
        /// Restores a graph view snapshot. Used by undo/redo.
        /// </summary>
        internal void RestoreGraphState(GraphState state)
        {
            lock (EditorLock)
            {
                // A pending ratio snap is cancelled first so it cannot overwrite the restored
                // frame afterwards.
                Editor.CancelRatioSnap();
                // Constraints are set before the frame limits so the restored frame is applied
                // under the restored constraints.
                Editor.Constraints = state.Constraints;
                Editor.SetFrameLimits(state.Frame.X.Min, state.Frame.X.Max,
                    state.Frame.Y.Min, state.Frame.Y.Max, markFresh: true);
            }
            GraphSize = state.Size;
            if (Attributes != null) Attributes.Pivot = state.Pivot;
            Attributes?.InvalidateLayout();
            OnLayoutChanged();
        }

        // ------ Function-edit undo (drag capture) ------

        private GraphMapperFunctionsAction? _pendingFunctionUndo;

        /// <summary>
        /// Captures the functions at the start of a grip-drag (before any change). The action is
        /// created with its pre-state only once, so it stays the editor's sole action and
        /// Action.Extends can merge the rapid per-pixel adjustments made during the drag into one
        /// undo entry — Ctrl+Z then reverts the whole drag rather than a single pixel step.
        /// </summary>
        internal void BeginFunctionEdit()
        {
            // Only the first BeginEdit of a drag creates the action, so it holds the state from
            // before the drag and not some point partway through it.
            _pendingFunctionUndo ??= new GraphMapperFunctionsAction(this);
        }

        internal void CommitFunctionEdit()
        {
            // The pending action is cleared before recording so the next drag starts a fresh
            // snapshot even if recording throws.
            var action = _pendingFunctionUndo;
            _pendingFunctionUndo = null;
            // A CompleteEdit with no matching BeginEdit records nothing.
            if (action != null)
                AddUndoRecord(new VerbNoun("Edit", "Edit Functions"), action);
        }

        /// <summary>
        /// Deep-copies the current FunctionUis via the I/O layer, giving a fully independent set
        /// for undo snapshots and restoration.
        /// </summary>
        internal FunctionUi[] CloneFunctions()
        {
            lock (EditorLock)
                return Editor.All.Select(IO.Duplicate).ToArray();
        }

        /// <summary>
        /// Replaces the current functions with the supplied set and refreshes outputs. Gives the
        /// restored UIs GripsOn and clears selection so they are immediately interactive.
        /// </summary>
        internal void RestoreFunctions(FunctionUi[] functions)
        {
            lock (EditorLock)
            {
                Editor.Clear();
                var restored = new FunctionUi[functions.Length];
                for (int i = 0; i < functions.Length; i++)
                {
                    // The snapshot is duplicated again so the undo action's own array is never
                    // handed to the editor; later edits cannot alter it, and the same snapshot
                    // stays valid for repeated undo and redo.
                    var f = IO.Duplicate(functions[i]);
                    f.GripsOn = true;
                    // Selection is cleared so restored curves do not come back already selected.
                    f.Selected = false;
                    restored[i] = f;
                }
                Editor.Add(restored);
                SyncOutputs();
            }
            // Expiry is requested after the lock is released, so the solution is not triggered
            // while the lock is held.
            Document?.Solution.DelayedExpire(this);
        }

        /// <summary>
        /// Adds the single number input (x, the location to evaluate each function at).
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddNumber("Parameter", "x", "Values to run through all hosted functions.", Access.Item, Requirement.MustExist)
                  .Set(new[] { 0d });
        }

        /// <summary>
        /// Adds a set of number outputs reflecting the functions on the graph.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("F1", "Blend", "Value of first function evaluated at x.", Access.Item);
        }

        internal void SyncOutputs()
        {
            // Obscure-ranked functions get no output; Process applies the same filter, so output i
            // always pairs with the i-th visible function.
            var functions = Editor.All.Where(ui => ui.Rank != Rank.Obscure).ToArray();
            // At least one output is always kept, even when no function is visible.
            int desired = Math.Max(1, functions.Length);

            while (Parameters.OutputCount < desired)
            {
                var param = new NumberParameter(Nomen.Empty, Access.Item);
                Parameters.AddOutput(param, Parameters.OutputCount);
            }
            while (Parameters.OutputCount > desired)
                Parameters.RemoveOutput(Parameters.OutputCount - 1);

            for (int i = 0; i < functions.Length; i++)
            {
                var fUi = functions[i];
                string typeName  = fUi.Nomen.Name;
                string displayName = string.IsNullOrWhiteSpace(fUi.UserName) ? $"y{i + 1}" : fUi.UserName;

                var output = Parameters.Output(i);
                output.ModifyNameAndInfo(typeName, $"Value of the '{typeName}' function at x.");
                output.FallbackName = displayName;
                // A user name equal to the fallback is cleared so it is not stored as a custom
                // override and later numbering still applies.
                if (string.Equals(output.UserName, displayName, StringComparison.Ordinal))
                    output.UserName = string.Empty;
            }

            Attributes?.InvalidateLayout();
        }

        public override bool CanCreateParameter(Side side, int index) => false;
        public override bool CanRemoveParameter(Side side, int index) => false;
        public override void DoCreateParameter(Side side, int index, ActionList undo) { }
        public override void DoRemoveParameter(Side side, int index, ActionList undo) { }
        public override void VariableParameterMaintenance() => SyncOutputs();

        // ── Clamping ──────────────────────────────────────────────────

        /// <summary>
        /// Whether grip X-coordinates are constrained to the current domain on each edit.
        /// </summary>
        public bool ClampX
        {
            get => CustomValues.Get("ClampX", false);
            set
            {
                // Writing an unchanged value is skipped, so toggling to the same state neither
                // rewrites CustomValues nor clamps again.
                if (value == ClampX) return;
                CustomValues.Set("ClampX", value);
                // Turning clamping off leaves grips where they are; only turning it on moves them.
                if (value)
                {
                    ClampXCoordinates();
                    Document?.Solution.DelayedExpire(this);
                }
            }
        }

        /// <summary>
        /// Whether grip Y-coordinates are constrained to the current codomain on each edit.
        /// </summary>
        public bool ClampY
        {
            get => CustomValues.Get("ClampY", false);
            set
            {
                if (value == ClampY) return;
                CustomValues.Set("ClampY", value);
                if (value)
                {
                    // The Y axis is clamped point by point, unlike X, which is stretched as a
                    // whole.
                    ClampYCoordinates();
                    Document?.Solution.DelayedExpire(this);
                }
            }
        }

        /// <summary>
        /// Whether the numbers passing through the mapper are drawn as thin vertical lines
        /// behind the function curves. Display-only, off by default. Implemented by calling 
        /// OnDisplayChanged().
        /// </summary>
        public bool ShowValues
        {
            get => CustomValues.Get("ShowValues", false);
            set
            {
                if (value == ShowValues) return;
                CustomValues.Set("ShowValues", value);
                OnDisplayChanged();
            }
        }

        /// <summary>
        /// Constrains every GripArgument’s stored location to the current frame bounds.
        /// Called from FunctionsChanged and when clamping is first enabled.
        /// The <see cref="_clamping"/> flag prevents recursion because TryAssignValue
        /// fires FunctionsChanged.
        /// </summary>
        private bool _clamping;
        private void ClampGripCoordinates()
        {
            // TryAssignValue raises FunctionsChanged, which calls back into this method; the flag
            // stops that from recursing.
            if (_clamping) return;
            // Read once so both flags stay fixed for the whole pass, even though CustomValues
            // could change during it.
            bool clampX = ClampX, clampY = ClampY;
            if (!clampX && !clampY) return;

            var frame = Editor.Frame;
            double xMin = frame.X.Min, xMax = frame.X.Max;
            double yMin = frame.Y.Min, yMax = frame.Y.Max;

            _clamping = true;
            try
            {
                foreach (var ui in Editor.All)
                {
                    foreach (var vector in ui.Arguments.AllVectors)
                    {
                        var loc = vector.Location;
                        double x = clampX ? System.Math.Max(xMin, System.Math.Min(xMax, loc.X)) : loc.X;
                        double y = clampY ? System.Math.Max(yMin, System.Math.Min(yMax, loc.Y)) : loc.Y;
                        // Assigning only on an actual change keeps untouched grips from raising
                        // further change events. Example: with a frame of 0 to 1, a grip at (1.4,
                        // 0.3) becomes (1, 0.3) and one at (0.5, 0.5) is skipped.
                        if (!x.Equals(loc.X) || !y.Equals(loc.Y))
                            vector.TryAssignValue(new Point2d(x, y));
                    }
                }
            }
            finally { _clamping = false; }
        }

        /// <summary>
        /// Compresses (affine stretch) all grip X-coordinates into the frame’s domain range.
        /// </summary>
        private void ClampXCoordinates()
        {
            var frame = Editor.Frame;
            double xMin = frame.X.Min, xMax = frame.X.Max;
            // An empty or inverted frame has no range to map into; grips are left as they are.
            if (xMax <= xMin) return;

            double gripMin = double.PositiveInfinity, gripMax = double.NegativeInfinity;
            foreach (var ui in Editor.All)
                foreach (var v in ui.Arguments.AllVectors)
                {
                    gripMin = Math.Min(gripMin, v.Location.X);
                    gripMax = Math.Max(gripMax, v.Location.X);
                }
            // Still infinite means no function has any grip, so there is nothing to stretch.
            if (double.IsInfinity(gripMin)) return;

            // Skip if already within the frame.
            if (gripMin >= xMin && gripMax <= xMax) return;

            double gripSpan = gripMax - gripMin;
            _clamping = true;
            try
            {
                // A zero span would divide by zero in the scale below, so coincident grips are
                // only clamped, not stretched.
                if (gripSpan <= 0)
                {
                    // All grips at the same X — move them to the nearest frame edge.
                    double clamped = Math.Max(xMin, Math.Min(xMax, gripMin));
                    foreach (var ui in Editor.All)
                        foreach (var v in ui.Arguments.AllVectors)
                            v.TryAssignValue(new Point2d(clamped, v.Location.Y));
                }
                else
                {
                    double scale = (xMax - xMin) / gripSpan;
                    foreach (var ui in Editor.All)
                        foreach (var v in ui.Arguments.AllVectors)
                        {
                            double x = xMin + (v.Location.X - gripMin) * scale;
                            v.TryAssignValue(new Point2d(x, v.Location.Y));
                        }
                }
            }
            finally { _clamping = false; }
        }

        /// <summary>
        /// Clamps all grip Y-coordinates into the frame’s codomain range.
        /// </summary>
        private void ClampYCoordinates()
        {
            var frame = Editor.Frame;
            double yMin = frame.Y.Min, yMax = frame.Y.Max;
            if (yMax <= yMin) return;

            _clamping = true;
            try
            {
                foreach (var ui in Editor.All)
                    foreach (var vector in ui.Arguments.AllVectors)
                    {
                        var loc = vector.Location;
                        double y = Math.Max(yMin, Math.Min(yMax, loc.Y));
                        if (!y.Equals(loc.Y))
                            vector.TryAssignValue(new Point2d(loc.X, y));
                    }
            }
            finally { _clamping = false; }
        }

        /// <summary>
        /// Inputs are broken down into categories: state, clamping, display, ratio, domain, codomain.
        /// </summary>
        /// <param name="panel"> Contains all input categories. </param>
        public override void AppendToInputPanel(InputPanel panel)
        {
            AppendUserNameInput(panel);
            AppendStateInput(panel, true, false);
            AppendClampingInput(panel);
            AppendDisplayInput(panel);
            AppendRatioInput(panel);
            AppendDomainInput(panel);
            AppendCodomainInput(panel);
        }

        /// <summary>
        /// Boolean category for clamping options.
        /// </summary>
        /// <param name="panel"> Contains the category for this section.</param>
        private void AppendClampingInput(InputPanel panel)
        {
            using (panel.BeginCategory("Clamping"))
            {
                var clampXNomen = new Nomen("Clamp X", "Constrain grip X-coordinates to the visible frame.", "Clamping", "ClampX", 0, Rank.Normal);
                var clampYNomen = new Nomen("Clamp Y", "Constrain grip Y-coordinates to the visible frame.", "Clamping", "ClampY", 0, Rank.Normal);

                var clampXToggle = new RadioToggle(null, clampXNomen, ClampX, on => ClampX = on);
                var clampYToggle = new RadioToggle(null, clampYNomen, ClampY, on => ClampY = on);

                panel.AddBar(false, clampXToggle, clampYToggle);
            }
        }

        /// <summary>
        /// Boolean category for display options.
        /// </summary>
        /// <param name="panel"> Contains the category for this section.</param>
        private void AppendDisplayInput(InputPanel panel)
        {
            using (panel.BeginCategory("Display"))
            {
                var showValuesNomen = new Nomen("Show Values",
                    "Draw the numbers passing through the mapper as thin vertical lines behind the function curves.",
                    "Display", "ShowValues", 0, Rank.Normal);
                var showValuesToggle = new RadioToggle(null, showValuesNomen, ShowValues, on => ShowValues = on);
                panel.AddBar(false, showValuesToggle);
            }
        }

        /// <summary>
        /// Slider category for ratio. One bar shows a logarithmic slider.
        /// </summary>
        /// <param name="panel"> Contains the category for this section.</param>
        private void AppendRatioInput(InputPanel panel)
        {
            using (panel.BeginCategory(KeyRatio))
            {
                double ratio = Editor.Constraints.Ratio;
                // The slider works in log10 of the ratio, so 0.01 maps to -2, 1 to 0 and 100 to 2.
                decimal val = (decimal)(ratio > 0 ? System.Math.Log10(ratio) : 1.0);
                decimal minFloor = System.Math.Floor(val);
                decimal maxCeiling = System.Math.Ceiling(val);
                // The range is always at least -2 to 2 and widens to whole powers of ten that
                // contain the current value. Example: a ratio of 500 gives log 2.699, so the
                // maximum becomes 3.
                var rangeNumber = new UiNumber(
                    decimals: 3, val,
                    lower: System.Math.Min(-2m, minFloor),
                    upper: System.Math.Max(2m, maxCeiling));
                var ratioSlider = new NumberSlider(
                    new Nomen(KeyRatio, "Sizing ratio of Y:X axes in pixels.", null, null),
                    rangeNumber,
                    v =>
                    {
                        // Set while SyncRatioSlider moves the limits, so that programmatic update
                        // is not fed back into the constraints as a user edit.
                        if (_syncingRatioSlider)
                            return;
                        double r = System.Math.Pow(10.0, (double)v);
                        // Route through ApplyConstraints so this shared editor's ConstraintsChanged
                        // fires: the component persists the change to CustomValues and the
                        // attribute overlay re-reads the editor.
                        Editor.ApplyConstraints(Editor.Constraints.WithRatio(r));
                    });
                // Fewer decimals as the ratio grows: 0.05 shows as "0.050", 0.5 as "0.50", 2.5 as
                // "2.5" and 25.3 as "25".
                ratioSlider.Slider.CustomFormatting = v =>
                {
                    double r = System.Math.Pow(10.0, (double)v);
                    if (r < 0.1) return r.ToString("0.000");
                    if (r < 1.0) return r.ToString("0.00");
                    if (r < 10.0) return r.ToString("0.0");
                    return ((int)System.Math.Round(r)).ToString();
                };
                ratioSlider.Slider.Format = "1:{6}";

                _ratioSlider = ratioSlider;

                // One row holding only the slider; the number is conveyed by CustomFormatting
                // above (1:x).
                panel.AddBar(false, ratioSlider);
            }
        }

        /// <summary>
        /// Called when the graph's domain/codomain changes via the limit fields so the ratio
        /// slider's bounds respect the current ratio.
        /// </summary>
        private void SyncRatioSlider()
        {
            var expandedSlider = _ratioSlider;
            if (expandedSlider == null) return;

            double ratio = Editor.Constraints.Ratio;
            // Recomputes the same log range as AppendRatioInput so the limits follow a ratio
            // changed from outside the slider.
            decimal val = (decimal)(ratio > 0 ? Math.Log10(ratio) : 0.0);
            decimal minFloor = Math.Floor(val);
            decimal maxCeiling = Math.Ceiling(val);
            var rangeNumber = new UiNumber(
                decimals: 3, val,
                lower: Math.Min(-2m, minFloor),
                upper: Math.Max(2m, maxCeiling));

            // SetLimits can fire the value callback; the flag makes that callback return early,
            // and the finally clears it even if SetLimits throws.
            _syncingRatioSlider = true;
            try { expandedSlider.Slider.SetLimits(rangeNumber); }
            finally { _syncingRatioSlider = false; }
        }

        /// <summary>
        /// Input category for domain.
        /// </summary>
        /// <param name="panel"> Contains the category for this section.</param>
        private void AppendDomainInput(InputPanel panel)
        {
            var currentDomain = new Interval(Editor.Frame.X.Min, Editor.Frame.X.Max);
            bool currentLock = Editor.Constraints.LockX;

            var nomen = new Nomen("Domain", "Visible X range.", "Domain", "Domain", 0, Rank.Normal);
            var nomenLock = new Nomen("Lock", "Lock the horizontal domain.", "Domain", "Domain", 0, Rank.Normal);

            var domainBar = new TextField(null, nomen,
                FormatInterval(currentDomain))
            {
                Placeholder = "<min> to <max>"
            };

            domainBar.TextChanged += (_, s) =>
            {
                // Text that does not parse as an interval is ignored, so partial input while
                // typing leaves the frame unchanged.
                var result = Interpret.Interval(Fragments.Create(s, Fragmentation.Intervals));
                if (!result.Success) return;
                Editor.ApplyDomain(result.Value);
                SyncRatioSlider();
            };

            var lockBar = new RadioToggle(null, nomenLock, currentLock, on =>
            {
                // Locking pins the domain that is visible now; unlocking keeps the stored interval
                // and only clears the flag.
                var curDomain = new Interval(Editor.Frame.X.Min, Editor.Frame.X.Max);
                Editor.ApplyConstraints(
                    Editor.Constraints.WithDomain(on ? curDomain : Editor.Constraints.X, on));
            });
            lockBar.SetSizeLimits(50, 50);

            using (panel.BeginCategory("Limits"))
            {
                panel.AddBar(true,
                    Spacer.Default("Domain"), domainBar, Spacer.Default("Domain", 5), lockBar, Spacer.Default("Domain"));
            }
        }

        /// <summary>
        /// Input category for codomain.
        /// </summary>
        /// <param name="panel"> Contains the category for this section.</param>
        private void AppendCodomainInput(InputPanel panel)
        {
            var currentCodomain = new Interval(Editor.Frame.Y.Min, Editor.Frame.Y.Max);
            bool currentLock = Editor.Constraints.LockY;

            var nomen = new Nomen("Codomain", "Visible Y range.", "Codomain", "Codomain", 0, Rank.Normal);
            var nomenLock = new Nomen("Lock", "Lock the vertical codomain.", "Codomain", "Codomain", 0, Rank.Normal);

            var codomainBar = new TextField(null, nomen,
                FormatInterval(currentCodomain))
            {
                Placeholder = "<min> to <max>"
            };

            codomainBar.TextChanged += (_, s) =>
            {
                var result = Interpret.Interval(Fragments.Create(s, Fragmentation.Intervals));
                if (!result.Success) return;
                Editor.ApplyCodomain(result.Value);
                SyncRatioSlider();
            };

            var lockBar = new RadioToggle(null, nomenLock, currentLock, on =>
            {
                // Locking pins the codomain that is visible now; unlocking keeps the stored
                // interval and only clears the flag.
                var curCodomain = new Interval(Editor.Frame.Y.Min, Editor.Frame.Y.Max);
                Editor.ApplyConstraints(
                    Editor.Constraints.WithCodomain(on ? curCodomain : Editor.Constraints.Y, on));
            });
            lockBar.SetSizeLimits(50, 50);

            using (panel.BeginCategory("Limits"))
            {
                panel.AddBar(true,
                    Spacer.Default("Codomain"), codomainBar, Spacer.Default("Codomain", 5), lockBar, Spacer.Default("Codomain"));
            }
        }

        private static string FormatInterval(Interval iv)
        {
            // ToString() is culture-sensitive (uses the current culture's decimal separator).
            // On a machine whose culture separator is a comma, FormatInterval would emit
            // “54,68 to 54,72”, which Interpret.Interval then misreads as four separate
            // numbers “54, 68, 54, 72” and grabs the wrong two. Use the invariant culture so
            // the round-trip through the parser is deterministic.
            string t0 = iv.T0.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            string t1 = iv.T1.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            return t0 + " to " + t1;
        }

        /// <summary>
        /// Reads x and writes the value of every visible function at x to its output.
        /// </summary>
        /// <param name="access"> Allows getting of inputs, syncronisation of outputs, and setting of warnings. </param>
        protected override void Process(IDataAccess access)
        {
            // The return value is ignored; x is whatever GetItem leaves in it when the read fails.
            access.GetItem<double>(0, out double x);

            var functions = Editor.All.Where(ui => ui.Rank != Rank.Obscure).ToArray();
            // Outputs and visible functions can differ in count until SyncOutputs runs, so only
            // the pairs that exist on both sides are written.
            int count = Math.Min(functions.Length, Parameters.OutputCount);
            for (int i = 0; i < count; i++)
            {
                var fn = functions[i].Function;
                double y = fn.Y(x);
                // A NaN result is still written to the output; the warning only reports it.
                if (double.IsNaN(y))
                    access.AddWarning("Undefined Function", $"Function {fn.Nomen.Name}(x) is not defined at x={x:0.0#####}.");
                access.SetItem(i, y);
            }
        }

        // ── Undo records for bespoke GraphMapperComponent edits ─────────────

        /// <summary>All the non-function state the graph view exposes: view frame, constraints,
        /// size and pivot. Captured as one snapshot so an undo restores the whole view at once.</summary>
        internal readonly struct GraphState
        {
            public readonly FrameF Frame;
            public readonly GraphConstraints Constraints;
            public readonly SizeF Size;
            public readonly PointF Pivot;

            public GraphState(FrameF frame, GraphConstraints constraints, SizeF size, PointF pivot)
            {
                Frame = frame;
                Constraints = constraints;
                Size = size;
                Pivot = pivot;
            }
        }

        [IoId("00000000-8c3b-4a19-9f6d-2e5b7c0a1d34")]
        [UiName("Graph Layout")]
        internal sealed class GraphMapperUndoAction : ObjectAction<GraphMapperComponent>
        {
            public enum Kind
            {
                Axis  = 0,
                Size  = 1,
            }

            private readonly Kind       _kind;
            private GraphState          _state;

            public GraphMapperUndoAction(GraphMapperComponent owner, Kind kind, GraphState state)
                : base(owner.InstanceId, Effects.ExpireLayout)
            {
                _kind  = kind;
                _state = state;
            }

            /// <summary>
            /// Deserialisation constructor. The base reads the shared InstanceId.
            /// </summary>
            public GraphMapperUndoAction(IReader reader) : base(reader)
            {
                _kind = (Kind)reader.Integer32("Kind");
                var frame = reader.EtoFrameF("Frame");
                var constraints = new GraphConstraints(reader);
                var size = new SizeF((float)reader.Number64("Width"), (float)reader.Number64("Height"));
                var pivot = reader.EtoPointF("Pivot");
                _state = new GraphState(frame, constraints, size, pivot);
            }

            public override void Store(IWriter writer)
            {
                base.Store(writer);
                writer.Integer32("Kind", (int)_kind);
                writer.EtoFrameF("Frame", _state.Frame);
                _state.Constraints.Store(writer);
                writer.Number64("Width", _state.Size.Width);
                writer.Number64("Height", _state.Size.Height);
                writer.EtoPointF("Pivot", _state.Pivot);
            }

            // PerformUndo/PerformRedo swap rather than restore-only: after an undo, redo must
            // re-apply the post-change state, which we only have if we capture it first.
            protected override void PerformUndoInternalT(Document doc, GraphMapperComponent obj)
            {
                // Undo swaps the states instead of only restoring one: the current state is kept
                // first so that redo, which runs the same swap, can bring it back.
                var current = obj.CaptureGraphState();
                obj.RestoreGraphState(_state);
                _state = current;
            }

            protected override void PerformRedoInternalT(Document doc, GraphMapperComponent obj) =>
                PerformUndoInternalT(doc, obj);

            /// <summary>
            /// Superseded only by a later change of the same kind; a frame pan followed by a
            /// pivot move thereby still produces two discrete undo entries.
            /// </summary>
            public override bool Extends(Undo.Action action)
            {
                // Only actions for the same component and of the same kind merge, so axis and size
                // changes stay separate undo entries.
                if (action is GraphMapperUndoAction a && Id == a.Id && _kind == a._kind)
                    return true;
                return false;
            }
        }

        [IoId("00000000-4d72-4e88-a5f0-7c1b9e2d4a63")]
        [UiName("Graph Functions")]
        internal sealed class GraphMapperFunctionsAction : ObjectAction<GraphMapperComponent>
        {
            private FunctionUi[] _functions;

            public GraphMapperFunctionsAction(GraphMapperComponent owner)
                : base(owner.InstanceId, Effects.ExpireLayout | Effects.ExpireSolution)
            {
                // The pre-edit functions are deep-copied here, so edits made during the drag do
                // not change the stored snapshot.
                _functions = owner.CloneFunctions();
            }

            public GraphMapperFunctionsAction(IReader reader) : base(reader)
            {
                // Entries that fail to read are dropped, as they are when loading the component.
                _functions = reader.StorableArray<FunctionUi>("Functions").RemoveAll(f => f == null);
            }

            public override void Store(IWriter writer)
            {
                base.Store(writer);
                writer.StorableArray("Functions", _functions);
            }

            protected override void PerformUndoInternalT(Document doc, GraphMapperComponent obj)
            {
                // This is the same swap as for the graph state: the current functions are captured
                // before restoring, so redo can reapply them.
                var current = obj.CloneFunctions();
                obj.RestoreFunctions(_functions);
                _functions = current;
            }

            protected override void PerformRedoInternalT(Document doc, GraphMapperComponent obj) =>
                PerformUndoInternalT(doc, obj);

            public override bool Extends(Undo.Action action)
            {
                // Any later function edit on the same component merges into this one, so a whole
                // drag becomes a single undo step.
                if (action is GraphMapperFunctionsAction a && Id == a.Id) return true;
                return false;
            }
        }
    }
}
