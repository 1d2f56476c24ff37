/*
 * A 22-pixel status strip for the canvas that shows the active document's name, threading and
 * solver controls, the solution state and progress, preview and drag toggles, and animated warning
 * and error counts. It follows the canvas's active document, moving its solution-event
 * subscriptions from the old document to the new one and rebuilding the message lists when the
 * document changes or a solution stops. PerformLayout turns the control width into a set of hit
 * rectangles; drawing, hover highlighting, tooltips and click handling all test against those same
 * rectangles, so the layout has to exist before any of them runs. The solution and message fields
 * are shared between the event handlers and the draw code, and every change is followed by an
 * invalidate so the strip repaints.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper.Doc;
using Grasshopper.UI.Animation;
using Grasshopper.Extensions;
using Grasshopper.UI.Html;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Tooltip;
using Grasshopper.Parallel;
using Grasshopper.Types.Colour;
using MouseButtons = Eto.Forms.MouseButtons;

namespace Grasshopper.UI.Canvas
{
    public sealed class StatusBar : FlexControl
    {
        /// <summary>
        /// Fade targets for the test, warning and error count colours: 0 leaves the text in a
        /// low-contrast grey and 1 moves it fully to the box's accent colour.
        /// </summary>
        private Animated<float> _failUx = Animators.Finished(0.0f, duration: Duration.Normal);
        private Animated<float> _warnUx = Animators.Finished(0.0f, duration: Duration.Normal);
        private Animated<float> _testUx = Animators.Finished(0.0f, duration: Duration.Normal);

        /// <summary>
        /// Animated counts drawn as numbers, so a change in the number of messages counts up or
        /// down rather than jumping.
        /// </summary>
        private Animated<int> _failCountUx = Animators.Finished(0, duration: Duration.Normal);
        private Animated<int> _warnCountUx = Animators.Finished(0, duration: Duration.Normal);
        private Animated<int> _testCountUx = Animators.Finished(0, duration: Duration.Normal);

        /// <summary>
        /// The solution most recently reported as started for the current document; null until one
        /// starts and reset to null whenever the active document changes.
        /// </summary>
        private Solution _solution;
        /// <summary>
        /// Opacity of the progress field, raised to 1 when a solution starts and lowered to 0 when
        /// the tracked solution ends; DrawProgressField draws nothing while it is under 0.01.
        /// </summary>
        private Animated<float> _solutionUx;

        /// <summary>
        /// Each entry pairs an object with one of its messages, so an object with three errors
        /// gives three entries; these arrays are null after a wipe, which the tooltip and menu code
        /// treats as empty.
        /// </summary>
        private (IDocumentObject, Message)[] _fail;
        private (IDocumentObject, Message)[] _warn;
        private (IDocumentObject, object)[] _test;

        /// <summary>
        /// The open multithreading analysis window, or null when none is open; the window's Closing
        /// handler resets it so the menu can create a new one.
        /// </summary>
        private Form _parallelAnalysisForm;

        private readonly IIcon _thread      = AbstractIcon.FromName("StatusThread");
        private readonly IIcon _solver      = AbstractIcon.FromName("StatusSolver");
        private readonly IIcon _stateExpired= AbstractIcon.FromName("StatusExpired");
        private readonly IIcon _stateRunning= AbstractIcon.FromName("StatusRunning");
        private readonly IIcon _stateCompleted=AbstractIcon.FromName("StatusCompleted");
        private readonly IIcon _stateCancelled=AbstractIcon.FromName("StatusCancelled");
        private readonly IIcon _stateFaulted= AbstractIcon.FromName("StatusFaulted");

        /// <summary>
        /// Colour ramp with grips at 0, 4, 8 and 16, going from faint control text through stronger
        /// text and orange to red.
        /// </summary>
        private readonly Gradient _fadeTotal =
          new GripGradient(Progression.Linear, Space.Rgb,
            new[]
            {
              new GradientGrip(0, SystemColors.ControlText.WithA(0.3f)),
              new GradientGrip(4, SystemColors.ControlText.WithA(0.8f)),
              new GradientGrip(8, OpenColor.Orange9),
              new GradientGrip(16, OpenColor.Red9),
            });

        private readonly IIcon _dragShapes = AbstractIcon.FromName("StatusDrag");

        private readonly IIcon _preview = AbstractIcon.FromName("StatusPreview");
        private readonly IIcon _previewWire = AbstractIcon.FromName("StatusPreviewWire");
        private readonly IIcon _previewMesh = AbstractIcon.FromName("StatusPreviewMesh");

        /// <summary>
        /// Subscribes to canvas, control and settings events, then sets up the solution fade; the
        /// editor and its canvas must both be non-null.
        /// </summary>
        public StatusBar(Editor editor)
        {
            Editor = editor ?? throw new ArgumentNullException(nameof(editor));
            Canvas = editor.Canvas ?? throw new ArgumentNullException(nameof(Canvas));

            // The handlers for the document's solution events are attached in
            // DocumentChangedHandler, which also runs here for the document already on the canvas.
            Canvas.DocumentChanged       += DocumentChangedHandler;
            Canvas.DocumentModified      += DocumentModifiedHandler;
            // Called directly so the document already on the canvas gets its solution handlers and
            // message lists; Document is still null at this point, so nothing is detached.
            DocumentChangedHandler(Canvas, EventArgs.Empty);

            AllowPan = false;
            AllowZoom = false;
            AllowDrop = false;

            Draw += DrawHandler;
            // Box positions depend on the control width, because the message and preview boxes are
            // anchored to the right edge.
            SizeChanged += (_, __) => PerformLayout();
            SolutionServer.EnabledChanged += (_, __) => this.InvalidateSafe();
            MouseDown += MouseDownHandler;
            MouseMove += MouseMoveHandler;
            MouseLeave += MouseLeaveHandler;
            MouseHover += MouseHoverHandler;

            _solution = default;
            // A slow, delayed linear fade for the progress field, starting fully hidden.
            _solutionUx = Animators.Finished(0f, duration: Duration.Tedious, Motion.LinearDelayed);
            Height = 22;

            // Any change to the multithreading level or to the thread count of one of the three
            // levels makes the settings recompute the thread count in use.
            Settings.MultiThreading.Changed += (_, __) => Settings.ReevaluateThreadCount();
            Settings.IntenseThreads.Changed += (_, __) => Settings.ReevaluateThreadCount();
            Settings.BalancedThreads.Changed += (_, __) => Settings.ReevaluateThreadCount();
            Settings.ReducedThreads.Changed += (_, __) => Settings.ReevaluateThreadCount();
        }

        private Editor Editor { get; }
        public Canvas Canvas { get; }
        public Document Document { get; private set; }

        /// <summary>
        /// Moves the solution-event subscriptions from the previous document to the newly active
        /// one, so only the shown document's solutions drive the strip and no handler is attached
        /// twice. It returns early when the canvas still shows the same document.
        /// </summary>
        private void DocumentChangedHandler(object sender, EventArgs e)
        {
            var active = Canvas.Document;
            if (ReferenceEquals(Document, active))
                return;

            if (Document is object)
            {
                Document.Solution.SolutionStarted   -= SolutionStartedHandler;
                Document.Solution.SolutionStopped   -= SolutionStoppedHandler;
                Document.Solution.SolutionCompleted -= SolutionCompletedHandler;
                Document.Solution.SolutionFaulted   -= SolutionExceptionHandler;
                Document.Solution.SolutionCancelled -= SolutionCancelledHandler;
            }
            if (active is object)
            {
                active.Solution.SolutionStarted   += SolutionStartedHandler;
                active.Solution.SolutionStopped   += SolutionStoppedHandler;
                active.Solution.SolutionCompleted += SolutionCompletedHandler;
                active.Solution.SolutionFaulted   += SolutionExceptionHandler;
                active.Solution.SolutionCancelled += SolutionCancelledHandler;
            }

            // Any solution being tracked belongs to the old document, so it is forgotten and the
            // progress field fades out.
            _solution = null;
            _solutionUx += 0f;
            // Document has to be set before the list rebuild and layout, because both read it; the
            // file box width depends on the new document's name.
            Document = active;
            UpdateTestWarnFailLists();
            PerformLayout();
            this.InvalidateSafe();
        }

        /// <summary>
        /// Edits can change the file's display text, for example its length, so the file box is
        /// measured again before repainting.
        /// </summary>
        private void DocumentModifiedHandler(object sender, EventArgs e)
        {
            PerformLayout();
            this.InvalidateSafe();
        }

        /// <summary>
        /// Remembers which solution is running so later stop or end events can be matched to it,
        /// and fades the progress field in.
        /// </summary>
        private void SolutionStartedHandler(object sender, SolutionEventArgs e)
        {
            _solution = e.Solution;
            _solutionUx += 1f;
            this.InvalidateSafe();
        }

        /// <summary>
        /// The fade-out only happens when the stopped solution is the one being tracked, so an
        /// event from an older solution does not hide the progress of a newer one. This is the only
        /// solution event that rebuilds the warning and error lists.
        /// </summary>
        private void SolutionStoppedHandler(object sender, SolutionEventArgs e)
        {
            if (ReferenceEquals(_solution, e.Solution))
                _solutionUx += 0f;

            UpdateTestWarnFailLists();
            this.InvalidateSafe();
        }

        private void SolutionCompletedHandler(object sender, SolutionEventArgs e)
        {
            if (ReferenceEquals(_solution, e.Solution))
                _solutionUx += 0f;

            this.InvalidateSafe();
        }

        private void SolutionCancelledHandler(object sender, SolutionEventArgs e)
        {
            if (ReferenceEquals(_solution, e.Solution))
                _solutionUx += 0f;

            this.InvalidateSafe();
        }

        private void SolutionExceptionHandler(object sender, SolutionExceptionEventArgs e)
        {
            if (ReferenceEquals(_solution, e.Solution))
                _solutionUx += 0f;

            this.InvalidateSafe();
        }

        /// <summary>
        /// Clears the lists and sends every fade and count to zero, so an empty or closed document
        /// shows grey zeros.
        /// </summary>
        private void WipeTestWarnFailLists()
        {
            _test = default;
            _warn = default;
            _fail = default;

            _testUx += 0f;
            _warnUx += 0f;
            _failUx += 0f;

            _testCountUx += 0;
            _warnCountUx += 0;
            _failCountUx += 0;
        }

        /// <summary>
        /// Walks every object in the document and collects one entry per error and per warning,
        /// then sets the fades to 1 where a list has entries and animates the counts to the new
        /// totals.
        /// </summary>
        private void UpdateTestWarnFailLists()
        {
            var doc = Document;
            // With no document or no objects there is nothing to scan, and the previous lists are
            // wiped instead of being kept.
            if (doc is null || doc.Objects.Count == 0)
            {
                WipeTestWarnFailLists();
                return;
            }

            var tests = new List<(IDocumentObject obj, object state)>();
            var warns = new List<(IDocumentObject, Message)>();
            var fails = new List<(IDocumentObject, Message)>();

            foreach (var obj in doc.Objects.AllObjects)
            {
                // Objects without state, data or a message collection add nothing.
                var messages = obj.State?.Data?.Messages;
                if (messages is null)
                    continue;

                foreach (var message in messages.Errors)
                    fails.Add((obj, message));

                foreach (var message in messages.Warnings)
                    warns.Add((obj, message));
            }

            _fail = fails.ToArray();
            _warn = warns.ToArray();
            _test = tests.ToArray();

            _failUx += fails.Count == 0 ? 0f : 1f;
            _warnUx += warns.Count == 0 ? 0f : 1f;
            _testUx += tests.Count == 0 ? 0f : 1f;

            _failCountUx += fails.Count;
            _warnCountUx += warns.Count;
            _testCountUx += tests.Count;
        }

        #region tooltips and mouse

        /// <summary>
        /// Chooses the tooltip by the first box that contains the hover point, testing in the same
        /// order as the move and click handlers.
        /// </summary>
        private void MouseHoverHandler(object sender, MouseHoverEventArgs e)
        {
            if (PreviewBox.Contains(e.ControlPoint))
                Tooltip.Frame.Show(_preview, "Preview", "Enable or disable the preview of the current document.");
            else if (PreviewWireBox.Contains(e.ControlPoint))
                Tooltip.Frame.Show(_previewWire, "Preview Wires", "Enable or disable the inclusion of wire elements in the preview.");
            else if (PreviewMeshBox.Contains(e.ControlPoint))
                Tooltip.Frame.Show(_previewMesh, "Preview Meshes", "Enable or disable the inclusion of shaded mesh elements in the preview.");
            else if (DragBox.Contains(e.ControlPoint))
            {
                // The drag tooltip depends on the current mode: when dragging is on it only
                // describes switching it off, and when it is off it lists the mouse gestures, with
                // the modifier key matched to the host platform.
                if (Canvas.ViewportDragging)
                    Tooltip.Frame.Show(_dragShapes, "Drag Shapes", "Disable viewport dragging.");
                else
                    Tooltip.Frame.Show(_dragShapes, "Drag Shapes", "Enable viewport dragging of shapes in persistent data.",
                    new LazyStrings("Drag one shape", "LMB"),
                    new LazyStrings("Drag all shapes", "Shift+LMB"),
                    new LazyStrings("Drag part of shape", Rhino.Runtime.HostUtils.RunningOnOSX ? "Command+LMB" : "Ctrl+LMB"));
            }
            else if (TestBox.Contains(e.ControlPoint))
            {
                Tooltip.Frame.Show(default, "No failing tests.", "There are no tests active in the loaded document.");
            }
            else if (WarnBox.Contains(e.ControlPoint))
            {
                ShowWarningTooltip();
            }
            else if (FailBox.Contains(e.ControlPoint))
            {
                ShowErrorTooltip();
            }
            else if (FileBox.Contains(e.ControlPoint))
            {
                // The tooltip wording follows the number of documents on the canvas stack: 0 gives
                // "No Loaded Files", 1 gives "One Loaded file", and 3 gives the count spelled out
                // in English.
                var count = Canvas.DocumentStack.Count;
                string text;
                switch (count)
                {
                    case 0:
                        text = "No Loaded Files";
                        break;
                    case 1:
                        text = "One Loaded file";
                        break;
                    default:
                        text = $"{count.ToEnglishNumeral()} Loaded Files";
                        break;
                }
                Frame.Show(default, text, "Click here to see a list of all loaded files.");
            }
            else if (ThreadBox.Contains(e.ControlPoint))
            {
                Tooltip.Frame.Show(_thread, "Threading", "Inspect or modify the multi-threading properties of the Grasshopper solver.");
            }
            else if (SolverBox.Contains(e.ControlPoint))
            {
                Tooltip.Frame.Show(_solver, "Solver", "Enable or disable the system-wide solver. No changes will be computed while the solver is disabled.");
            }
            else if (StateBox.Contains(e.ControlPoint))
            {
                // Reads the field once into a local so the null check and the switch use the same
                // object.
                var solution = _solution;
                if (solution is null)
                {
                    Tooltip.Frame.Show(_stateExpired, "Blank", "No solution has yet, or is now being computed for this document.");
                    return;
                }

                // Running and Ending share one tooltip; the expired, cancelled and faulted
                // tooltips offer a click to start a new solution, matching ClickStateBox.
                switch (solution.State)
                {
                    case SolutionState.Required:
                        Tooltip.Frame.Show(_stateExpired, "Expired", "The current solution for this document has expired, and a new solution will need to be computed to reflect the current state. Click here to start a new solution.");
                        break;
                    case SolutionState.Running:
                    case SolutionState.Ending:
                        Tooltip.Frame.Show(_stateRunning, "Running", "A new solution for this document is currently being computed. Click here to cancel running solutions.");
                        break;
                    case SolutionState.Completed:
                        Tooltip.Frame.Show(_stateCompleted, "Completed", "This document has a valid, up-to-date solution.");
                        break;
                    case SolutionState.Cancelled:
                        Tooltip.Frame.Show(_stateCancelled, "Cancelled", "The most recent solution for this document was cancelled and did not complete. Click here to start a new solution.");
                        break;
                    case SolutionState.Faulted:
                        Tooltip.Frame.Show(_stateFaulted, "Faulted", "The most recent solution for this document failed to complete successfully due to one or more unhandled errors. Click here to start a new solution.");
                        break;
                }
            }
        }

        /// <summary>
        /// Lists at most the first 10 warning texts. With 13 warnings, for example, the tooltip
        /// shows ten lines, then "(and 3 more …)", under a heading with the count spelled out.
        /// </summary>
        private void ShowWarningTooltip()
        {
            var warns = _warn;
            if (warns.IsNullOrEmpty())
            {
                Frame.Show(default, "No warnings.", "There are no warnings in this file.");
                return;
            }

            var lazy = new List<LazyStrings>();
            for (var i = 0; i < Math.Min(10, warns.Length); i++)
            {
                lazy.Add(new LazyStrings(warns[i].Item2.Text, null));
            }

            if (warns.Length > 10)
            {
                lazy.Add(new LazyStrings($"(and {warns.Length - 10} more …)", null));
            }

            if (warns.Length == 1)
            {
                Frame.Show(default, "One warning.", "This file contains a single warning.", lazy.ToArray());
            }
            else
            {
                Frame.Show(default, $"{warns.Length.ToEnglishNumeral()} warnings.", $"This file contains {warns.Length} warnings.", lazy.ToArray());
            }
        }

        /// <summary>
        /// Same scheme as the warning tooltip: at most 10 error texts plus a line giving how many
        /// more there are, with a singular heading when there is exactly one error.
        /// </summary>
        private void ShowErrorTooltip()
        {
            var fails = _fail;
            if (fails.IsNullOrEmpty())
            {
                Frame.Show(default, "No errors.", "There are no errors in this file.");
                return;
            }

            var lazy = new List<LazyStrings>();
            for (var i = 0; i < Math.Min(10, fails.Length); i++)
            {
                lazy.Add(new LazyStrings(fails[i].Item2.Text, null));
            }

            if (fails.Length > 10)
            {
                lazy.Add(new LazyStrings($"(and {fails.Length - 10} more …)", null));
            }

            if (fails.Length == 1)
            {
                Frame.Show(default, "One error.", "This file contains a single error.", lazy.ToArray());
            }
            else
            {
                Frame.Show(default, $"{fails.Length.ToEnglishNumeral()} errors.", $"This file contains {fails.Length} errors.", lazy.ToArray());
            }
        }

        /// <summary>
        /// Highlights the box under the mouse. Over the file or progress box the current highlight
        /// is left as it is; anywhere outside all boxes it is cleared.
        /// </summary>
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (PreviewBox.Contains(e.Location))
                HoverBox = PreviewBox;
            else if (PreviewWireBox.Contains(e.Location))
                HoverBox = PreviewWireBox;
            else if (PreviewMeshBox.Contains(e.Location))
                HoverBox = PreviewMeshBox;
            else if (DragBox.Contains(e.Location))
                HoverBox = DragBox;
            else if (TestBox.Contains(e.Location))
                HoverBox = TestBox;
            else if (WarnBox.Contains(e.Location))
                HoverBox = WarnBox;
            else if (FailBox.Contains(e.Location))
                HoverBox = FailBox;
            else if (ThreadBox.Contains(e.Location))
                HoverBox = ThreadBox;
            else if (SolverBox.Contains(e.Location))
                HoverBox = SolverBox;
            else if (StateBox.Contains(e.Location))
                HoverBox = StateBox;
            else if (!FileBox.Contains(e.Location) && !ProgressBox.Contains(e.Location))
                HoverBox = RectangleF.Empty;
        }

        private void MouseLeaveHandler(object sender, MouseEventArgs e) => HoverBox = RectangleF.Empty;

        /// <summary>
        /// The setter ignores an unchanged value, so mouse moves inside one box do not trigger
        /// repaints.
        /// </summary>
        private RectangleF HoverBox
        {
            get => _hover;
            set
            {
                if (value.Equals(_hover)) return;

                _hover = value;
                Invalidate();
            }
        }
        private RectangleF _hover;

        /// <summary>
        /// Dispatches a click by box in the same order as hover; after any click, inside a box or
        /// not, the control is invalidated so toggled states are redrawn.
        /// </summary>
        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            if (PreviewBox.Contains(e.Location))
            {
                // Preview flags belong to the document; the Rhino viewport is redrawn straight
                // away so the change shows there, and nothing happens if no Rhino document is
                // active.
                Document.Preview.Enabled = !Document.Preview.Enabled;
                RhinoDoc.ActiveDoc?.Redraw();
            }
            else if (PreviewWireBox.Contains(e.Location))
            {
                Document.Preview.DrawWires = !Document.Preview.DrawWires;
                RhinoDoc.ActiveDoc?.Redraw();
            }
            else if (PreviewMeshBox.Contains(e.Location))
            {
                Document.Preview.DrawMeshes = !Document.Preview.DrawMeshes;
                RhinoDoc.ActiveDoc?.Redraw();
            }
            else if (DragBox.Contains(e.Location))
            {
                ToggleDrag();
            }
            else if (TestBox.Contains(e.Location))
            {
                ShowTestMenu(e);
            }
            else if (WarnBox.Contains(e.Location))
            {
                ShowWarnMenu(e);
            }
            else if (FailBox.Contains(e.Location))
            {
                ShowFailMenu(e);
            }
            else if (ThreadBox.Contains(e.Location))
            {
                ShowThreadMenu();
            }
            else if (SolverBox.Contains(e.Location))
            {
                ToggleSolutionLock();
            }
            else if (StateBox.Contains(e.Location))
            {
                ClickStateBox();
            }
            else if (FileBox.Contains(e.Location))
            {
                ClickFileBox();
            }

            Invalidate();
        }

        private void ToggleDrag()
        {
            Canvas.ViewportDragging = !Canvas.ViewportDragging;
        }

        /// <summary>
        /// Builds a context menu with an analysis-window toggle, a separator, and three radio-like
        /// checks for the thread level, where 3, 2 and 1 stand for Intense, Balanced and Reduced.
        /// </summary>
        private void ShowThreadMenu()
        {
            var menu = new ContextMenu
            {
                Items =
                {
                    {
                        Cmd.CreateCheck($"Analysis…", $"Show the multi-threading analysis window.", _parallelAnalysisForm != null, (sender, e) =>
                        {
                            // A second click on the checked item closes the open window instead of
                            // opening another one.
                            if (_parallelAnalysisForm != null)
                            {
                                _parallelAnalysisForm.Close();
                                _parallelAnalysisForm = null;
                                return;
                            }

                            var analysis = new ParallelPerformanceControl();
                            _parallelAnalysisForm = new Form
                            {
                                Title = "Multithreading Analysis",
                                ShowInTaskbar = false,
                                Width = 650,
                                Height = 450,
                                Maximizable = false,
                                Minimizable = false,
                                Content = analysis,
                                Owner = ParentWindow,
                            };
                            // Clearing the field when the window closes by other means keeps the
                            // menu check and the toggle in step with the real window.
                            _parallelAnalysisForm.Closing += (_, __) => _parallelAnalysisForm = null;
                            _parallelAnalysisForm.Show();
                        }),
                        0
                    }
                }
            };

            void HighHandler(object sender, EventArgs e) => Settings.MultiThreading.Value = 3;
            void MediumHandler(object sender, EventArgs e) => Settings.MultiThreading.Value = 2;
            void LowHandler(object sender, EventArgs e) => Settings.MultiThreading.Value = 1;

            menu.Items.AddSeparator();
            menu.Items.Add(Cmd.CreateCheck("Intense", "Use as many threads as there are logical processors on this computer.",
              (Settings.MultiThreading.Value == 3), HighHandler));
            menu.Items.Add(Cmd.CreateCheck("Balanced", "Use half as many threads as there are logical processors on this computer.",
              (Settings.MultiThreading.Value == 2), MediumHandler));
            menu.Items.Add(Cmd.CreateCheck("Reduced", "Use only a small number of threads.", (Settings.MultiThreading.Value == 1),
              LowHandler));
            menu.Show();
        }

        /// <summary>
        /// Switches the solver for the whole system; turning it off also stops the current
        /// document's solution, and turning it on starts one straight away.
        /// </summary>
        private void ToggleSolutionLock()
        {
            if (SolutionServer.EnableSolutions)
            {
                SolutionServer.EnableSolutions = false;
                Document.Solution.Stop();
            }
            else
            {
                SolutionServer.EnableSolutions = true;
                Document.Solution.Start();
            }
        }

        /// <summary>
        /// With no solution tracked the state counts as Required, so a click starts a solution;
        /// running or ending solutions are stopped, and every other state starts a new one.
        /// </summary>
        private void ClickStateBox()
        {
            switch (_solution?.State ?? SolutionState.Required)
            {
                case SolutionState.Required:
                case SolutionState.Completed:
                case SolutionState.Cancelled:
                case SolutionState.Faulted:
                    Document?.Solution.Start();
                    break;
                case SolutionState.Running:
                case SolutionState.Ending:
                    Document?.Solution.Stop();
                    break;
            }
        }

        /// <summary>
        /// Opens a borderless popup above the file box with one panel per document on the stack. A
        /// primary click on a panel makes that document active, and the popup closes on that click,
        /// on Escape or when it loses focus.
        /// </summary>
        private void ClickFileBox()
        {
            // Saves a picture of the canvas as the current file's thumbnail before the panels are
            // built.
            Canvas.Document.File.Thumbnail = Canvas.DrawToBitmap();

            var count = Canvas.DocumentStack.Count;

            var form = new Form
            {
                Topmost = true,
                Minimizable = false,
                Maximizable = false,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                ShowActivated = true,
                Width = 166,
                Height = 100 * count + (2 * count - 1),
            };

            var layout = new StackLayout()
            {
                Padding = Padding.Empty,
                Spacing = 2,
                Orientation = Orientation.Vertical,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Bottom
            };

            foreach (var doc in Canvas.DocumentStack.All)
            {
                var panel = new DocumentPanel(doc);
                layout.Items.Add(new StackLayoutItem(panel));

                panel.MouseDown += (_, mde) =>
                {
                    if (mde.Buttons != MouseButtons.Primary) return;
                    Canvas.DocumentStack.Push(panel.Document);
                    form.Close();
                };
            }

            form.Content = layout;
            form.LostFocus += (_, __) => form.Close();
            form.KeyDown += (_, ke) => { if (ke.Key == Keys.Escape) form.Close(); };

            // The popup's bottom edge sits on the top of the file box on screen, so it opens
            // upward from the status bar.
            var screen = RectangleToScreen(FileBox);
            form.Location = new Point((int)screen.X, (int)(screen.Y - form.Height));
            form.Show();
        }

        private void ShowTestMenu(MouseEventArgs e)
        {
        }

        /// <summary>
        /// One menu item per warning, opened at the centre of the warning box; nothing opens when
        /// there are no warnings.
        /// </summary>
        private void ShowWarnMenu(MouseEventArgs e)
        {
            var warns = _warn;
            if (warns.IsNullOrEmpty())
                return;

            var menu = new ContextMenu();
            foreach (var (obj, message) in warns)
            {
                menu.Items.Add(MessageToItem(message, obj));
            }

            menu.Show(this, WarnBox.Center);
        }

        /// <summary>
        /// Same as the warning menu but for errors, opened at the centre of the error box.
        /// </summary>
        private void ShowFailMenu(MouseEventArgs e)
        {
            var fails = _fail;
            if (fails.IsNullOrEmpty())
                return;

            var menu = new ContextMenu();
            foreach (var (obj, message) in fails)
            {
                menu.Items.Add(MessageToItem(message, obj));
            }

            menu.Show(this, FailBox.Center);
        }

        /// <summary>
        /// Moves the canvas view to the object's bounds grown by 50 units on every side, so the
        /// object is framed with a margin.
        /// </summary>
        private void NavigateTo(IDocumentObject obj)
        {
            var rec = obj.Attributes.Bounds;
            Canvas.Navigate(rec.AdjustSides(50), (1f, 10f), Duration.Tedious);
        }

        /// <summary>
        /// Makes a menu item for one message. Without actions, the item is a single button that
        /// navigates to the object; with actions, it is a submenu holding a "Go to" entry, a
        /// separator and one entry per action.
        /// </summary>
        private MenuItem MessageToItem(Message message, IDocumentObject obj)
        {
            void handle(object sender, EventArgs args) => NavigateTo(obj);

            var title = message.Text;
            // Long texts are cut to 40 characters with an ellipsis before the multiplier is added;
            // a message with valence 3 gets " ×3" appended.
            title = title.Trim(40, TrimmingMethod.EllipsisEnd);
            if (message.Valence > 1)
                title += $" ×{message.Valence}";
            title = title.Trim();

            var actions = message.Actions?.ToArrayUnsafe();
            if (actions.IsNullOrEmpty())
            {
                var item = new ButtonMenuItem(handle)
                {
                    Text = title,
                    ToolTip = (message.Info + Environment.NewLine + $"Click to focus on '{obj.Nomen.Name}'.").Trim(),
                };
                return item;
            }

            var all = new SubMenuItem()
            {
                Text = title,
                ToolTip = message.Info,
            };
            all.Items.Add(new ButtonMenuItem(handle)
            {
                Text = $"Go to {obj.Nomen.Name}",
            });
            all.Items.AddSeparator();

            foreach (var action in actions)
            {
                // The foreach variable is new on each pass, so each local handler calls its own
                // action with this object and message.
                void invoke(object sender, EventArgs args) => action.Delegate(obj, message);

                all.Items.Add(new ButtonMenuItem(invoke)
                {
                    Text = action.Name,
                    ToolTip = action.Info.Trim(),
                });
            }

            return all;
        }

        /// <summary>
        /// Hit and draw rectangles in control coordinates, all set by PerformLayout; a box that
        /// does not fit is set to RectangleF.Empty.
        /// </summary>
        private RectangleF FileBox { get; set; }
        private RectangleF ThreadBox { get; set; }
        private RectangleF SolverBox { get; set; }
        private RectangleF StateBox { get; set; }
        private RectangleF ProgressBox { get; set; }

        private RectangleF PreviewBox { get; set; }
        private RectangleF PreviewWireBox { get; set; }
        private RectangleF PreviewMeshBox { get; set; }

        private RectangleF DragBox { get; set; }
        private RectangleF TestBox { get; set; }
        private RectangleF WarnBox { get; set; }
        private RectangleF FailBox { get; set; }
        #endregion

        #region rendering

        /// <summary>
        /// Side length in pixels of one square tool slot.
        /// </summary>
        private const int Unit = 20;
        /// <summary>
        /// Places the left group (file, thread, solver, state, progress) from x = 10 and the right
        /// group (error, warning, test, drag, preview) from the right edge, then hides right-hand
        /// groups that would overlap the progress box. With a 100-pixel name and a width of 600,
        /// the file box spans 10 to 120, progress starts at 180, and PreviewBox sits at 382.
        /// </summary>
        private void PerformLayout()
        {
            // The measured name width is clipped to 70..240 and gets 10 added, then 10 more and a
            // clip to 80..250, so the file box is between 90 and 250 pixels wide; with no document
            // an underscore is measured instead.
            int filew = (int)Eto.Drawing.SystemFonts.Label().MeasureString(Document?.File.DisplayText ?? "_").Width.Clip(70, 240) + 10;
            filew = (filew + 10).Clip(80, 250);

            FileBox = new RectangleF(10, 1, filew, Unit);
            ThreadBox = new RectangleF(FileBox.Right, FileBox.Y, 20, 20);
            SolverBox = new RectangleF(ThreadBox.Right, ThreadBox.Y, 20, 20);
            StateBox = new RectangleF(SolverBox.Right, FileBox.Y, 20, 20);
            ProgressBox = new RectangleF(StateBox.Right, FileBox.Y, 40, 20);

            int messagew = 28;
            // The error box ends 10 pixels before the right edge, and the warning and test boxes
            // follow it leftward at 28-pixel steps.
            FailBox = new RectangleF(Width - messagew - 10, FileBox.Y, messagew, Unit);
            WarnBox = FailBox.Move(-messagew, 0);
            TestBox = WarnBox.Move(-messagew, 0);

            // The drag box leaves a 20-pixel gap after the test box; the mesh preview box leaves
            // another 20-pixel gap, and the wire and main preview boxes are spaced 22 pixels
            // apart.
            DragBox = new RectangleF(TestBox.Left - 40, TestBox.Top, 20, 20);

            PreviewMeshBox = DragBox.Move(-40, 0);
            PreviewWireBox = PreviewMeshBox.Move(-22, 0);
            PreviewBox = PreviewWireBox.Move(-22, 0);

            // Groups that would start left of the progress box's right edge are hidden as a whole,
            // from the outer preview group inward, as the control gets narrower.
            if (PreviewBox.Left < ProgressBox.Right)
            {
                PreviewBox = RectangleF.Empty;
                PreviewWireBox = RectangleF.Empty;
                PreviewMeshBox = RectangleF.Empty;
            }
            if (DragBox.Left < ProgressBox.Right)
            {
                DragBox = RectangleF.Empty;
            }
            if (TestBox.Left < ProgressBox.Right)
            {
                TestBox = RectangleF.Empty;
                WarnBox = RectangleF.Empty;
                FailBox = RectangleF.Empty;
            }

            // The progress box takes the room up to the preview group, counted in whole units and
            // kept between 2 and 8. In the 600-pixel example, (382 − 180) / 20 = 10.1 gives 10,
            // clipped to 8, so the box becomes 160 pixels wide.
            if (!PreviewBox.IsEmpty)
            {
                var toolsCount = (int)((PreviewBox.Left - ProgressBox.Left) / Unit);
                toolsCount = toolsCount.Clip(2, 8);
                ProgressBox = new RectangleF(ProgressBox.X, ProgressBox.Y, toolsCount * Unit, 20);
            }
        }

        private Color Back { get; set; }
        /// <summary>
        /// Repaints everything in order: background and name, left-hand fields, toggles, message
        /// counts, then the hover outline on top and a top border line.
        /// </summary>
        private void DrawHandler(object sender, ControlDrawEventArgs e)
        {
            // The background is the control colour moved 10% toward the text colour and forced
            // opaque; it is computed again on each paint, and the icon and mask code use it.
            Back = SystemColors.Control.MoveTo(SystemColors.ControlText, 0.1f);
            Back = new Color(Back.R, Back.G, Back.B, 1.0f);

            // An empty file box means layout has not run yet, and every draw and hit test depends
            // on it.
            if (FileBox.IsEmpty) PerformLayout();

            Graphics back = e.Graphics.Control;
            back.Clear(Back);
            DrawDocumentName(back);

            DrawThreadingField(e.Graphics.ControlContext);
            DrawSolutionField(e.Graphics.ControlContext);
            DrawStateField(e.Graphics.ControlContext);
            DrawProgressField(e.Graphics.ControlContext);

            DrawDraggingStates(e.Graphics.ControlContext);
            DrawPreviewStates(e.Graphics.ControlContext);

            DrawMessageStates(e.Graphics.ControlContext);

            DrawHoverBox(e.Graphics.ControlContext);

            back.DrawLine(SystemColors.ControlText, new PointF(0, 0), new PointF(Width, 0));
        }

        /// <summary>
        /// Draws the document name left-aligned and vertically centred in the file box, shortening
        /// it when it is too wide.
        /// </summary>
        private void DrawDocumentName(Graphics g)
        {
            var _font = Eto.Drawing.SystemFonts.Label();
            string text = Document?.File.DisplayText ?? "…";

            // Trim text.
            var sz = _font.MeasureString(text);
            if (sz.Width > FileBox.Width)
            {
                // Shortens the name one character at a time, adding an ellipsis and keeping a
                // trailing asterisk, until the first version that fits; if none fits, the full
                // text is drawn.
                string last = text.EndsWith("*") ? "*" : string.Empty;
                for (int i = text.Length; i > 0; i--)
                {
                    string xtext = text.Substring(0, i) + "…" + last;
                    sz = _font.MeasureString(xtext);
                    if (sz.Width > FileBox.Width)
                        continue;
                    else
                    {
                        text = xtext;
                        break;
                    }
                }
            }

            g.DrawText(_font, SystemColors.ControlText.WithA(0.8f), FileBox.MiddleLeft.Move(0, -sz.Height / 2), text);
        }

        private void DrawThreadingField(Context context)
        {
            var icctx = new IconContext(context, ThreadBox.ToInnerSquare().AdjustSides(-1), Back);
            _thread?.Draw(icctx);
        }

        private void DrawSolutionField(Context context)
        {
            var icctx = new IconContext(context, SolverBox.ToInnerSquare().AdjustSides(-1), Back);
            _solver?.Draw(icctx);

            // A disabled solver is shown by dimming its icon.
            if (!SolutionServer.EnableSolutions)
                Mask(context, SolverBox);
        }

        private void DrawStateField(Context context)
        {
            var icctx = new IconContext(context, StateBox.ToInnerSquare().AdjustSides(-1), Back);

            // Before any solution exists, a dimmed expired icon stands in for the state.
            if (_solution is null)
            {
                _stateExpired.Draw(icctx);
                Mask(context, StateBox);
                return;
            }

            switch (_solution.State)
            {
                case SolutionState.Required:
                    _stateExpired.Draw(icctx); break;
                case SolutionState.Running:
                case SolutionState.Ending:
                    _stateRunning.Draw(icctx); break;
                case SolutionState.Completed:
                    _stateCompleted.Draw(icctx); break;
                case SolutionState.Cancelled:
                    _stateCancelled.Draw(icctx); break;
                case SolutionState.Faulted:
                    _stateFaulted.Draw(icctx); break;
            }
        }

        /// <summary>
        /// Draws a rounded track and a progress line whose look depends on the solution state:
        /// nothing past the track when none is required, a thin dotted line when cancelled or
        /// faulted, a partial line while running, and a full line otherwise.
        /// </summary>
        private void DrawProgressField(Context context)
        {
            float fade = context.Animate(_solutionUx);
            if (fade < 0.01) return;

            // The line is inset 6 pixels at each end so the 12-pixel round caps stay inside the
            // progress box.
            var line = new LineF(ProgressBox.MiddleLeft.Move(6, 0), ProgressBox.MiddleRight.Move(-6, 0));

            using (var subtle = new Pen(Back.Contrast(0.5f).WithA(fade), 12) { LineCap = PenLineCap.Round })
                context.Graphics.DrawLine(subtle, line);

            // The main pen's gradient changes only over the first 20 pixels of the line.
            using (var brush = new LinearGradientBrush(Back.WithA(0.6f), Back.WithA(0.8f), line.Start, line.Start.Move(20, 0)))
            using (var prime = new Pen(brush: brush, 10) { LineCap = PenLineCap.Round })
            {
                var length = line;
                switch (_solution?.State ?? SolutionState.Required)
                {
                    case SolutionState.Required:
                        return;

                    case SolutionState.Cancelled:
                    case SolutionState.Faulted:
                    {
                        prime.Thickness = 6;
                        // A tiny dash with a long gap and round caps draws the line as a row of
                        // dots.
                        prime.SetDash(0.01f, 1f);
                        break;
                    }

                    case SolutionState.Running:
                    {
                        if (_solution is { } solution)
                        {
                            // OverallProgress is read as a percentage; 37 becomes 0.37 and draws
                            // the line to 37% of its length, and the lower clip of 0.01 keeps a
                            // visible stub at 0%.
                            var progress = solution.OverallProgress / 100.0f;
                            progress = progress.Clip(0.01f, 1f);
                            length = new LineF(length.Start, length.PointAt(progress));
                        }
                        // While running, the control asks for another paint 200 ms later so the
                        // line keeps advancing without other events.
                        context.Control?.ScheduleRedraw(TimeSpan.FromMilliseconds(200));
                        break;
                    }
                }

                context.Graphics.DrawLine(prime, length);
            }
        }

        private void DrawDraggingStates(Context context)
        {
            var icctx = new IconContext(context, DragBox.ToInnerSquare().AdjustSides(-1), Back);
            _dragShapes?.Draw(icctx);

            if (!Canvas.ViewportDragging)
                Mask(context, DragBox);
        }

        /// <summary>
        /// Draws the three preview icons and dims each one whose flag is off; all three are dimmed
        /// when there is no document.
        /// </summary>
        private void DrawPreviewStates(Context context)
        {
            var icctx = new IconContext(context, PreviewBox.ToInnerSquare().AdjustSides(-1), Back);
            _preview?.Draw(icctx);

            icctx = icctx.Modify(PreviewWireBox.ToInnerSquare().AdjustSides(-1), Back);
            _previewWire?.Draw(icctx);

            icctx = icctx.Modify(PreviewMeshBox.ToInnerSquare().AdjustSides(-1), Back);
            _previewMesh?.Draw(icctx);

            if (Document is null || !Document.Preview.Enabled)
                Mask(context, PreviewBox);

            if (Document is null || !Document.Preview.DrawWires)
                Mask(context, PreviewWireBox);

            if (Document is null || !Document.Preview.DrawMeshes)
                Mask(context, PreviewMeshBox);
        }

        private void DrawMessageStates(Context context)
        {
            DrawMessageCount(context, TestBox, OpenColor.Teal7, _testUx, _testCountUx);
            DrawMessageCount(context, WarnBox, OpenColor.Yellow8, _warnUx, _warnCountUx);
            DrawMessageCount(context, FailBox, OpenColor.Red9, _failUx, _failCountUx);
        }

        /// <summary>
        /// Draws an animated count whose colour moves from grey toward the accent colour as the
        /// fade rises; counts over 999 show as "+++".
        /// </summary>
        private void DrawMessageCount(Context context, RectangleF box, Color colour, Animated<float> fade, Animated<int> count)
        {
            int intCount = context.Animate(count);
            var fontc = Back.Contrast(0.2f).MoveTo(colour, context.Animate(fade), true);

            var text = intCount.ToString();
            if (intCount > 999)
                text = "+++";

            var sz = context.Graphics.MeasurePixelText(text);

            // The right edge of the text slides from the box's middle plus 5 at a count of 0 to 2
            // pixels inside its right side at 100 or more. For a 28-pixel box at x = 562, a count
            // of 50 puts the right edge at 584.5.
            float lerp = 1.0f - (Math.Min(intCount, 100) / 100.0f);
            float a = box.MiddleX + 5;
            float b = box.Right - 2;

            int xpos = (int)((lerp * a) + ((1f - lerp) * b) - sz.Width);
            int ypos = (int)(box.MiddleY + sz.Height / 2);

            context.Graphics.DrawPixelText(text, fontc, new PointF(xpos, ypos));
        }

        private void DrawHoverBox(Context context)
        {
            var rec = HoverBox;
            if (rec.IsEmpty)
                return;

            context.Graphics.DrawRectangle(SystemColors.Highlight, rec);
        }

        /// <summary>
        /// Covers a drawn icon with the background at 80% opacity, which is how every off or
        /// unavailable state is shown.
        /// </summary>
        private void Mask(Context context, RectangleF rectangle)
        {
            context.Graphics.FillRectangle(Back.WithA(0.8f), rectangle);
        }
        #endregion
    }
}
