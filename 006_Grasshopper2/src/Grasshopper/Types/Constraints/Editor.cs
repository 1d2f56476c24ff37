/*
 * Provides an interactive 2D editor control for constraint systems, in which the user draws
 * points, lines, circles and arcs, attaches goals through floating buttons or keys, drags nodes
 * and scrubs dimension values. Two systems are kept apart: UnderlyingSystem is the committed,
 * undo-tracked state, while CurrentSystem is the displayed working copy that drags, scrubs and the
 * background solver overwrite. Every commit goes through the UnderlyingSystem setter, which
 * records the undo entry, publishes the system, refreshes the buttons and, with AutoSolve,
 * restarts solving. Solving runs on the thread pool; each new solve cancels the previous one, and
 * results are published under a shared lock so a cancelled run cannot overwrite a newer one. Each
 * paint rebuilds the goal dots and dimensions, and mouse picking tests against these lists, so hit
 * tests reflect the most recent paint.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Collections;
using Grasshopper.Expressions;
using Grasshopper.UI;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Icon;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grasshopper.Extensions;
using Grasshopper.Types.Constraints.Goals;

namespace Grasshopper.Types.Constraints
{

    /// <summary>
    /// Holds the editor's state machine (Mode plus a MouseRecord for the gesture in progress), the
    /// three selection sets and the solver bookkeeping. Mouse and key handlers change the mode and
    /// selection, build new immutable-style ConstraintSystem instances through Add, Remove and
    /// Replace calls, and either preview them through CurrentSystem or commit them through
    /// UnderlyingSystem.
    /// </summary>
    public sealed class Editor : FlexControl
    {
        /// <summary>
        /// Receives the floating buttons through HarvestButtons and is given the mode and a
        /// SelectionDescription through UpdateButtons after every mode, selection or system change,
        /// so it can match the buttons to what is selected.
        /// </summary>
        private readonly EditorResources _resources = new EditorResources();
        private ConstraintSystem _currentSystem = null;

        /// <summary>
        /// Seeded with an empty system. Its Current entry is what UnderlyingSystem returns, and
        /// Ctrl+Z and Ctrl+Y step it back and forth.
        /// </summary>
        private readonly UndoList<ConstraintSystem> _undo = new UndoList<ConstraintSystem>(new ConstraintSystem());

        /// <summary>
        /// Guards _cancelSource, the reset of _solverIteration and the publishing of solver
        /// results, so that starting a new solve and publishing an old one's iteration cannot
        /// interleave.
        /// </summary>
        private readonly object _solverLock = new object();
        /// <summary>
        /// Source of the solve in progress. It is null when no solve has been started, after a
        /// solve converges, or when BeginSolve found no system to solve.
        /// </summary>
        private CancellationTokenSource _cancelSource = null;
        /// <summary>
        /// Number of the solver iteration in progress, or -1 when idle. DrawStatistics shows it in
        /// the corner whenever it is zero or more.
        /// </summary>
        private int _solverIteration = -1;

        /// <summary>
        /// Sets up view and interaction defaults, wires the Eto event handlers, then installs the
        /// initial system, or an empty one when null is passed.
        /// </summary>
        public Editor(ConstraintSystem initialSystem = null)
        {
            SnapToGrid = false;
            AllowPan = true;
            AllowZoom = true;

            AutoSolve = true;

            Mode = EditorMode.None;

            Draw += DrawHandler;

            AutoWindowSelect = false;
            WindowSelection += WindowSelectHandler;

            this.ResizeBehaviour = ContentResizeBehaviour.RetainVisible;
            MouseDown += MouseDownHandler;
            MouseMove += MouseMoveHandler;
            MouseUp += MouseUpHandler;
            MouseDoubleClick += MouseDoubleClickHandler;
            KeyDown += KeyDownHandler;

            Width = 600;
            Height = 500;
            // Puts the grid origin at the centre of the initial 600 × 500 control, that is (300,
            // 250) in control pixels.
            Projection = Projection.SetOrigin(new PointF(300, 250));

            // Assigned last, after the handlers and AutoSolve are set, because the setter
            // refreshes the buttons and, with AutoSolve on, starts a background solve of the
            // initial system straight away.
            UnderlyingSystem = initialSystem ?? new ConstraintSystem();
        }

        #region Buttons

        /// <summary>
        /// Adds both button groups before HarvestButtons runs, so the resources object sees every
        /// button this editor creates.
        /// </summary>
        protected override void CreateFloatingButtons()
        {
            CreateElementButtons();
            CreateGoalButtons();

            _resources.HarvestButtons(FloatingButtons);
        }

        /// <summary>
        /// Element buttons sit at the top left. Each click handler only switches Mode; the geometry
        /// is added later by mouse clicks through AddCurrentPick.
        /// </summary>
        private void CreateElementButtons()
        {
            FloatingPosition position = FloatingPosition.TopLeft;
            Color tint = OpenColor.Blue4;

            FloatingButtons.Add(position, "Point", "Add a point to the system. Invoke this command with the 'P' key.",
                                tint, EditorResources.NodeIcon, NodeClickHandler);
            FloatingButtons.Add(position, "Line", "Add a line to the system. Invoke this command with the 'L' key.",
                                tint, EditorResources.LineIcon, LineClickHandler);
            FloatingButtons.Add(position, "Circle", "Add a circle to the system. Invoke this command with the 'C' key.",
                                tint, EditorResources.CircleIcon, CircleClickHandler);
            FloatingButtons.Add(position, "Arc", "Add an arc to the system. Invoke this command with the 'A' key.",
                                tint, EditorResources.ArcIcon, ArcClickHandler);
        }

        /// <summary>
        /// Relational goals (no numeric value) go bottom left in one tint; dimensional goals that
        /// take a value are placed bottom right in another tint.
        /// </summary>
        private void CreateGoalButtons()
        {
            FloatingPosition position = FloatingPosition.BottomLeft;
            Color tint = OpenColor.Pink8;

            FloatingButtons.Add(position, "Horizontal", "Add a horizontal constraint to a line.",
                                tint, EditorResources.HorizontalIcon, HorizontalClickHandler);
            FloatingButtons.Add(position, "Vertical", "Add a vertical constraint to a line.",
                                tint, EditorResources.VerticalIcon, VerticalClickHandler);
            FloatingButtons.Add(position, "Tangent", "Add a tangent constraint to two edges..",
                                tint, EditorResources.TangentIcon, TangentClickHandler);
            FloatingButtons.Add(position, "Parallel", "Add a parallel constraint to multiple line edges, or a concentric constraint to multiple arcs.",
                                tint, EditorResources.ParallelIcon, ParallelClickHandler);
            FloatingButtons.Add(position, "Perpendicular", "Add a perpendicular constraint to two edges.",
                                tint, EditorResources.PerpendicularIcon, PerpendicularClickHandler);
            FloatingButtons.Add(position, "Coincident", "Add a coincidence constraint between a node and an edge.",
                                tint, EditorResources.CoincidentIcon, CoincidentClickHandler);
            FloatingButtons.Add(position, "Equal Length", "Add an equal length constraint to a set of edges.",
                                tint, EditorResources.EqualLengthIcon, EqualLengthClickHandler);

            position = FloatingPosition.BottomRight;
            tint = OpenColor.Grape8;

            FloatingButtons.Add(position, "Height", "Add a height constraint to an edge.",
                                tint, EditorResources.HeightIcon, HeightClickHandler);
            FloatingButtons.Add(position, "Width", "Add a width constraint to an edge.",
                                tint, EditorResources.WidthIcon, WidthClickHandler);
            FloatingButtons.Add(position, "Location", "Add a location constraint to a point.",
                                tint, EditorResources.LocationIcon, LocationClickHandler);
            FloatingButtons.Add(position, "Radius", "Add a radius constraint to a set of edges.",
                                tint, EditorResources.RadiusIcon, RadiusClickHandler);
            FloatingButtons.Add(position, "Length", "Add a length constraint to a set of edges.",
                                tint, EditorResources.LengthIcon, LengthClickHandler);
        }

        private void CreateDebugButtons()
        {

        }

        #region Content Click Event Handlers

        /// <summary>
        /// Setting the mode to Point makes the Mode setter create a fresh MouseRecord, which the
        /// next primary click fills and commits as a free node.
        /// </summary>
        private Response NodeClickHandler(FloatingButton button, MouseEventArgs me)
        {
            Mode = EditorMode.Point;

            return Response.Handled;
        }

        /// <summary>
        /// LineStart also starts a fresh MouseRecord; the first click moves to LineEnd and the
        /// second commits the line.
        /// </summary>
        private Response LineClickHandler(FloatingButton button, MouseEventArgs me)
        {
            Mode = EditorMode.LineStart;

            return Response.Handled;
        }

        /// <summary>
        /// CircleCentre starts a fresh record; the centre click then the radius click commit a
        /// circle.
        /// </summary>
        private Response CircleClickHandler(FloatingButton button, MouseEventArgs me)
        {
            Mode = EditorMode.CircleCentre;
            this.Invalidate();

            return Response.Handled;
        }

        /// <summary>
        /// ArcStart starts a fresh record; start, end and bulge clicks follow before the arc is
        /// committed.
        /// </summary>
        private Response ArcClickHandler(FloatingButton button, MouseEventArgs me)
        {
            Mode = EditorMode.ArcStart;
            this.Invalidate();

            return Response.Handled;
        }

        /// <summary>
        /// Adds one HorizontalGoal per selected line or arc edge. Selected ids that no longer
        /// resolve to an edge, and circle edges, are skipped. The goals are added on top of
        /// CurrentSystem, so committing also commits the node positions the solver has reached so
        /// far.
        /// </summary>
        private Response HorizontalClickHandler(FloatingButton button, MouseEventArgs me)
        {
            var cs = CurrentSystem;
            if (cs != null)
            {
                int count = cs.GoalCount;
                foreach (var id in EdgeSelection)
                {
                    if (cs.FindEdge(id, out var edge) >= 0)
                    {
                        if (edge.Type == EdgeType.Line || edge.Type == EdgeType.Arc)
                            cs = cs.Add(new HorizontalGoal(edge));
                    }
                }

                // The goal count is compared so that a selection with no suitable edges does not
                // create an undo entry or restart the solver.
                if (cs.GoalCount > count) UnderlyingSystem = cs;
            }

            return Response.Handled;
        }

        /// <summary>
        /// Same as the horizontal handler, but adds one VerticalGoal per selected line or arc edge,
        /// and commits only if at least one was added.
        /// </summary>
        private Response VerticalClickHandler(FloatingButton button, MouseEventArgs me)
        {

            var cs = CurrentSystem;
            if (cs != null)
            {
                int count = cs.GoalCount;
                foreach (var id in EdgeSelection)
                {
                    if (cs.FindEdge(id, out var edge) >= 0)
                    {
                        if (edge.Type == EdgeType.Line || edge.Type == EdgeType.Arc)
                            cs = cs.Add(new VerticalGoal(edge));
                    }
                }

                if (cs.GoalCount > count) UnderlyingSystem = cs;
            }

            return Response.Handled;
        }

        /// <summary>
        /// Collects every selected edge of any type into a single ParallelGoal, which needs at
        /// least two edges. Edges whose ids no longer resolve are left out.
        /// </summary>
        private Response ParallelClickHandler(FloatingButton button, MouseEventArgs me)
        {
            var cs = CurrentSystem;
            if (cs != null)
            {
                List<Edge> edges = new List<Edge>();
                foreach (var id in EdgeSelection)
                {
                    if (cs.FindEdge(id, out var edge) >= 0) edges.Add(edge);
                }

                if (edges.Count > 1)
                {
                    // An exception from the goal constructor or from Add leaves both the displayed
                    // and the committed system unchanged, so the click simply has no effect.
                    try
                    {
                        cs = cs.Add(new ParallelGoal(edges.ToArray()));
                        UnderlyingSystem = cs;
                    }
                    catch
                    {
                        // Don't worry.
                    }
                }
            }

            return Response.Handled;
        }

        /// <summary>
        /// Acts only when exactly two edges are selected and both are lines. The two ids come out
        /// of a hash set, so which edge becomes edgeA is not tied to the order in which they were
        /// selected.
        /// </summary>
        private Response PerpendicularClickHandler(FloatingButton button, MouseEventArgs me)
        {
            var cs = CurrentSystem;
            if (cs != null && EdgeSelection.Count == 2)
            {
                var ids = EdgeSelection.ToArrayUnsafe();
                if (cs.FindEdge(ids[0], out var edgeA) >= 0
                    && cs.FindEdge(ids[1], out var edgeB) >= 0
                    && edgeA.Type == EdgeType.Line
                    && edgeB.Type == EdgeType.Line)
                {
                    cs = cs.Add(new PerpendicularGoal(edgeA, edgeB));
                    UnderlyingSystem = cs;
                }
            }

            return Response.Handled;
        }

        /// <summary>
        /// Needs exactly two selected edges that both resolve. No edge-type check is made here, so
        /// any pairing of lines, circles and arcs is passed to TangentGoal.
        /// </summary>
        private Response TangentClickHandler(FloatingButton button, MouseEventArgs me)
        {
            var cs = CurrentSystem;
            if (cs != null && EdgeSelection.Count == 2)
            {
                var ids = EdgeSelection.ToArrayUnsafe();
                if (cs.FindEdge(ids[0], out var edgeA) >= 0
                    && cs.FindEdge(ids[1], out var edgeB) >= 0)
                {
                    cs = cs.Add(new TangentGoal(edgeA, edgeB));
                    UnderlyingSystem = cs;
                }
            }

            return Response.Handled;
        }

        /// <summary>
        /// Needs exactly one selected node and at least one selected edge, and builds one
        /// CoincidentGoal that ties the node to all the resolved edges.
        /// </summary>
        private Response CoincidentClickHandler(FloatingButton button, MouseEventArgs me)
        {
            var cs = CurrentSystem;
            if (cs != null)
            {
                int count = cs.GoalCount;

                if (EdgeSelection.Count >= 1 && NodeSelection.Count == 1)
                {
                    List<Edge> edges = new List<Edge>(EdgeSelection.Count);
                    foreach (var id in EdgeSelection)
                    {
                        if (cs.FindEdge(id, out var edge) >= 0)
                        { edges.Add(edge); }
                    }

                    // NodeSelection holds exactly one id at this point, so element 0 is that node.
                    if (cs.FindNode(NodeSelection.ToArrayUnsafe()[0], out var node) >= 0)
                    {
                        cs = cs.Add(new CoincidentGoal(node, edges.ToArray()));
                    }

                    // The goal count is compared before and after, so a selected node that no
                    // longer resolves leaves the system uncommitted.
                    int after = cs.GoalCount;
                    if (count != after)
                        UnderlyingSystem = cs;
                }
            }

            return Response.Handled;
        }

        /// <summary>
        /// Builds one EqualLengthGoal over all resolved selected edges, and only when there are at
        /// least two of them; otherwise nothing is committed.
        /// </summary>
        private Response EqualLengthClickHandler(FloatingButton button, MouseEventArgs me)
        {
            var cs = CurrentSystem;
            if (cs != null)
            {
                int count = cs.GoalCount;

                List<Edge> edges = new List<Edge>();
                foreach (var id in EdgeSelection)
                {
                    if (cs.FindEdge(id, out var edge) >= 0) edges.Add(edge);
                }

                if (edges.Count > 1)
                {
                    cs = cs.Add(new EqualLengthGoal(edges.ToArray()));
                }

                if (cs.GoalCount > count) UnderlyingSystem = cs;
            }

            return Response.Handled;
        }

        /// <summary>
        /// For each selected line whose two end nodes resolve, adds a WidthGoal whose value is the
        /// current horizontal extent of the line, rounded through text formatting.
        /// </summary>
        private Response WidthClickHandler(FloatingButton button, MouseEventArgs me)
        {
            var cs = CurrentSystem;
            if (cs != null)
            {
                int count = cs.GoalCount;
                foreach (var guid in EdgeSelection)
                {
                    if (cs.FindEdge(guid, out var edge) >= 0
                        && edge.Type == EdgeType.Line
                        && cs.FindNode(edge.NodeA, out var a) >= 0
                        && cs.FindNode(edge.NodeB, out var b) >= 0)
                    {
                        // For example, endpoints at x = 1.2 and x = 4.34159 give 3.14159, which
                        // "0.0#" formats as "3.14" and which parses to 3.14m; a whole extent of 2
                        // becomes "2.0". Formatting and parsing both use the current culture, so
                        // the round trip matches.
                        double x = Math.Abs(b.Location.X - a.Location.X);
                        string format = x.ToString("0.0#");

                        cs = cs.Add(new WidthGoal(edge, (Value)decimal.Parse(format)));
                    }
                }

                if (cs.GoalCount > count) UnderlyingSystem = cs;
            }

            return Response.Handled;
        }

        /// <summary>
        /// Same as the width handler, using the absolute difference of the Y coordinates of the
        /// line's end nodes as the starting height value.
        /// </summary>
        private Response HeightClickHandler(FloatingButton button, MouseEventArgs me)
        {
            var cs = CurrentSystem;
            if (cs != null)
            {
                int count = cs.GoalCount;
                foreach (var guid in EdgeSelection)
                {
                    if (cs.FindEdge(guid, out var edge) >= 0
                        && edge.Type == EdgeType.Line
                        && cs.FindNode(edge.NodeA, out var a) >= 0
                        && cs.FindNode(edge.NodeB, out var b) >= 0)
                    {
                        // For example, y values of 0.5 and 2.0 give 1.5, formatted "1.5" and
                        // parsed to 1.5m.
                        double y = Math.Abs(b.Location.Y - a.Location.Y);
                        string format = y.ToString("0.0#");
                        cs = cs.Add(new HeightGoal(edge, (Value)decimal.Parse(format)));
                    }
                }

                if (cs.GoalCount > count) UnderlyingSystem = cs;
            }

            return Response.Handled;
        }

        /// <summary>
        /// Adds a LengthGoal for every resolved selected edge of any type, seeded with the edge's
        /// current length as computed by the system, rounded to at most two decimals.
        /// </summary>
        private Response LengthClickHandler(FloatingButton button, MouseEventArgs me)
        {
            var cs = CurrentSystem;
            if (cs != null)
            {
                int count = cs.GoalCount;
                foreach (var guid in EdgeSelection)
                {
                    if (cs.FindEdge(guid, out var edge) >= 0)
                    {
                        double length = cs.EdgeLength(edge);
                        string format = length.ToString("0.0#");

                        cs = cs.Add(new LengthGoal(edge, (Value)decimal.Parse(format)));
                    }
                }

                if (cs.GoalCount > count) UnderlyingSystem = cs;
            }

            return Response.Handled;
        }

        /// <summary>
        /// Adds a RadiusGoal to each selected circle or arc (anything that is not a line), seeded
        /// with the current radius rounded to at most two decimals.
        /// </summary>
        private Response RadiusClickHandler(FloatingButton button, MouseEventArgs me)
        {
            var cs = CurrentSystem;
            if (cs != null)
            {
                int count = cs.GoalCount;
                foreach (var id in EdgeSelection)
                {
                    if (cs.FindEdge(id, out var edge) >= 0 && edge.Type != EdgeType.Line)
                    {
                        double radius = cs.EdgeRadius(edge);
                        string format = radius.ToString("0.0#");

                        cs = cs.Add(new RadiusGoal(edge, (Value)decimal.Parse(format)));
                    }
                }

                if (cs.GoalCount > count) UnderlyingSystem = cs;
            }

            return Response.Handled;
        }

        private Response AngleClickHandler(FloatingButton button, MouseEventArgs me)
        {
            return Response.Handled;
        }

        /// <summary>
        /// Adds a LocationGoal to each selected node. Its value is an expression variable named
        /// after the node's position in the node list.
        /// </summary>
        private Response LocationClickHandler(FloatingButton button, MouseEventArgs me)
        {
            var cs = CurrentSystem;
            if (cs != null)
            {
                int count = cs.GoalCount;
                foreach (var id in NodeSelection)
                {
                    int index = cs.FindNode(id, out var node);
                    if (index >= 0)
                    {
                        // The index is zero-based, so the first node gets the variable "P1", the
                        // fifth "P5".
                        var expression = Expression.Variable("P" + (index + 1));
                        cs = cs.Add(new LocationGoal(node.Id, Value.CreateExpression(expression)));
                    }
                }

                if (cs.GoalCount > count) UnderlyingSystem = cs;
            }

            return Response.Handled;
        }

        #endregion

        #endregion

        #region Solver

        /// <summary>
        /// The displayed system. The solver thread, drags and scrubs write it directly without
        /// touching the undo list.
        /// </summary>
        public ConstraintSystem CurrentSystem
        {
            get => _currentSystem;
            private set
            {
                _currentSystem = value;
                // Redraw is posted to the UI thread because this setter is also called from the
                // solver's thread-pool task. With no Eto application instance, the value is still
                // stored but nothing is posted.
                Application.Instance?.InvokeAsync(this.Invalidate);
            }
        }

        /// <summary>
        /// The committed, undo-tracked system. Assigning it is the commit path for every edit in
        /// the editor.
        /// </summary>
        public ConstraintSystem UnderlyingSystem
        {
            get => _undo.Current;
            set
            {
                // Null is replaced by an empty system, so the undo list and CurrentSystem never
                // hold null through this setter.
                if (value is null) value = new ConstraintSystem();

                // Assigning the system already current is ignored, so no duplicate undo entry is
                // made and no solve is restarted.
                if (value == _undo.Current) return;

                // Records the entry in the undo list and shows it at once; the solver result then
                // replaces CurrentSystem as it iterates.
                _undo.Current = value;
                CurrentSystem = value;
                _resources.UpdateButtons(Mode, DescribeSelection());

                // BeginSolve snapshots CurrentSystem, which was just set to the committed value,
                // so the solve starts from the new edit.
                if (AutoSolve)
                    BeginSolve();
            }
        }

        public bool AutoSolve { get; set; }

        /// <summary>
        /// Cancels any solve in progress, then starts a new one on the thread pool from a snapshot
        /// of CurrentSystem. The returned task yields the last system the solver reached, whether
        /// it converged, ran out of iterations or was cancelled.
        /// </summary>
        public Task<ConstraintSystem> BeginSolve()
        {
            ConstraintSystem cs;
            CancellationTokenSource source;
            lock (_solverLock)
            {
                // Cancelling under the lock guarantees the older task's later publish attempts see
                // the cancellation and are dropped.
                _cancelSource?.Cancel();
                _cancelSource = null;
                _solverIteration = -1;

                cs = CurrentSystem;
                // With nothing to solve, an already completed task with an empty system is
                // returned and no new source is stored, so the editor reads as idle.
                if (cs is null)
                {
                    return Task.FromResult(new ConstraintSystem());
                }

                // The local copy keeps this run tied to its own token even after a later call
                // replaces the field.
                _cancelSource = source = new CancellationTokenSource();
            }

            return Task.Run(() =>
            {
                return SolverProcess(cs, source.Token);
            });
        }

        /// <summary>
        /// Iterates the system one step at a time, publishing each intermediate result to
        /// CurrentSystem so the view animates towards the solution.
        /// </summary>
        private ConstraintSystem SolverProcess(ConstraintSystem underlying, CancellationToken token)
        {
            ConstraintSystem solved = underlying;

            // Publishing is checked under the same lock BeginSolve cancels under; once a newer
            // solve has started, this run can no longer change what is displayed.
            void UpdateCurrentSystem()
            {
                lock (_solverLock)
                {
                    if (!token.IsCancellationRequested)
                        CurrentSystem = solved;
                }
            }

            try
            {
                // Runs at most 999 iterations (i from 1 to 999). A run that never reaches the
                // error threshold stops after the last iteration and returns what it has, leaving
                // _solverIteration at its last value.
                for (int i = 1; i < 1000; i++)
                {
                    token.ThrowIfCancellationRequested();
                    // Written outside the lock; DrawStatistics only reads this number for display.
                    _solverIteration = i;

                    // Each iteration takes the previous result as input, so progress accumulates,
                    // and the token is passed on so a long step can also stop early.
                    solved = solved.Iterate(Resolver.Empty, token, out var error);
                    UpdateCurrentSystem();
                    // Convergence threshold. Once the error is this small, the result is returned,
                    // and unless a newer solve has started, the iteration counter is cleared and
                    // the stored source is released.
                    if (error < 1e-8)
                    {
                        lock (_solverLock)
                        {
                            if (!token.IsCancellationRequested)
                            {
                                _solverIteration = -1;
                                _cancelSource = null;
                            }
                        }
                        return solved;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is an expected outcome when a newer solve starts, so the partial
                // result is returned rather than faulting the task.
                return solved;
            }
            catch
            {
                throw;
            }

            return solved;
        }
        #endregion

        #region Mouse Event Handlers

        /// <summary>
        /// Shortcut that creates a free node when no existing node is close enough.
        /// </summary>
        private Node AddOrMatch(Point2d point, ref ConstraintSystem system)
        {
            return AddOrMatch(point, NodeType.Free, ref system);
        }

        /// <summary>
        /// Returns the node already within NodePickRadius of the point, so new edges connect to
        /// existing geometry; otherwise creates a fixed or free node, adds it to the system passed
        /// by ref and returns it.
        /// </summary>
        private Node AddOrMatch(Point2d point, NodeType type, ref ConstraintSystem system)
        {
            Node node = null;

            if (system != null)
            {
                if (system.NodeAt(point, NodePickRadius, out node) >= 0)
                    return node;
            }

            if (type == NodeType.Fixed) node = Node.CreateFixed(point);
            else if (type == NodeType.Free) node = Node.CreateFree(point);
            // A null system is replaced so the first element drawn in an empty editor still has a
            // system to go into.
            if (system is null) system = new ConstraintSystem();
            system = system.Add(node);

            return node;
        }

        /// <summary>
        /// Turns the clicks in the active MouseRecord into geometry for the final step of a drawing
        /// mode, commits it and returns to None. Returns false when there is no record or the mode
        /// is not a final step.
        /// </summary>
        private bool AddCurrentPick()
        {
            var system = CurrentSystem;
            // Built on CurrentSystem, so committing also keeps any solver movement that happened
            // since the last commit.
            var rec = _record;

            if (rec is null) return false;
            switch (Mode)
            {
                // A point click always creates a new free node, even on top of an existing one;
                // only the edge tools reuse nodes through AddOrMatch.
                case EditorMode.Point:
                    if (system is null) system = new ConstraintSystem();
                    system = system.Add(Node.CreateFree(rec.Click2d(0)));
                    break;
                // Clicks 0 and 1 are the start and end. Both go through AddOrMatch, so clicking on
                // an existing node joins the line to it instead of stacking a duplicate.
                case EditorMode.LineEnd:
                    {
                        var n1 = AddOrMatch(rec.Click2d(0), ref system);
                        var n2 = AddOrMatch(rec.Click2d(1), ref system);

                        system = system.Add(Edge.CreateLine(n1, n2));
                    }
                    break;
                // Click 0 is the centre and click 1 a point on the circle; both become nodes the
                // circle edge refers to.
                case EditorMode.CircleRadius:
                    {
                        var n1 = AddOrMatch(rec.Click2d(0), ref system);
                        var n2 = AddOrMatch(rec.Click2d(1), ref system);

                        system = system.Add(Edge.CreateCircle(n1, n2));
                    }
                    break;
                // Clicks 0 and 1 are the arc ends; click 2 is the bulge point the user dragged
                // out.
                case EditorMode.ArcBulge:
                    {
                        var n1 = AddOrMatch(rec.Click2d(0), ref system);
                        var n2 = AddOrMatch(rec.Click2d(1), ref system);

                        // The bulge is stored as its own scalar in the system and the arc refers
                        // to it, so the solver can treat the arc's curvature as a variable
                        // alongside the nodes.
                        var increment = Scalar.Create(Curve.ComputeBulgeFlexible(rec.Click2d(0), rec.Click2d(1), rec.Click2d(2)), 0.0);
                        system = system.Add(increment);

                        system = system.Add(Edge.CreateArc(n1, n2, increment));
                    }
                    break;

                // Intermediate steps such as LineStart or ArcEnd fall through to here and commit
                // nothing.
                default:
                    return false;
            }

            // Commit first, then leave the drawing mode; the Mode setter clears the record and
            // refreshes the buttons with the new system.
            UnderlyingSystem = system;
            Mode = EditorMode.None;
            return true;
        }

        /// <summary>
        /// Snapshot of the current selection resolved against CurrentSystem, passed to the
        /// resources object to decide which buttons apply.
        /// </summary>
        private SelectionDescription DescribeSelection()
        {
            return new SelectionDescription(CurrentSystem, NodeSelection, EdgeSelection, GoalSelection);
        }

        /// <summary>
        /// Sorts the selection into nodes and edges by type so callers can ask counts such as "two
        /// lines selected" without walking the system again.
        /// </summary>
        internal readonly struct SelectionDescription
        {
            public readonly Node[] Nodes;
            public readonly Edge[] Lines;
            public readonly Edge[] Circles;
            public readonly Edge[] Arcs;

            /// <summary>
            /// Ids that no longer exist in the system are dropped, and edges of types other than
            /// line, circle and arc are counted in none of the arrays. With a null system all
            /// arrays are empty, never null.
            /// </summary>
            public SelectionDescription(ConstraintSystem system, HashSet<Guid> nodes, HashSet<Guid> edges, HashSet<Guid> goals)
            {
                if (system is null)
                {
                    Nodes = new Node[0];
                    Lines = new Edge[0];
                    Circles = new Edge[0];
                    Arcs = new Edge[0];
                    return;
                }

                var ns = new List<Node>();
                foreach (var id in nodes)
                {
                    if (system.FindNode(id, out var node) >= 0) ns.Add(node);
                }
                Nodes = ns.ToArray();

                List<Edge> lines = new List<Edge>();
                List<Edge> circles = new List<Edge>();
                List<Edge> arcs = new List<Edge>();
                foreach (var id in edges)
                {
                    if (system.FindEdge(id, out var edge) >= 0)
                    {
                        switch (edge.Type)
                        {
                            case EdgeType.Line:
                                lines.Add(edge);
                                break;

                            case EdgeType.Circle:
                                circles.Add(edge);
                                break;

                            case EdgeType.Arc:
                                arcs.Add(edge);
                                break;
                        }
                    }
                }

                Lines = lines.ToArray();
                Circles = circles.ToArray();
                Arcs = arcs.ToArray();
            }

            public int NodeCount => Nodes.Length;

            /// <summary>
            /// Counts the selected nodes whose type is Fixed, by walking the array on every read.
            /// </summary>
            public int FixedCount
            {
                get
                {
                    int count = 0;
                    foreach (var node in Nodes)
                    {
                        if (node.Type == NodeType.Fixed) count++;
                    }

                    return count;
                }
            }

            public int EdgeCount => LineCount + CircleCount + ArcCount;
            public int LineCount => Lines.Length;
            public int CircleCount => Circles.Length;
            public int ArcCount => Arcs.Length;

            public int GoalCount => 0;
        }


        /// <summary>
        /// Clears the sets only; callers must refresh the buttons and redraw themselves.
        /// </summary>
        private void DeselectAll()
        {
            NodeSelection.Clear();
            EdgeSelection.Clear();
            GoalSelection.Clear();
        }

        /// <summary>
        /// Starts a value scrub when the yank modifier is held and the press lands on a dimension's
        /// label. Returns false otherwise so the press can fall through to normal selection.
        /// </summary>
        private bool YankBegin(PointF point)
        {
            if (!CanYank) return false;

            // Only dimensions are picked here, so a node, edge or dot under the cursor cannot
            // block a scrub.
            var pick = new Pick(this, point, false, false, false, true);
            if (pick.Dim is null) return false;

            // The label reports the step size for this value; it becomes the amount added per 5
            // pixels of horizontal mouse travel in YankHandler.
            if (pick.Dim.IsOnLabel(point, out decimal increment))
            {
                var dim = pick.Dim;
                if (dim != null)
                {
                    Mode = EditorMode.BeginYank;
                    _record = new MouseRecord(this);
                    _record.AddClick(point);
                    _record.AddYanker(dim.Goal, increment);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies a single click to the selection according to the modifier-implied selection
        /// mode. It always returns true, so the caller treats every non-yank press in None mode as
        /// handled here.
        /// </summary>
        private bool PickSelect(PointF point)
        {
            var mode = KeyboardExtensionMethods.ImpliedSelectionMode();
            var pick = new Pick(this, point, true, true, true, true);

            switch (mode)
            {
                // Promote replaces the selection with the clicked item, except when that item is
                // already selected, which keeps a multi-item selection intact so it can be dragged
                // as a group.
                case Grasshopper.Extensions.SelectionMode.Promote:
                    switch (pick.State)
                    {
                        // A click on empty space clears everything and hands over to rubber-band
                        // selection.
                        case 0:
                            DeselectAll();
                            RefreshButtons();
                            BeginWindowSelect();
                            return true;

                        // Nodes and edges move to BeginDrag, which records the press point; the
                        // drag only becomes real on the first mouse move.
                        case 1:
                            if (!NodeSelection.Contains(pick.Node.Id))
                            {
                                DeselectAll();
                                NodeSelection.Add(pick.Node.Id);
                                RefreshButtons();
                            }
                            Mode = EditorMode.BeginDrag;
                            return true;

                        case 2:
                            if (!EdgeSelection.Contains(pick.Edge.Id))
                            {
                                DeselectAll();
                                EdgeSelection.Add(pick.Edge.Id);
                                RefreshButtons();
                            }
                            Mode = EditorMode.BeginDrag;
                            return true;

                        // Goal dots and dimensions can be selected but never dragged, so the mode
                        // stays None.
                        case 3:
                            if (!GoalSelection.Contains(pick.Dot.Goal.Id))
                            {
                                DeselectAll();
                                GoalSelection.Add(pick.Dot.Goal.Id);
                                RefreshButtons();
                            }
                            return true;

                        case 4:
                            if (!GoalSelection.Contains(pick.Dim.Goal.Id))
                            {
                                DeselectAll();
                                GoalSelection.Add(pick.Dim.Goal.Id);
                                RefreshButtons();
                            }
                            return true;
                    }
                    break;

                // Include adds the clicked item to the selection; an empty click changes nothing.
                // Goal changes here do not refresh the buttons.
                case Grasshopper.Extensions.SelectionMode.Include:
                    switch (pick.State)
                    {
                        case 0:
                            return true;

                        case 1:
                            NodeSelection.Add(pick.Node.Id);
                            RefreshButtons();
                            return true;

                        case 2:
                            EdgeSelection.Add(pick.Edge.Id);
                            RefreshButtons();
                            return true;

                        case 3:
                            GoalSelection.Add(pick.Dot.Goal.Id);
                            return true;

                        case 4:
                            GoalSelection.Add(pick.Dim.Goal.Id);
                            return true;
                    }
                    break;

                // Exclude removes the clicked item from its set, if present.
                case Grasshopper.Extensions.SelectionMode.Exclude:
                    switch (pick.State)
                    {
                        case 0:
                            return true;

                        case 1:
                            NodeSelection.Remove(pick.Node.Id);
                            RefreshButtons();
                            return true;

                        case 2:
                            EdgeSelection.Remove(pick.Edge.Id);
                            RefreshButtons();
                            return true;

                        case 3:
                            GoalSelection.Remove(pick.Dot.Goal.Id);
                            return true;

                        case 4:
                            GoalSelection.Remove(pick.Dim.Goal.Id);
                            return true;
                    }
                    break;

                // Inverse flips the clicked item's membership in its set.
                case Grasshopper.Extensions.SelectionMode.Inverse:
                    switch (pick.State)
                    {
                        case 0:
                            return true;

                        case 1:
                            NodeSelection.Toggle(pick.Node.Id);
                            RefreshButtons();
                            return true;

                        case 2:
                            EdgeSelection.Toggle(pick.Edge.Id);
                            RefreshButtons();
                            return true;

                        case 3:
                            GoalSelection.Toggle(pick.Dot.Goal.Id);
                            return true;

                        case 4:
                            GoalSelection.Toggle(pick.Dim.Goal.Id);
                            return true;
                    }
                    break;
            }

            // Reached when the mode matched but the pick state did not appear in its inner switch.
            return true;
        }

        /// <summary>
        /// Ids rather than objects are stored because every edit produces a new system; each use
        /// resolves the ids again against the current one and skips those that no longer exist.
        /// </summary>
        private readonly HashSet<Guid> NodeSelection = new HashSet<Guid>();
        private readonly HashSet<Guid> EdgeSelection = new HashSet<Guid>();
        private readonly HashSet<Guid> GoalSelection = new HashSet<Guid>();


        /// <summary>
        /// Hit test of one mouse position against the view. It tries goal dots first, then nodes,
        /// then edges, then dimension labels, and fills at most one of them.
        /// </summary>
        private sealed class Pick
        {
            /// <summary>
            /// The flags limit which kinds are tried. With no current system nothing is resolved
            /// and State is 0.
            /// </summary>
            public Pick(Editor editor, PointF point, bool includeNodes = true, bool includeEdges = true, bool includeDots = true, bool includeDims = true)
            {
                PointUI = point;
                // PointUI stays in control pixels for the dot and dimension tests; Point is
                // converted to grid coordinates for the node and edge tests.
                Point = editor.Pull(point);

                var system = editor.CurrentSystem;
                if (system != null)
                {
                    // Dots are tested first, so a goal icon drawn over an edge or node wins the
                    // click.
                    if (includeDots)
                    {
                        Dot = ResolveDot(editor, point);
                    }

                    if (Dot == null)
                    {
                        if (includeNodes)
                            Node = ResolveNode(editor, system, Point);

                        if (Node is null)
                        {
                            if (includeEdges)
                                Edge = ResolveEdge(editor, system, Point);

                            if (Edge is null)
                            {
                                // Dimensions are tested last, with screen coordinates, because
                                // their labels are laid out in pixels.
                                if (includeDims)
                                    Dim = ResolveDim(editor, PointUI);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Tests against the dots as placed by the last paint, returning the first whose disc
            /// contains the point.
            /// </summary>
            private static GoalDot ResolveDot(Editor editor, PointF point)
            {
                foreach (var dot in editor._dots)
                {
                    if (dot.Disc.Contains(point))
                    {
                        return dot;
                    }
                }

                return null;
            }

            private static Node ResolveNode(Editor editor, ConstraintSystem system, Point2d point)
            {
                if (system.NodeAt(point, editor.NodePickRadius, out var node) >= 0) return node;
                return null;
            }

            private static Edge ResolveEdge(Editor editor, ConstraintSystem system, Point2d point)
            {
                if (system.EdgeAt(point, editor.EdgePickRadius, out var edge) >= 0) return edge;
                return null;
            }

            /// <summary>
            /// Uses the dimension list from the last paint, in layout order.
            /// </summary>
            private static GoalDim ResolveDim(Editor editor, PointF point)
            {
                foreach (var dim in editor._dims)
                {
                    if (dim.Pick(point)) return dim;
                }

                return null;
            }

            public PointF PointUI { get; }
            public Point2d Point { get; }

            public Node Node { get; }
            public Edge Edge { get; }

            public GoalDot Dot { get; }
            public GoalDim Dim { get; }

            /// <summary>
            /// Encodes the hit for PickSelect's switches: 1 node, 2 edge, 3 dot, 4 dimension, 0
            /// nothing. Because the constructor fills at most one field, the test order here does
            /// not change the result.
            /// </summary>
            public int State
            {
                get
                {
                    if (Node != null) return 1;
                    if (Edge != null) return 2;

                    if (Dot != null) return 3;
                    if (Dim != null) return 4;

                    return 0;
                }
            }
        }

        /// <summary>
        /// Scratch state for one gesture: the clicks of a drawing tool, the nodes being dragged, or
        /// the goal being scrubbed, together with the cursor position used for previews.
        /// </summary>
        private sealed class MouseRecord
        {
            private readonly Editor _editor;

            public MouseRecord(Editor editor)
            {
                _editor = editor ?? throw new ArgumentNullException(nameof(editor));
                // The systems at the start of the gesture are kept for reference while
                // CurrentSystem changes.
                Current = editor.CurrentSystem;
                Underlying = editor.UnderlyingSystem;
            }

            public ConstraintSystem Underlying { get; }
            public ConstraintSystem Current { get; }

            /// <summary>
            /// Clicks are stored in grid coordinates; PointF clicks are converted with the editor's
            /// Pull on the way in.
            /// </summary>
            private readonly List<Point2d> _clicks = new List<Point2d>();
            private PointF _move;

            /// <summary>
            /// Setting the pixel position also converts it to grid coordinates, so both views of
            /// the cursor stay in step.
            /// </summary>
            public PointF Move
            {
                get
                {
                    return _move;
                }
                set
                {
                    _move = value;
                    Move2d = _editor.Pull(value);
                }
            }

            public Point2d Move2d { get; private set; }

            /// <summary>
            /// Index 0 is the first click of the gesture; for drags it is the press point all
            /// movement is measured from.
            /// </summary>
            public Point2d Click2d(int index)
            {
                return _clicks[index];
            }

            public int Clicks => _clicks.Count;

            public void AddClick(PointF point)
            {
                AddClick(_editor.Pull(point));
            }

            public void AddClick(Point2d point)
            {
                _clicks.Add(point);
            }

            public GoalDim DragGoal { get; set; }

            private readonly List<Node> _dragNodes = new List<Node>();
            /// <summary>
            /// Ignores the origin node, so it can never be dragged, and ignores a node already in
            /// the list, so a node shared by two selected edges moves once.
            /// </summary>
            public void AddDragNode(Node node)
            {
                if (node.Id == Node.OriginId)
                    return;

                foreach (var n in _dragNodes)
                {
                    if (n.Id == node.Id) return;
                }

                _dragNodes.Add(node);
            }
            public int DragNodeCount => _dragNodes.Count;
            public Node DragNode(int index)
            {
                return _dragNodes[index];
            }
            public IEnumerable<Node> DragNodes => _dragNodes;
            /// <summary>
            /// Yields the ids lazily, in the order the nodes were added.
            /// </summary>
            public IEnumerable<Guid> DragNodeIds
            {
                get
                {
                    for (int i = 0; i < _dragNodes.Count; i++)
                        yield return _dragNodes[i].Id;
                }
            }

            public GoalWithValue YankGoal { get; private set; }
            public decimal YankAnchor { get; private set; }
            public decimal YankIncrement { get; private set; }

            /// <summary>
            /// The anchor is the goal's value at the start of the scrub, so YankHandler computes
            /// each new value from the starting value instead of adding to the last one. Only
            /// numeric values and non-zero steps are accepted.
            /// </summary>
            public void AddYanker(GoalWithValue goal, decimal increment)
            {
                YankGoal = goal ?? throw new ArgumentNullException(nameof(goal));
                YankAnchor = goal.Value.Number;
                YankIncrement = increment;

                if (goal.Value.Type != ValueKind.Number)
                    throw new ArgumentException("Only goals with numeric values may be scrubbed.");
                if (increment == decimal.Zero) throw new ArgumentException("Zero increment is not allowed.");
            }

        }

        #endregion

        #region Mouse Interaction

        /// <summary>
        /// Begin states mark a press that has not moved yet. The drawing states form chains such as
        /// LineStart → LineEnd and ArcStart → ArcEnd → ArcBulge, one state per click.
        /// </summary>
        internal enum EditorMode
        {
            None,
            BeginDrag,
            Dragging,
            BeginYank,
            Yanking,

            Point,
            LineStart,
            LineEnd,
            CircleCentre,
            CircleRadius,
            ArcStart,
            ArcEnd,
            ArcBulge,
        }

        private EditorMode _mode;

        /// <summary>
        /// Setting the mode also manages the gesture record, the cursor, the buttons and the
        /// redraw, so every mode change goes through this setter.
        /// </summary>
        EditorMode Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                // The first state of each tool starts a new record; later states in a chain keep
                // the record so earlier clicks are kept.
                switch (value)
                {
                    case EditorMode.Point:
                    case EditorMode.LineStart:
                    case EditorMode.CircleCentre:
                    case EditorMode.ArcStart:
                        _record = new MouseRecord(this);
                        break;

                    // The press position is read from the screen mouse position and becomes click
                    // 0, the reference point for the drag offset.
                    case EditorMode.BeginDrag:
                        _record = new MouseRecord(this);
                        _record.AddClick(PointFromScreen(Mouse.Position));
                        break;
                }

                switch (value)
                {
                    // Returning to None drops the gesture record, which also ends the preview
                    // drawing in DrawPicks and DrawLabel.
                    case EditorMode.None:
                        Cursor = Cursors.Default;
                        _record = null;
                        break;

                    case EditorMode.BeginDrag:
                    case EditorMode.Dragging:
                    case EditorMode.BeginYank:
                    case EditorMode.Yanking:
                    case EditorMode.Point:
                    case EditorMode.LineStart:
                    case EditorMode.LineEnd:
                    case EditorMode.CircleCentre:
                    case EditorMode.CircleRadius:
                    case EditorMode.ArcStart:
                    case EditorMode.ArcEnd:
                    case EditorMode.ArcBulge:
                        Cursor = Cursors.Crosshair;
                        break;

                    default:
                        Cursor = Cursors.Move;
                        break;
                }

                // Uses the mode just stored, so the buttons reflect the new state.
                _resources.UpdateButtons(Mode, DescribeSelection());
                Invalidate();
            }
        }

        /// <summary>
        /// Null whenever Mode is None; drawing, dragging and scrubbing all read their clicks from
        /// here.
        /// </summary>
        private MouseRecord _record = null;

        private static bool OnMac => HostUtils.RunningOnOSX;
        /// <summary>
        /// Scrubbing needs a modifier held at press time: Shift on macOS, Control elsewhere.
        /// </summary>
        private static bool CanYank
        {
            get
            {
                if (OnMac)
                {
                    return Keyboard.Modifiers.IsShift();
                }
                else
                {
                    return Keyboard.Modifiers.IsControl();
                }
            }
        }

        /// <summary>
        /// Single-letter shortcuts call the same handlers as the buttons, passing null because
        /// those handlers ignore their arguments. Any key not listed returns without marking the
        /// event handled, so it can reach other handlers.
        /// </summary>
        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            // Every combination with Control goes to the Ctrl shortcuts, so letters like A mean
            // "select all" there rather than "arc".
            if (e.Modifiers.HasControl())
            {
                MouseDownCtrlKeyDownHandler(e);
                return;
            }

            switch (e.Key)
            {
                case Keys.P:
                    NodeClickHandler(null, null);
                    break;

                case Keys.L:
                    LineClickHandler(null, null);
                    break;

                case Keys.C:
                    CircleClickHandler(null, null);
                    break;

                case Keys.A:
                    ArcClickHandler(null, null);
                    break;

                case Keys.H:
                    HorizontalClickHandler(null, null);
                    break;

                case Keys.V:
                    VerticalClickHandler(null, null);
                    break;

                case Keys.Q:
                    EqualLengthClickHandler(null, null);
                    break;

                // Escape backs out one level: it cancels a drag, then any other mode, and only in
                // None mode clears the selection.
                case Keys.Escape:
                    {
                        this.Invalidate();

                        // Cancelling a drag puts back the committed system and leaves Mode None,
                        // so the following mouse up has nothing to commit.
                        if (Mode == EditorMode.Dragging)
                        {
                            CurrentSystem = UnderlyingSystem;

                            if (AutoSolve) BeginSolve();

                            Mode = EditorMode.None;
                        }
                        else if (Mode != EditorMode.None)
                        {
                            Mode = EditorMode.None;
                        }
                        else
                        {
                            NodeSelection.Clear();
                            EdgeSelection.Clear();
                            GoalSelection.Clear();
                            Invalidate();
                        }

                        e.Handled = true;
                    }
                    break;

                // Deletes every selected node, edge and goal in a single Remove call, so one undo
                // step restores them all.
                case Keys.Delete:
                case Keys.Backspace:
                    {
                        var cs = CurrentSystem;
                        if (cs != null)
                        {
                            List<Guid> ents = new List<Guid>();
                            ents.AddRange(NodeSelection);
                            ents.AddRange(EdgeSelection);
                            ents.AddRange(GoalSelection);

                            // The sets are cleared before removal, so no id of a deleted item
                            // stays selected.
                            NodeSelection.Clear();
                            EdgeSelection.Clear();
                            GoalSelection.Clear();

                            if (ents.Count > 0)
                            {
                                // Committed only when Remove returned a different system, so
                                // pressing Delete with ids that match nothing adds no undo entry.
                                var deleted = cs.Remove(ents.ToArray());
                                if (deleted != cs)
                                {
                                    UnderlyingSystem = deleted;
                                }
                            }
                        }

                        Invalidate();
                        e.Handled = true;
                    }
                    break;

                default:
                    return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Ctrl+A selects everything in CurrentSystem, Ctrl+D deselects all, Ctrl+Z and Ctrl+Y undo
        /// and redo. Other Ctrl combinations are left unhandled.
        /// </summary>
        private void MouseDownCtrlKeyDownHandler(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Keys.A:
                    {
                        var cs = CurrentSystem;
                        if (cs != null)
                        {
                            for (int i = 0; i < cs.NodeCount; i++)
                            {
                                NodeSelection.Add(cs.NodeAt(i).Id);
                            }

                            for (int i = 0; i < cs.EdgeCount; i++)
                            {
                                EdgeSelection.Add(cs.EdgeAt(i).Id);
                            }

                            for (int i = 0; i < cs.GoalCount; i++)
                            {
                                GoalSelection.Add(cs.GoalAt(i).Id);
                            }

                            _resources.UpdateButtons(Mode, DescribeSelection());
                            Invalidate();
                        }

                        e.Handled = true;
                    }
                    break;

                case Keys.D:
                    {
                        if (CurrentSystem != null)
                        {
                            NodeSelection.Clear();
                            EdgeSelection.Clear();
                            GoalSelection.Clear();

                            _resources.UpdateButtons(Mode, DescribeSelection());
                            Invalidate();
                        }

                        e.Handled = true;
                    }
                    break;

                // Undo moves the undo list's current entry directly, bypassing the
                // UnderlyingSystem setter, so CurrentSystem and the solve must be updated here by
                // hand.
                case Keys.Z:
                    {
                        if (_undo.CanUndo)
                        {
                            _undo.PerformUndo();
                            _resources.UpdateButtons(Mode, DescribeSelection());
                            CurrentSystem = UnderlyingSystem;

                            if (AutoSolve) BeginSolve();

                            Invalidate();
                        }

                        e.Handled = true;
                    }
                    break;

                // Redo follows the same steps as undo in the other direction.
                case Keys.Y:
                    {
                        if (_undo.CanRedo)
                        {
                            _undo.PerformRedo();
                            _resources.UpdateButtons(Mode, DescribeSelection());
                            CurrentSystem = UnderlyingSystem;

                            if (AutoSolve) BeginSolve();

                            Invalidate();
                        }

                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the primary button starts gestures; other buttons are ignored here.
        /// </summary>
        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            var button = e.Buttons;
            switch (button)
            {
                case MouseButtons.Primary:
                    MouseDownHandlerPrimary(e);
                    break;
            }
        }

        /// <summary>
        /// In None mode the press becomes a scrub, a drag or a selection; in drawing modes it
        /// records the next click and either moves to the next step of the chain or commits with
        /// AddCurrentPick.
        /// </summary>
        private void MouseDownHandlerPrimary(MouseEventArgs e)
        {
            switch (Mode)
            {
                case EditorMode.None:
                    // Try initiating a yank first.
                    if (YankBegin(e.Location))
                    {
                    }
                    // If no yank, try initiating a drag.
                    else if (PickSelect(e.Location))
                    {
                    }
                    // If no yank or drag, rubber-band select.
                    else
                    {
                        DeselectAll();
                        _resources.UpdateButtons(Mode, DescribeSelection());

                        BeginWindowSelect();
                    }
                    break;

                // Point clicks are recorded without node or grid snapping, unlike the edge tools
                // below.
                case EditorMode.Point:
                    _record?.AddClick(e.Location);
                    AddCurrentPick();
                    break;

                // Edge tool clicks are snapped to a nearby node or, when enabled, to the grid
                // before being recorded.
                case EditorMode.LineStart:
                    _record?.AddClick(PullAndSnap(e.Location));
                    Mode = EditorMode.LineEnd;
                    break;

                case EditorMode.LineEnd:
                    _record?.AddClick(PullAndSnap(e.Location));
                    AddCurrentPick();
                    break;

                case EditorMode.CircleCentre:
                    _record?.AddClick(PullAndSnap(e.Location));
                    Mode = EditorMode.CircleRadius;
                    break;

                case EditorMode.CircleRadius:
                    _record?.AddClick(PullAndSnap(e.Location));
                    AddCurrentPick();
                    break;

                case EditorMode.ArcStart:
                    _record?.AddClick(PullAndSnap(e.Location));
                    Mode = EditorMode.ArcEnd;
                    break;

                case EditorMode.ArcEnd:
                    _record?.AddClick(PullAndSnap(e.Location));
                    Mode = EditorMode.ArcBulge;
                    break;

                case EditorMode.ArcBulge:
                    _record?.AddClick(PullAndSnap(e.Location));
                    AddCurrentPick();
                    break;
            }

            Invalidate();
        }

        /// <summary>
        /// Moves turn Begin states into Dragging or Yanking, drive the active drag or scrub, and
        /// update the snapped cursor used by drawing previews.
        /// </summary>
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            // Recorded before any mode checks, so a record always knows the latest raw cursor,
            // even in modes this handler otherwise ignores.
            if (_record != null) _record.Move = e.Location;

            if (Mode == EditorMode.None) return;
            // The drag set is collected on the first move after the press: selected nodes plus
            // both end nodes of every selected edge.
            if (Mode == EditorMode.BeginDrag)
            {
                var cs = CurrentSystem;
                void Add(Guid id)
                {
                    if (id != Guid.Empty && cs.FindNode(id, out var node) >= 0)
                        _record.AddDragNode(node);
                }

                if (cs is null)
                {
                    Mode = EditorMode.None;
                    return;
                }

                // Setting Dragging keeps the record created at BeginDrag, so click 0 is still the
                // press point.
                Mode = EditorMode.Dragging;

                foreach (var nid in NodeSelection) Add(nid);
                foreach (var eid in EdgeSelection)
                {
                    if (cs.FindEdge(eid, out var e2) >= 0)
                    {
                        Add(e2.NodeA);
                        Add(e2.NodeB);
                    }
                }
            }

            if (Mode == EditorMode.Dragging)
            {
                DragHandler(e);
                return;
            }

            // The first move after a label press turns it into a real scrub; without a system it
            // is abandoned.
            if (Mode == EditorMode.BeginYank)
            {
                if (CurrentSystem is null)
                {
                    Mode = EditorMode.None;
                    return;
                }

                Mode = EditorMode.Yanking;
            }

            if (Mode == EditorMode.Yanking)
            {
                YankHandler(e);
                return;
            }

            switch (Mode)
            {
                case EditorMode.LineStart:
                case EditorMode.LineEnd:
                case EditorMode.CircleCentre:
                case EditorMode.CircleRadius:
                case EditorMode.ArcStart:
                case EditorMode.ArcEnd:
                case EditorMode.ArcBulge:
                    // The preview cursor is snapped in grid space and converted back to pixels, so
                    // the rubber-band line or circle ends exactly where the next click would land.
                    if (_record != null) _record.Move = Push(PullAndSnap(e.Location));
                    break;
            }

            Invalidate();
        }

        /// <summary>
        /// Moves every drag node by the cursor's offset from the press point and publishes the
        /// result as CurrentSystem only; nothing is committed until mouse up.
        /// </summary>
        private void DragHandler(MouseEventArgs e)
        {
            var record = _record;
            if (record is null) return;

            if (record.DragNodeCount > 0)
            {
                // For example, a press at (1, 1) and a cursor at (3, 2) in grid coordinates give
                // an offset of (2, 1), so a node that started at (0, 0) is placed at (2, 1).
                Vector2d move = Pull(e.Location) - record.Click2d(0);

                var cs = CurrentSystem;
                List<Node> nodes = new List<Node>();
                for (int i = 0; i < record.DragNodeCount; i++)
                {
                    var node = record.DragNode(i);
                    // Positions are derived from the locations captured when the drag began, not
                    // from the previous move, so errors do not build up. Each dragged node is made
                    // fixed and keeps its id, so the solver moves the rest of the system around
                    // it.
                    node = Node.CreateFixed(node.Location + move, node.Id);

                    nodes.Add(node);
                }

                cs = cs.ReplaceNodes(nodes);
                CurrentSystem = cs;

                // Each move restarts the solver, which cancels the solve started by the previous
                // move.
                if (AutoSolve) BeginSolve();
            }

            Invalidate();
        }

        /// <summary>
        /// Ends a drag by rebuilding each dragged node from its pre-drag version at its current
        /// location, so the temporary fixed state is dropped and the node's own type returns, then
        /// commits.
        /// </summary>
        private void DragEndHandler(MouseEventArgs e)
        {
            var record = _record;
            if (record is null) return;

            var cs = CurrentSystem;

            List<Node> nodes = new List<Node>();
            for (int i = 0; i < record.DragNodeCount; i++)
            {
                var node = record.DragNode(i);
                if (cs.FindNode(node.Id, out var current) >= 0)
                {
                    // Starting from the node captured at drag start keeps its original type and
                    // other properties; only the location comes from the live system.
                    var newNode = node.WithLocation(current.Location);
                    nodes.Add(newNode);
                }
            }

            cs = cs.ReplaceNodes(nodes);
            UnderlyingSystem = cs;

            Invalidate();
        }

        /// <summary>
        /// Sets the scrubbed goal's value from the horizontal distance between the cursor and the
        /// press point, in whole 5-pixel steps, and publishes it without committing.
        /// </summary>
        private void YankHandler(MouseEventArgs e)
        {
            var record = _record;
            if (record is null) return;

            // Modify the yank goal by an increment.
            var goal = record.YankGoal;
            if (goal != null)
            {
                float pixelDifference = e.Location.X - Push(record.Click2d(0)).X;
                // The cast truncates toward zero: with a step of 0.1, 23 pixels to the right gives
                // 4 steps and +0.4, and 7 pixels to the left gives −1 step and −0.1.
                decimal increment = record.YankIncrement * (int)(pixelDifference / 5); // 5-pixel steps.

                decimal newValue = record.YankAnchor + increment;

                var cs = CurrentSystem;
                var newCs = cs.ReplaceGoalValue(goal.Id, (Value)newValue);
                // Returning before BeginSolve avoids restarting the solver on moves within the
                // same 5-pixel step.
                if (cs == newCs) return; // No change? Don't get excited here.

                CurrentSystem = newCs;

                if (AutoSolve) BeginSolve();
            }

            Invalidate();
        }

        /// <summary>
        /// Commits whatever CurrentSystem holds at release, which includes the scrubbed value and
        /// any solver progress made since.
        /// </summary>
        private void YankEndHandler(MouseEventArgs e)
        {
            var record = _record;
            if (record is null) return;

            var cs = CurrentSystem;

            UnderlyingSystem = cs;

            Invalidate();
        }

        /// <summary>
        /// Reads the field rather than the property and commits only gestures that actually moved;
        /// a press and release without movement just returns to None.
        /// </summary>
        private void MouseUpHandler(object sender, MouseEventArgs e)
        {
            switch (_mode)
            {
                case EditorMode.BeginDrag:
                case EditorMode.BeginYank:
                    Mode = EditorMode.None;
                    break;

                case EditorMode.Dragging:
                    DragEndHandler(e);
                    Mode = EditorMode.None;
                    break;

                case EditorMode.Yanking:
                    YankEndHandler(e);
                    Mode = EditorMode.None;
                    break;
            }
        }

        /// <summary>
        /// A double click on a dimension label edits its value; failing that, on a node toggles
        /// whether it is fixed; failing that, on an edge toggles its construction flag. Only the
        /// first match acts.
        /// </summary>
        private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
        {
            if (e.Buttons == MouseButtons.Primary)
            {
                var system = CurrentSystem;
                Point2d point = Pull(e.Location);

                // Handle dimension value editing.
                if (HandleDimDoubleClick(system, point)) { return; }
                // Handle node fixing.
                if (HandleNodeDoubleClick(system, point)) { return; }
                // Handle edge construction flag.
                if (HandleEdgeDoubleClick(system, point)) { return; }

                return;
            }
        }

        /// <summary>
        /// The grid point is converted back to pixels because labels are hit-tested in screen
        /// space. The dimensions are walked from last to first and the first whose edit is accepted
        /// is committed.
        /// </summary>
        private bool HandleDimDoubleClick(ConstraintSystem system, Point2d point)
        {
            var pointUI = Push(point);
            for (int i = _dims.Count - 1; i >= 0; i--)
            {
                if (_dims[i].IsOnLabel(pointUI) && _dims[i].EditValue(out var newValue))
                {
                    // The edit is applied to CurrentSystem, so committing also keeps the solver's
                    // positions.
                    UnderlyingSystem = CurrentSystem.ReplaceGoalValue(_dims[i].Goal.Id, newValue);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Works by index, which NodeAt returns for the node under the point, and commits the
        /// toggled system.
        /// </summary>
        private bool HandleNodeDoubleClick(ConstraintSystem system, Point2d point)
        {
            int nodeIndex = system.NodeAt(point, NodePickRadius, out var node);
            if (nodeIndex >= 0)
            {
                system = system.ToggleNodeFixing(nodeIndex);
                UnderlyingSystem = system;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Construction edges are drawn dashed and thinner by EdgePen.
        /// </summary>
        private bool HandleEdgeDoubleClick(ConstraintSystem system, Point2d point)
        {
            int edgeIndex = system.EdgeAt(point, EdgePickRadius, out var edge);
            if (edgeIndex >= 0)
            {
                system = system.ToggleEdgeConstruction(edgeIndex);
                UnderlyingSystem = system;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rubber-band selection changes the selection sets, so the buttons are refreshed to match.
        /// </summary>
        private void WindowSelectHandler(object sender, WindowSelectionEventArgs e)
        {
            _resources.UpdateButtons(Mode, DescribeSelection());
        }

        /// <summary>
        /// Grid to control pixels. Push and Pull depend on _grid, which DrawGrid replaces on every
        /// paint, so they use the view as of the last paint.
        /// </summary>
        private PointF Push(Point2d point)
        {
            _grid.GridToControl(point.X, point.Y, out var x, out var y);
            return new PointF((float)x, (float)y);
        }

        /// <summary>
        /// Control pixels to grid coordinates, the inverse of Push.
        /// </summary>
        private Point2d Pull(PointF point)
        {
            _grid.ControlToGrid(point.X, point.Y, out var x, out var y);
            return new Point2d(x, y);
        }

        /// <summary>
        /// Snaps a click to an existing node within pick range first; only when none is near, and
        /// grid snapping is on, are the coordinates passed through Maths.Multiple with the spacing
        /// the grid resolves. Without a current system the point is returned unsnapped.
        /// </summary>
        private Point2d PullAndSnap(PointF point)
        {
            var pt = Pull(point);

            var cs = CurrentSystem;
            if (cs != null)
            {
                if (cs.NodeAt(pt, NodePickRadius, out var node) >= 0)
                {
                    pt = node.Location;
                }
                else
                {
                    if (SnapToGrid && _grid.ResolveSnapping(out var u, out var v))
                    {
                        pt.X = Maths.Multiple(pt.X, u);
                        pt.Y = Maths.Multiple(pt.Y, v);
                    }
                }
            }

            return pt;
        }

        #endregion


        #region UI Scaling Drawing Code

        /// <summary>
        /// Size of one screen pixel in grid units. At a ZoomInverse of 1 a pixel is 0.02 units, so
        /// the 5-pixel NodePickRadius is 0.1 units.
        /// </summary>
        private double PixelSize => 0.02 * Projection.ZoomInverse;
        private float NodeSizeUI => 5.0f;
        private float EdgeSizeUI => 3.0f;

        private double NodeSize => PixelSize * NodeSizeUI;
        private double NodePickRadius => PixelSize * NodeSizeUI;
        private double EdgeSize => PixelSize * EdgeSizeUI;
        /// <summary>
        /// Edge picking reaches one pixel beyond the 3-pixel stroke, 4 pixels in all, or 0.08 units
        /// at a ZoomInverse of 1.
        /// </summary>
        private double EdgePickRadius => PixelSize * (EdgeSizeUI + 1);

        #endregion

        #region Drawing

        /// <summary>
        /// Set only for the duration of a paint; the DrawEdge and DrawNode helpers check it and do
        /// nothing outside one.
        /// </summary>
        private ControlGraphics _graphics;
        private OrthoGrid _grid;

        /// <summary>
        /// Draws in layers: grid first, then geometry and goals, then the solver counter, and the
        /// tool previews last so they sit on top.
        /// </summary>
        private void DrawHandler(object sender, ControlDrawEventArgs e)
        {
            _graphics = e.Graphics;

            DrawGrid(e.Graphics);
            DrawSystem(e.Graphics);
            DrawStatistics(e.Graphics);
            DrawUI(e.Graphics);

            _graphics = null;
        }

        /// <summary>
        /// A fresh grid is taken each paint and fitted to the control bounds, the projection origin
        /// and cells 50 pixels wide at zoom 1, so Push and Pull follow pans and zooms.
        /// </summary>
        private void DrawGrid(ControlGraphics cg)
        {
            _grid = OrthoGrid.DefaultTight;
            _grid.Setup(cg.AssociatedControl.InnerBounds, Projection.Origin,
                        new SizeF(Projection.Zoom * 50.0f, Projection.Zoom * 50.0f));
            _grid.Draw(cg.ControlContext, GridElements.All);
        }

        /// <summary>
        /// Off by default; PullAndSnap reads it but the class contains no code that turns it on.
        /// </summary>
        private bool SnapToGrid
        {
            get;
            set;
        }

        /// <summary>
        /// Edges are drawn first, nodes on top of them and goal markers on top of both.
        /// </summary>
        private void DrawSystem(ControlGraphics cg)
        {
            var system = CurrentSystem;
            if (system is null) return;

            DrawEdges(system, cg.Control);
            DrawNodes(system, cg.Control);
            DrawGoals(system, cg.Control);
        }

        /// <summary>
        /// Two passes over the edges so that selected ones are always painted over unselected ones.
        /// Edges whose curve resolves to Nothing are skipped.
        /// </summary>
        private void DrawEdges(ConstraintSystem system, Graphics graphics)
        {
            // Draw the unselected edges first so selected edges are highlighted.
            for (int i = 0; i < system.EdgeCount; i++)
            {
                var edge = system.EdgeAt(i);
                if (EdgeSelection.Contains(edge.Id)) continue;

                var curve = system.EdgeCurve(edge);
                if (curve.Type == EdgeType.Nothing) continue;

                DrawEdge(curve, false, false, edge.Construction);
            }

            // Now draw the selected edges, highlighted.
            for (int i = 0; i < system.EdgeCount; i++)
            {
                var edge = system.EdgeAt(i);
                if (!EdgeSelection.Contains(edge.Id)) continue;

                var curve = system.EdgeCurve(edge);
                if (curve.Type == EdgeType.Nothing) continue;

                DrawEdge(curve, true, false, edge.Construction);
            }
        }

        /// <summary>
        /// Selection takes precedence over the tentative state. The caller owns the pen and
        /// disposes it.
        /// </summary>
        private Pen EdgePen(bool selected, bool tentative, bool construction)
        {
            Color tint = OpenColor.Gray7;
            if (selected) tint = OpenColor.Yellow7;
            else if (tentative) tint = OpenColor.Blue7;

            var pen = new Pen(tint, thickness: EdgeSizeUI);
            if (construction)
            {
                // Construction edges drop from 3 to 1.5 pixels and use a dash pattern of 2 on, 3
                // off.
                pen.Thickness -= 1.5f;
                pen.SetDash(2f, 3f);
            }
            return pen;
        }

        /// <summary>
        /// Converts a system curve into a screen-space line, circle or three-point arc and draws it
        /// with the matching overload. Curves of any other type are not drawn.
        /// </summary>
        private void DrawEdge(Curve curve, bool selected, bool tentative, bool construction)
        {
            if (curve.Type == EdgeType.Line)
            {
                var line = curve.ToLine();
                DrawEdge(new LineF(Push(line.From.To2d()), Push(line.To.To2d())), selected, tentative, construction);
            }
            else if (curve.Type == EdgeType.Circle)
            {
                var circle = curve.ToCircle();
                PointF centre = Push(circle.Center.To2d());
                // The radius is measured in pixels as the distance from the centre to the point at
                // angle 0, so it follows the current zoom.
                PointF point = Push(circle.PointAt(0.0).To2d());
                DrawEdge(new CircleF(centre, centre.Distance(point)), selected, tentative, construction);
            }
            else if (curve.Type == EdgeType.Arc)
            {
                var arc = curve.ToArc();
                PointF start = Push(arc.StartPoint.To2d());
                PointF middle = Push(arc.MidPoint.To2d());
                PointF end = Push(arc.EndPoint.To2d());
                DrawEdge(ArcF.CreateThreePoint(start, middle, end), selected, tentative, construction);
            }
        }

        /// <summary>
        /// Lines shorter than one pixel are skipped.
        /// </summary>
        private void DrawEdge(LineF line, bool selected, bool tentative, bool construction)
        {
            if (line.Length < 1.0f) return;

            var graphics = _graphics?.Control;
            if (graphics is null) return;

            using (var pen = EdgePen(selected, tentative, construction))
            {
                graphics.DrawLine(pen, line);
            }

        }

        private void DrawEdge(CircleF circle, bool selected, bool tentative, bool construction)
        {
            if (circle.Radius < 1.0f) return;

            var graphics = _graphics?.Control;
            if (graphics is null) return;

            using (var pen = EdgePen(selected, tentative, construction))
            {
                graphics.DrawCircle(pen, circle);
            }
        }

        /// <summary>
        /// Arcs under one pixel in radius or in length are skipped, which also skips degenerate
        /// arcs.
        /// </summary>
        private void DrawEdge(ArcF arc, bool selected, bool tentative, bool construction)
        {
            if (arc.Radius < 1.0f) return;
            if (arc.Length < 1.0f) return;

            var graphics = _graphics?.Control;
            if (graphics is null) return;

            using (var pen = EdgePen(selected, tentative, construction))
            {
                graphics.DrawArc(pen, arc);
            }
        }

        /// <summary>
        /// Skips invalid locations and nodes outside the visible bounds, then picks colours by
        /// selection state and a symbol by node type.
        /// </summary>
        private void DrawNode(Point2d location, NodeType type, bool selected, bool tentative)
        {
            if (!location.IsValid) return;

            var loc = Push(location);
            if (!(InnerBounds.Contains(loc))) return;

            var graphics = _graphics?.Control;
            if (graphics is null) return;

            Color fill = OpenColor.Gray0;
            Color stroke = OpenColor.Gray7;

            if (selected)
            {
                fill = OpenColor.Yellow3;
                stroke = OpenColor.Yellow7;
            }
            else if (tentative)
            {
                fill = OpenColor.Blue2;
                stroke = OpenColor.Blue7;
            }

            switch (type)
            {
                // The origin is an 8-pixel cross: a 6-pixel stroke first, then a 2-pixel fill line
                // over it, giving an outlined look.
                case NodeType.Origin:
                    using (var p2 = new Pen(stroke, 6.0f))
                    using (var p1 = new Pen(fill, thickness: 2.0f))
                    {
                        graphics.DrawLine(p2, loc.Move(-4.0f, 0.0f), loc.Move(+4.0f, 0.0f));
                        graphics.DrawLine(p2, loc.Move(0.0f, -4.0f), loc.Move(0.0f, +4.0f));
                        graphics.DrawLine(p1, loc.Move(-4.0f, 0.0f), loc.Move(+4.0f, 0.0f));
                        graphics.DrawLine(p1, loc.Move(0.0f, -4.0f), loc.Move(0.0f, +4.0f));
                    }
                    break;

                // Free nodes are 5-pixel-radius circles with a 2-pixel outline.
                case NodeType.Free:
                    var circle = new CircleF(loc, NodeSizeUI);
                    graphics.FillCircle(fill, circle);
                    using (var c = new Pen(stroke, 2.0f))
                    {
                        graphics.DrawCircle(c, circle);
                    }
                    break;

                // Fixed nodes are a 5-pixel diamond over an 8-pixel one, so the stroke colour
                // shows as a 3-pixel border.
                case NodeType.Fixed:
                    graphics.FillDiamond(stroke, loc, NodeSizeUI + 3.0f);
                    graphics.FillDiamond(fill, loc, NodeSizeUI);
                    break;
            }
        }

        /// <summary>
        /// Draws a pulsing halo around a free node the solver has not satisfied. Errors below 1e-4
        /// are not shown.
        /// </summary>
        private void DrawNodeError(Point2d location, double error)
        {
            if (!location.IsValid || error < 1e-4) return;

            var graphics = _graphics?.Control;
            if (graphics is null) return;

            var loc = Push(location);
            if (!(InnerBounds.Contains(loc))) return;

            // The error is treated as a distance in grid units and converted to pixels by pushing
            // an offset point; the halo is at least 6 pixels, one more than the node radius.
            var loce = Push(location + new Vector2d(error, 0));
            float radius = Math.Max(loce.Distance(loc), NodeSizeUI + 1);

            // Oscillator
            double time = DateTime.UtcNow.Millisecond * 1e-3 * 2 * Math.PI;
            // The millisecond part of the clock runs through one sine period per second, so the
            // alpha swings between 0.1 and 0.9; at 250 ms it reaches 0.9.
            time = 0.4 * Math.Sin(time) + 0.5;
            Color tint = OpenColor.Red8.WithA((float)time);

            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddCircle(new CircleF(loc, radius));
                graphics.FillMotif(path, MotifFlavour.Dots, MotifStrength.Weak, tint);
                using (var pen = new Pen(tint, 2.0f))
                {
                    graphics.DrawPath(pen, path);
                }
            }

            // Asks for another paint so the halo keeps pulsing for as long as the error persists.
            _graphics.AssociatedControl.ScheduleRedraw();
        }

        /// <summary>
        /// Error halos are drawn under all nodes, then unselected nodes, then selected ones on top.
        /// </summary>
        private void DrawNodes(ConstraintSystem system, Graphics graphics)
        {
            for (int i = 0; i < system.NodeCount; i++)
            {
                var node = system.NodeAt(i);
                if (node.Type == NodeType.Free && node.Error > 0)
                    DrawNodeError(node.Location, node.Error);
            }

            for (int i = 0; i < system.NodeCount; i++)
            {
                var node = system.NodeAt(i);
                if (NodeSelection.Contains(node.Id)) continue;

                DrawNode(node.Location, node.Type, false, false);
            }

            for (int i = 0; i < system.NodeCount; i++)
            {
                var node = system.NodeAt(i);
                if (!NodeSelection.Contains(node.Id)) continue;

                DrawNode(node.Location, node.Type, true, false);
            }
        }

        /// <summary>
        /// Rebuilt on every paint by LayoutGoals; Pick and the double-click handler read whatever
        /// the last paint left here.
        /// </summary>
        private readonly List<GoalDot> _dots = new List<GoalDot>();
        private readonly List<GoalDim> _dims = new List<GoalDim>();

        /// <summary>
        /// Turns every goal into on-screen markers: relational goals get one dot per edge, value
        /// goals get dimensions, and location goals get one dimension. Dots are then placed edge by
        /// edge.
        /// </summary>
        private void LayoutGoals(ConstraintSystem system)
        {
            _dots.Clear();
            _dims.Clear();

            foreach (var goal in system.Goals)
            {
                // Goal dots.
                switch (goal)
                {
                    case TangentGoal _:
                    case ParallelGoal _:
                    case VerticalGoal _:
                    case HorizontalGoal _:
                    case EqualLengthGoal _:
                    case PerpendicularGoal _:
                        for (int i = 0; i < goal.EdgeCount; i++)
                        {
                            _dots.Add(new GoalDot(goal, goal.Edge(i)));
                        }
                        break;

                    case WidthGoal _:
                    case HeightGoal _:
                    case LengthGoal _:
                    case RadiusGoal _:
                        for (int i = 0; i < goal.EdgeCount; i++)
                        {
                            _dims.Add(new GoalDim((GoalWithValue)goal));
                        }
                        break;

                    case LocationGoal _:
                        _dims.Add(new GoalDim((GoalWithValue)goal));
                        break;
                }
            }

            // Groups the dots by edge in the system's edge order, so all icons of one edge are
            // placed together and edges earlier in the list get first choice of free spots.
            var place = new List<GoalDot>();
            foreach (var edge in system.Edges)
            {
                foreach (var dot in _dots)
                {
                    if (dot.Edge.Id == edge.Id)
                    {
                        place.Add(dot);
                    }
                }

                if (place.Count != 0)
                {
                    LayoutGoalDots(system, edge, place);

                    place.Clear();
                }
            }
        }

        /// <summary>
        /// Icon disc radius in pixels; also used as the spacing unit for icon placement.
        /// </summary>
        const float _icon_size = 7f;

        /// <summary>
        /// Walks the candidate spots for the edge, nearest the centre first, skipping any that
        /// overlap a dot and assigning the rest in order. If candidates run out, the remaining
        /// icons keep their previous disc.
        /// </summary>
        private void LayoutGoalDots(ConstraintSystem system, Edge edge, List<GoalDot> icons)
        {
            if (icons.Count == 0) return;

            int place = 0;
            foreach (var circle in EdgeIconPositions(system, edge))
            {
                if (IsIconUnsafe(circle)) continue;

                icons[place++].Disc = circle;
                if (place >= icons.Count) break;
            }
        }

        /// <summary>
        /// Lazily yields candidate icon discs along an edge in screen space, starting at the middle
        /// and alternating outward one icon diameter at a time, up to 99 steps each way.
        /// </summary>
        private IEnumerable<CircleF> EdgeIconPositions(ConstraintSystem system, Edge edge)
        {
            var curve = system.EdgeCurve(edge);
            if (curve.Type == EdgeType.Nothing)
                yield break;

            // The end nodes are resolved so candidates too close to them can be rejected.
            system.FindNode(edge.NodeA, out var nodeA);
            system.FindNode(edge.NodeB, out var nodeB);

            var pointA = Push(nodeA.Location);
            var pointB = Push(nodeB.Location);

            // Rejects spots within 14 pixels (two icon radii) of either end node, so icons do not
            // hide the nodes.
            bool IsIconSafe(PointF p)
            {
                return p.Distance(pointA) > _icon_size * 2 && p.Distance(pointB) > _icon_size * 2;
            }

            // Seven pixels expressed in grid units, so that a step of 2 × balloonRadius is one
            // icon diameter on screen whatever the zoom.
            float balloonRadius = (float)PixelSize * _icon_size;
            const int increments = 100;

            if (curve.Type == EdgeType.Line)
            {
                var line = curve.ToLine();
                // For lines the step is the unit tangent scaled to 14 pixels in grid units,
                // applied both ways from the midpoint.
                var polarVector = line.UnitTangent * (2 * balloonRadius);
                var polarMid = line.PointAt(0.5);

                var polarSearch = Push(polarMid.To2d());
                if (IsIconSafe(polarSearch))
                {
                    yield return CircleIconAt(polarSearch);
                }

                for (int i = 1; i < increments; i++)
                {
                    {
                        var search = Push((polarMid + i * polarVector).To2d());
                        if (IsIconSafe(search))
                        {
                            yield return CircleIconAt(search);
                        }
                    }

                    {
                        var search = Push((polarMid - i * polarVector).To2d());
                        if (IsIconSafe(search))
                        {
                            yield return CircleIconAt(search);
                        }
                    }
                }
            }
            else if (curve.Type == EdgeType.Circle)
            {
                var circle = curve.ToCircle();

                // Angular step that covers one icon diameter along the circle. For example, a
                // circumference equal to 140 pixels gives 10 icon widths, so the step is 2π / 10,
                // or 36°.
                double polarIncrement = circle.Circumference / (2 * balloonRadius);
                polarIncrement = 2 * Math.PI / polarIncrement;

                {
                    // The search on circles starts at the point at parameter π and fans out both
                    // ways from there.
                    var postulate = circle.PointAt(Math.PI).To2d();
                    var search = Push(postulate);
                    if (IsIconSafe(search))
                    {
                        yield return CircleIconAt(search);
                    }
                }

                for (int i = 1; i < increments; i++)
                {
                    {
                        var postulate = circle.PointAt(Math.PI + i * polarIncrement).To2d();
                        var search = Push(postulate);
                        if (IsIconSafe(search))
                        {
                            yield return CircleIconAt(search);
                        }
                    }

                    {
                        var postulate = circle.PointAt(Math.PI - i * polarIncrement).To2d();
                        var search = Push(postulate);
                        if (IsIconSafe(search))
                        {
                            yield return CircleIconAt(search);
                        }
                    }
                }
            }
            else if (curve.Type == EdgeType.Arc)
            {
                var arc = curve.ToArc();

                // Uses the same angular step as the circle case, computed from the arc's
                // Circumference.
                double polarIncrement = arc.Circumference / (2 * balloonRadius);
                polarIncrement = 2 * Math.PI / polarIncrement;

                {
                    // On arcs the search starts at the middle of the angle domain, so the first
                    // icon sits at the arc's midpoint.
                    var postulate = arc.PointAt(arc.AngleDomain.Mid).To2d();
                    var search = Push(postulate);
                    if (IsIconSafe(search))
                    {
                        yield return CircleIconAt(search);
                    }
                }

                for (int i = 1; i < increments; i++)
                {
                    {
                        var postulate = arc.PointAt(arc.AngleDomain.Mid + i * polarIncrement).To2d();
                        var search = Push(postulate);
                        if (IsIconSafe(search))
                        {
                            yield return CircleIconAt(search);
                        }
                    }

                    {
                        var postulate = arc.PointAt(arc.AngleDomain.Mid - i * polarIncrement).To2d();
                        var search = Push(postulate);
                        if (IsIconSafe(search))
                        {
                            yield return CircleIconAt(search);
                        }
                    }
                }
            }
        }

        private static CircleF CircleIconAt(PointF p)
        {
            return new CircleF(p, _icon_size);
        }

        /// <summary>
        /// A candidate is rejected if it overlaps any dot in the list.
        /// </summary>
        private bool IsIconUnsafe(CircleF circle)
        {
            foreach (var control in _dots)
            {
                if (control.Intersects(circle)) return true;
            }

            return false;
        }

        /// <summary>
        /// Lays the goals out again, then draws connections between selected dots, dimensions, and
        /// dots, with selected items after unselected ones so they appear on top.
        /// </summary>
        private void DrawGoals(ConstraintSystem system, Graphics graphics)
        {
            LayoutGoals(system);

            var dims_unselected = new List<GoalDim>(_dims.Count);
            var dims_selected = new List<GoalDim>(_dims.Count);
            var dots_unselected = new List<GoalDot>(_dots.Count);
            var dots_selected = new List<GoalDot>(_dots.Count);

            foreach (var dim in _dims)
            {
                if (GoalSelection.Contains(dim.Goal.Id)) dims_selected.Add(dim);
                else dims_unselected.Add(dim);
            }

            foreach (var dot in _dots)
            {
                if (GoalSelection.Contains(dot.Goal.Id)) dots_selected.Add(dot);
                else dots_unselected.Add(dot);
            }

            // Each pair of selected dots that belong to the same goal is joined by a line, so a
            // selected multi-edge goal shows which edges it links.
            for (int i = 0; i < dots_selected.Count - 1; i++)
            {
                for (int j = i + 1; j < dots_selected.Count; j++)
                {
                    if (dots_selected[i].Goal.Id == dots_selected[j].Goal.Id)
                    {
                        dots_selected[i].DrawConnection(graphics, OpenColor.Yellow6, dots_selected[j]);
                    }
                }
            }

            foreach (var dim in dims_unselected)
            {
                // Dimensions are positioned every paint from the live system, 25 pixels away from
                // their geometry, using Push to reach screen space.
                dim.Update(system, 25f, Push);
                dim.Draw(graphics, OpenColor.Cyan7);
            }

            foreach (var dim in dims_selected)
            {
                dim.Update(system, 25f, Push);
                dim.Draw(graphics, OpenColor.YellowX);
            }

            foreach (var dot in dots_unselected)
            {
                // An unselected goal dot on a selected edge is still highlighted, so the goals
                // attached to a selected edge stand out.
                var color = EdgeSelection.Contains(dot.Edge.Id) ? OpenColor.Yellow9 : OpenColor.Cyan7;
                graphics.FillCircle(color, dot.Disc);
                var context = new IconContext(Context.CreateFromGraphics(graphics), dot.Disc.Bounds, color);
                dot.Goal.Icon.Draw(context);
            }

            foreach (var dot in dots_selected)
            {
                var color = OpenColor.Yellow9;
                graphics.FillCircle(color, dot.Disc);
                var context = new IconContext(Context.CreateFromGraphics(graphics), dot.Disc.Bounds, color);
                dot.Goal.Icon.Draw(context);
            }
        }

        /// <summary>
        /// Previews and labels for the gesture in progress, drawn over everything else.
        /// </summary>
        private void DrawUI(ControlGraphics cg)
        {
            DrawPicks(cg.Control);
            DrawLabel(cg.Control);
        }

        /// <summary>
        /// Draws the rubber-band shape of the active drawing tool from the recorded clicks to the
        /// cursor, and marks each recorded click as a tentative node.
        /// </summary>
        private void DrawPicks(Graphics graphics)
        {
            var record = _record;
            if (record is null) return;
            if (record.YankGoal != null) return; // During yanking, don't show any other state.

            // Clicks not yet made stay Unset, and the IsValid checks at the end skip them.
            Point2d down = Point2d.Unset;
            if (record.Clicks > 0)
            {
                down = record.Click2d(0);
            }

            Point2d click = Point2d.Unset;
            if (record.Clicks > 1)
            {
                click = record.Click2d(1);
            }

            Point2d click2 = Point2d.Unset;
            if (record.Clicks > 2)
            {
                click2 = record.Click2d(2);
            }

            // The first step of each tool has no click yet and so nothing to preview.
            switch (Mode)
            {
                case EditorMode.None:
                case EditorMode.BeginDrag:
                case EditorMode.Dragging:
                case EditorMode.LineStart:
                case EditorMode.CircleCentre:
                case EditorMode.ArcStart:
                    return;

                // The arc's second step previews the chord as a straight line, like the line tool.
                case EditorMode.LineEnd:
                case EditorMode.ArcEnd:
                    DrawEdge(new LineF(Push(down), record.Move), false, true, false);
                    break;

                // The cursor is the middle point of the preview arc, between the start and end
                // clicks. When the three points give no arc, such as when they are collinear, the
                // chord is drawn instead.
                case EditorMode.ArcBulge:
                    var arc = ArcF.CreateThreePoint(Push(down), record.Move, Push(click));
                    if (arc.IsUnset)
                    {
                        DrawEdge(new LineF(Push(down), Push(click)), false, true, false);
                    }
                    else
                    {
                        DrawEdge(arc, false, true, false);
                    }

                    break;

                // The circle's centre is the first click and its radius is the pixel distance to
                // the cursor.
                case EditorMode.CircleRadius:
                    var circle = new CircleF(Push(down), Push(down).Distance(record.Move));
                    DrawEdge(circle, false, true, false);
                    break;
            }

            // Drawn after the preview shape, so the click markers sit on top of it.
            if (down.IsValid) DrawNode(down, NodeType.Free, false, true);
            if (click.IsValid) DrawNode(click, NodeType.Free, false, true);
            if (click2.IsValid) DrawNode(click2, NodeType.Free, false, true);
        }

        /// <summary>
        /// Shows a short prompt next to the cursor naming what the next click of the active tool
        /// will set.
        /// </summary>
        private void DrawLabel(Graphics graphics)
        {
            var record = _record;
            if (record is null) return;

            string balloon = null;

            switch (Mode)
            {
                case EditorMode.Point:
                    balloon = "point"; break;

                case EditorMode.LineStart:
                case EditorMode.ArcStart:
                    balloon = "start"; break;

                case EditorMode.LineEnd:
                case EditorMode.ArcEnd:
                    balloon = "end"; break;

                case EditorMode.ArcBulge:
                    balloon = "bend"; break;

                case EditorMode.CircleCentre:
                    balloon = "centre"; break;

                case EditorMode.CircleRadius:
                    balloon = "radius"; break;
            }

            if (!string.IsNullOrWhiteSpace(balloon))
            {
                // Placed 5 pixels above the cursor so the label does not cover the click point.
                graphics.DrawBalloonLabel(record.Move.Move(0.0f, -5.0f), balloon, StandardFonts.Sans(), OpenColor.Blue7);
            }
        }

        /// <summary>
        /// While a solve is running the current iteration number is shown half-transparent in the
        /// top right corner, 5 pixels in from the edge; -1 hides it.
        /// </summary>
        private void DrawStatistics(ControlGraphics cg)
        {
            int it = _solverIteration;
            if (it >= 0)
            {
                cg.Control.DrawAnchoredText(StandardFonts.Sans(), SystemColors.ControlText.WithA(0.5f),
                                            it.ToString(),
                                            TextAnchor.UpperRight,
                                            cg.AssociatedControl.InnerBounds.TopRight.Move(-5, 1));
            }
        }

        #endregion

        /// <summary>
        /// Pushes the current mode and selection to the button resources.
        /// </summary>
        private void RefreshButtons()
        {
            _resources.UpdateButtons(Mode, DescribeSelection());
        }
    }
}
