/*
 * Hosts one active document on a zoomable, pannable control, routing input, drag-drop, selection
 * and context-menu events to handlers and repainting when settings or the document change. The
 * constructor subscribes to control events and static Settings events, then calls several settings
 * handlers once so their animations start from the current values. Assigning Document moves the
 * event subscriptions from the old document to the new one, swaps their active and inactive
 * states, rebuilds the wire cache and restores or fits the view. Most document notifications only
 * request a repaint. Dark mode is an animated value that blends SkinDim and SkinLit to produce the
 * current Skin.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.Canvas
{
    public sealed partial class Canvas : FlexControl
    {
        /// <summary>
        /// Backing field for Document; it stays null until the setter first runs, and it is never
        /// reset to null afterwards because the setter rejects null.
        /// </summary>
        private Document? _document;
        /// <summary>
        /// Rebuilt for each newly assigned document in the Document setter and exposed as
        /// WireDrawCache, so it always belongs to the current document.
        /// </summary>
        private WireRepository _wires;

        /// <summary>
        /// Also used as the pixel width of the object browser window opened from the Browse
        /// floating button.
        /// </summary>
        public const int ThumbnailWidth = 500;
        public const int ThumbnailHeight = 300;
        private const float LayoutMargin = 100f;

        private CursorMode _cursorMode;
        private FileTabs? Tabs;
        private SnappingAction? _snapX;
        private SnappingAction? _snapY;
        private long _diagnosticFrames;
        private int _diagnosticFpsFrames;
        private double _diagnosticFps;
        private readonly SolutionProgressPainter _progress;
        private IResponsive? _rotationTarget;
        private NestedGestureRelay? _nestedGesture;
        private IHint? _visibleHint;
        private IDocumentObject? _hintTarget;
        private List<IHint>? _hints0;
        private List<IHint>? _hints1;
        private InlineEditor? _inlineEditor;
        private NestedNavData? _nnAlive;
        private DropData? _dropData;
        private ValueEditorPopup? _valueEditor;
        private ViewportMouseDragger? _dragger;

        private readonly Dictionary<Guid, Control> _editControlCache = new Dictionary<Guid, Control>();
        internal readonly Stopwatch _fullRendering = new Stopwatch();
        internal readonly Stopwatch _gridRendering = new Stopwatch();
        internal readonly Stopwatch _wireRendering = new Stopwatch();
        internal readonly Stopwatch _textRendering = new Stopwatch();
        internal readonly Stopwatch _iconRendering = new Stopwatch();
        internal readonly Stopwatch _capsRendering = new Stopwatch();
        internal readonly Stopwatch _layoutProcess = new Stopwatch();
        /// <summary>
        /// Starts finished at 0; the SandBoxChanged handler retargets it with += to 1 or 0, and the
        /// running animation moves toward that target.
        /// </summary>
        private Animated<float> _sandBoxUx = Animators.Finished(0.0f, Duration.Tedious, Motion.EaseInOut);
        private readonly List<(CircleF, Guid)> _validationCircles = new List<(CircleF, Guid)>();
        private DateTime _diagnosticFpsAnchor = DateTime.MinValue;
        private readonly List<IAttributes> _visibleAttributes = new List<IAttributes>();
        private Animated<float> _zuiMessageIcons = Animators.Finished(0.0f, Duration.Normal, Motion.EaseInOut);
        private readonly List<MessageSymbol> _messageSymbols = new List<MessageSymbol>();
        private readonly List<NestedNavData> _nnDying = new List<NestedNavData>();
        private readonly List<ScrollY> _vScroll = new List<ScrollY>();
        private readonly List<ScrollX> _hScroll = new List<ScrollX>();
        private Animated<float> _zuisAnim = Animators.Finished(0.0f, Duration.Normal, Motion.Linear);
        /// <summary>
        /// Starts finished at 1, while the other animated fields here start at 0.
        /// </summary>
        private Animated<float> _wireAnim = Animators.Finished(1.0f, Duration.Normal, Motion.Linear);

        #region Static properties
        /// <summary>
        /// Static, so these cursors are shared by every canvas instance.
        /// </summary>
        private static Cursor? _cursorQuestion;
        private static Cursor? _cursorWireIn;
        private static Cursor? _cursorWireOut;
        private static Cursor? _cursorEditArmed;
        private static Cursor? _cursorEditActive;
        #endregion

        #region Instance properties

        #region Canvas management
        /// <summary>
        /// Sets the view limits and selection flags, hooks the input handlers, subscribes to
        /// settings, and finally builds the progress painter and the file tabs.
        /// </summary>
        public Canvas()
        {
            this.AllowPan = true;
            this.AllowZoom = true;
            this.AllowDrop = true;
            this.AllowedActions = new CanvasActions();
            this.ResizeBehaviour = ContentResizeBehaviour.RetainCentre;
            this.MinimumZoom = 0.05f;
            this.MaximumZoom = 20.0f;
            this.DrawScrollbars = false;
            this.DrawContentBoundary = false;
            this.ShowTilesWhenEmpty = false;

            this.WindowSelectObjects = true;
            this.WindowSelectWires = true;
            this.WindowSelectGroups = true;

            this.Draw += this.DrawHandler;
            this.KeyUp += this.KeyUpHandler;
            this.KeyDown += this.KeyDownHandler;
            this.TextInput += this.TextInputHandler;
            this.MouseDown += this.MouseDownHandler;
            this.MouseMove += this.MouseMoveHandler;
            this.MouseDwell += this.MouseDwellHandler;
            this.MouseEnter += this.MouseEnterHandler;
            this.MouseLeave += this.MouseLeaveHandler;
            this.MouseUp += this.MouseUpHandler;
            this.LostFocus += this.LostFocusHandler;
            // On unload, a non-empty document gets a fresh snapshot as its file thumbnail; if
            // DrawToBitmap returns null, the existing thumbnail is kept.
            this.UnLoad += (_, _) =>
            {
                if (this.Document.IsEmpty)
                    return;
                var bmp = this.DrawToBitmap();
                if (bmp is not null)
                    this.Document.File.Thumbnail = bmp;
            };
            this.WindowSelection += this.WindowSelectHandler;
            this.MouseDoubleClick += this.MouseDoubleClickHandler;
            this.PopulateContextMenu += this.PopulateContextMenuHandler;
            this.DragEnter += this.DragEnterHandler;
            this.DragLeave += this.DragLeaveHandler;
            this.DragOver += this.DragOverHandler;
            this.DragDrop += this.DragDropHandler;

            // The Browse button is added only when ObjectBrowserForm.StateFile is non-blank.
            if (!string.IsNullOrWhiteSpace(ObjectBrowserForm.StateFile))
            {
                var icon = AbstractIcon.FromName("Pencil");
                this.FloatingButtons.Add(FloatingPosition.TopRight, "Browse", "Display the object browser.", OpenColor.Gray2, icon, this.HandleBrowserWindow);
            }

            // Initialize with default thresholds
            this.ZuiWireDetailingThreshold = 0.8f;
            this.ZuiVariableParameterThreshold = 3.0f;
            // Each handler is subscribed and then called directly once with the current setting,
            // so the animated values match the setting before the first change event arrives.
            Settings.DarkMode.Changed += this.DarkModeChangedHandler;
            Settings.CanvasHints.Changed += this.CanvasHintsChangedHandler;
            Settings.CanvasDrawLabels.Changed += this.CanvasNamesChangedHandler;
            Settings.CanvasLabelAbove.Changed += this.CanvasNamesChangedHandler;

            this.DarkModeChangedHandler(Settings.DarkMode);
            this.CanvasHintsChangedHandler(Settings.CanvasHints);
            this.CanvasNamesChangedHandler(Settings.CanvasDrawLabels);
            Settings.CanvasLabelName.Changed += (_, _) => this.InvalidateSafe();
            Settings.CanvasLabelPlugin.Changed += (_, _) => this.InvalidateSafe();
            Settings.CanvasLabelProfiler.Changed += (_, _) => this.InvalidateSafe();
            Settings.CanvasLabelSlowOnly.Changed += (_, _) => this.InvalidateSafe();
            Settings.CanvasFrameDiagnostics.Changed += (_, _) => this.InvalidateSafe();
            Settings.CanvasMessages.Changed += this.CanvasMessagesChangedHandler;

            this.CanvasMessagesChangedHandler(Settings.CanvasMessages);
            Settings.SandBoxChanged += (_, _) =>
            {
                // The += operator on Animated retargets the animation: 1 when the sandbox is on, 0
                // when it is off.
                this._sandBoxUx += Settings.SandBox ? 1.0f : 0.0f;
                this.Invalidate();
            };

            Settings.CanvasShowIcons.Changed += this.CanvasInvalidateAllLayouts;
            Settings.CanvasDrawFullNames.Changed += this.CanvasInvalidateAllLayouts;
            SkinServer.CurrentChanged += this.CanvasInvalidateAllLayouts;
            // Turning object snapping off discards any pending horizontal and vertical snap
            // actions, so no stale snap is applied. Turning it on clears nothing.
            Settings.CanvasSnapToObjects.Changed += (_, _) =>
            {
                if (!Settings.CanvasSnapToObjects.Value)
                {
                    this.SnapXAction = null;
                    this.SnapYAction = null;
                }
            };

            // Created here because the field is readonly and the painter needs this canvas.
            this._progress = new SolutionProgressPainter(this);

            // Tabs are rebuilt whenever the multi-file UI setting flips, and once now for the
            // initial state.
            Settings.MultiFileUi.Changed += (_, _) => this.UpdateTabs();
            this.UpdateTabs();

            // Every pan or zoom stores the visible frame centre and zoom on the document.
            // Re-assigning that document later reads this pair back in the setter and restores the
            // view.
            this.ProjectionChanged += (_, _) =>
            {
                if (this.Document is not null)
                    this.Document.Projection = (this.VisibleFrame.Center, this.Projection.Zoom);
            };
        }

        /// <summary>
        /// Losing focus resets the cursor mode, leaves nested navigation and removes the navigation
        /// overlay, so no half-finished interaction survives a focus change.
        /// </summary>
        private void LostFocusHandler(object? sender, EventArgs e)
        {
            this.CursorMode = CursorMode.Normal;
            this.InNestedNavigationMode = false;
            this.KillNavigationOverlay();
        }

        /// <summary>
        /// Places the browser flush against the right edge of the parent window, matching its top
        /// and height. For example, a parent at (100, 50) sized 1200×800 yields a browser at (1300,
        /// 50) sized 500×800.
        /// </summary>
        private Response HandleBrowserWindow(FloatingButton sender, MouseEventArgs e)
        {
            var fullBounds = this.ParentWindow.Bounds;
            var window = new ObjectBrowserForm();
            window.Owner = this.ParentWindow;
            window.Bounds = new Rectangle(fullBounds.Right, fullBounds.Top, ThumbnailWidth, fullBounds.Height);
            window.Show();
            return Response.Handled;
        }
        #endregion

        #region Document management
        /// <summary>
        /// Raised after the active document was changed
        /// </summary>
        public event EventHandler DocumentChanged;

        /// <summary>
        /// Raised after the active document was modified
        /// </summary>
        public event EventHandler? DocumentModified;

        /// <summary>
        /// Gets or sets the active document. An exception
        /// will be raised if the value specified is null.
        /// </summary>
        public Document Document
        {
            get => this._document;
            // The order matters. The stored projection is read first. The previous document is
            // unhooked and marked inactive before the new one is hooked and marked active. The
            // wire cache is rebuilt, and only then is the view navigated and DocumentChanged
            // raised.
            set
            {
                if (value is null)
                    throw new Exception("Null documents may not be assigned to the canvas.");

                // Re-assigning the same instance does nothing: no re-subscription, no navigation
                // and no new solution.
                if (ReferenceEquals(this._document, value))
                    return;

                var (location, zoom) = value.Projection;
                var previous = this._document;
                this._document = value;

                if (previous != null)
                {
                    this.DisassociateDocumentEvents(previous);
                    previous.State = DocumentState.Inactive;
                }

                this.AssociateDocumentEvents(value);
                value.State = DocumentState.Active;
                this._wires = new WireRepository(value);
                this.ViewportDragging = value.ViewportDragging;

                // A stored zoom above 1e-6 means the document has a saved view, so the canvas
                // animates back to that centre at exactly that zoom. A zero zoom means no view was
                // saved.
                if (zoom > 0.000001f)
                    this.Navigate(location, (zoom, zoom), Duration.Normal);
                else
                {
                    if (value.IsEmpty)
                    {
                        // A control with no size yet cannot be centred, so the projection is set
                        // directly, without animation, to an offset of (40, 40) at zoom 1.
                        if (this.Width <= 0 && this.Height <= 0)
                            this.Projection = new(new PointF(40.0f, 40.0f), 1.0f);
                        else
                            this.Navigate(new Point(this.Width / 2, this.Height / 2).Move(-40, -40), (1.0f, 1.0f), Duration.Normal);
                    }
                    else
                    {
                        // A non-empty document without a saved view is framed on the combined
                        // bounds of its object attributes, passing the zoom pair (0.2, 1.0) where
                        // the other branches pass equal values.
                        var box = value.Objects.AttributeBounds;
                        this.Navigate(box, (0.2f, 1.0f), Duration.Normal);
                    }
                }

                // Listeners see the new document before a regular solution is started and before
                // the canvas and display refresh.
                this.DocumentChanged?.Invoke(this, EventArgs.Empty);
                this.Document?.Solution.Start(SolutionMode.Regular);
                this.Invalidate();
                this.Document.Display.UpdateDisplay();
            }
        }
        #endregion

        #region Actions Management
        /// <summary>
        /// Gets a table of actions allowed on the canvas.
        /// </summary>
        public CanvasActions AllowedActions
        {
            get;
        }
        #endregion

        #region Dynamic Wires
        /// <summary>
        /// Exposes the wire cache for the current document. It is unassigned until a document has
        /// been set.
        /// </summary>
        internal WireRepository WireDrawCache => this._wires;
        #endregion

        #region Document Handlers
        /// <summary>
        /// Every subscription here must be mirrored in DisassociateDocumentEvents, or a replaced
        /// document would keep driving this canvas. Layout and display changes share one handler.
        /// </summary>
        private void AssociateDocumentEvents(Document doc)
        {
            doc.ModifiedChanged += this.DocumentModifiedHandler;
            doc.Solution.SolutionStarted += this.SolutionStartedHandler;
            doc.Solution.SolutionStopped += this.SolutionStoppedHandler;
            doc.Objects.ObjectNameChanged += this.ObjectNameChangedHandler;
            doc.Objects.ObjectEnabledChanged += this.ObjectEnabledChangedHandler;
            doc.Objects.ObjectLayoutChanged += this.ObjectDisplayChangedHandler;
            doc.Objects.ObjectDisplayChanged += this.ObjectDisplayChangedHandler;
            doc.Objects.ObjectRelevanceChanged += this.ObjectAuxiliaryChangedHandler;
            doc.Objects.ObjectSelectionChanged += this.ObjectSelectedChangedHandler;
            doc.Objects.ObjectAdded += this.ObjectAddedHandler;
            doc.Objects.ObjectRemoved += this.ObjectRemovedHandler;
            doc.Objects.ObjectExpired += this.ObjectExpiredHandler;
        }

        private void DisassociateDocumentEvents(Document doc)
        {
            doc.ModifiedChanged -= this.DocumentModifiedHandler;
            doc.Solution.SolutionStarted -= this.SolutionStartedHandler;
            doc.Solution.SolutionStopped -= this.SolutionStoppedHandler;
            doc.Objects.ObjectNameChanged -= this.ObjectNameChangedHandler;
            doc.Objects.ObjectEnabledChanged -= this.ObjectEnabledChangedHandler;
            doc.Objects.ObjectLayoutChanged -= this.ObjectDisplayChangedHandler;
            doc.Objects.ObjectDisplayChanged -= this.ObjectDisplayChangedHandler;
            doc.Objects.ObjectRelevanceChanged -= this.ObjectAuxiliaryChangedHandler;
            doc.Objects.ObjectSelectionChanged -= this.ObjectSelectedChangedHandler;
            doc.Objects.ObjectAdded -= this.ObjectAddedHandler;
            doc.Objects.ObjectRemoved -= this.ObjectRemovedHandler;
            doc.Objects.ObjectExpired -= this.ObjectExpiredHandler;
        }

        /// <summary>
        /// Re-raises the document's modified notification as the canvas's own DocumentModified
        /// event, with the canvas as sender.
        /// </summary>
        private void DocumentModifiedHandler(object? sender, DocumentModifiedEventArgs e)
        {
            this.DocumentModified?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Solution start and stop, and the object selection, relevance, display, enabled and name
        /// changes below, all just request a repaint through InvalidateSafe.
        /// </summary>
        private void SolutionStartedHandler(object? sender, SolutionEventArgs e)
        {
            this.InvalidateSafe();
        }

        private void SolutionStoppedHandler(object? sender, SolutionEventArgs e)
        {
            this.InvalidateSafe();
        }

        private void ObjectSelectedChangedHandler(object? sender, ObjectEventArgs e)
        {
            this.InvalidateSafe();
        }

        private void ObjectAuxiliaryChangedHandler(object? sender, ObjectEventArgs e)
        {
            this.InvalidateSafe();
        }


        private void ObjectDisplayChangedHandler(object? sender, ObjectEventArgs e)
        {
            this.InvalidateSafe();
        }

        private void ObjectEnabledChangedHandler(object? sender, ObjectEventArgs e)
        {
            this.InvalidateSafe();
        }

        private void ObjectNameChangedHandler(object? sender, ObjectNameEventArgs e)
        {
            this.InvalidateSafe();
        }

        /// <summary>
        /// Structural changes (add, remove, expire) go through ScheduleRedraw rather than
        /// InvalidateSafe.
        /// </summary>
        private void ObjectAddedHandler(object? sender, AfterAddObjectEventArgs e)
        {
            this.ScheduleRedraw();
        }

        private void ObjectRemovedHandler(object? sender, AfterRemoveObjectEventArgs e)
        {
            this.ScheduleRedraw();
        }

        private void ObjectExpiredHandler(object? sender, ObjectEventArgs e)
        {
            this.ScheduleRedraw();
        }

        private Responses? _activeResponsive = null;
        /// <summary>
        /// Moves keyboard focus between responsive elements. The old one loses HasFocus, and a
        /// non-null new one gains it and resets the cursor mode to Normal. Assigning null only
        /// clears focus.
        /// </summary>
        private Responses? ActiveResponsive
        {
            get => this._activeResponsive;
            set
            {
                if (ReferenceEquals(this._activeResponsive, value))
                    return;
                if (this._activeResponsive != null)
                    this._activeResponsive.HasFocus = false;
                this._activeResponsive = value;
                if (this._activeResponsive != null)
                {
                    this.CursorMode = CursorMode.Normal;
                    this._activeResponsive.HasFocus = true;
                }
            }
        }

        private Responses? _overResponsive = null;
        /// <summary>
        /// Changing the hovered element sends MouseLeave to the previous one. Nothing here notifies
        /// the new element of entry.
        /// </summary>
        private Responses? OverResponsive
        {
            get => this._overResponsive;
            set
            {
                if (ReferenceEquals(this._overResponsive, value))
                    return;
                if (this._overResponsive != null)
                    this._overResponsive.MouseLeave();
                this._overResponsive = value;
            }
        }
        #endregion

        #endregion

        #region Edit management
        private Form? _undoHistoryForm = null;
        /// <summary>
        /// Reports true while the history form is open. Setting true opens at most one form. The
        /// Closing handler clears the field, so a window closed by the user reads back as false.
        /// Setting false clears the field before closing and disposing the form.
        /// </summary>
        public bool ShowUndoHistory
        {
            get => this._undoHistoryForm != null;
            set
            {
                if (value)
                {
                    if (this._undoHistoryForm != null)
                        return;
                    this._undoHistoryForm = Undo.History.ShowHistory(this);
                    this._undoHistoryForm.Closing += (sender, e) => this._undoHistoryForm = null;
                    return;
                }

                if (this._undoHistoryForm == null)
                    return;
                var form = this._undoHistoryForm;
                this._undoHistoryForm = null;
                form.Close();
                form.Dispose();
            }
        }

        private Skin? _skinLit = null;
        /// <summary>
        /// Returns the per-canvas override when one is set and otherwise falls back to
        /// SkinServer.Lit. Assigning null restores the fallback.
        /// </summary>
        public Skin SkinLit
        {
            get => this._skinLit ?? SkinServer.Lit;
            set => this._skinLit = value;
        }

        private Skin? _skinDim = null;
        /// <summary>
        /// Same fallback rule as SkinLit, using SkinServer.Dim.
        /// </summary>
        public Skin SkinDim
        {
            get => this._skinDim ?? SkinServer.Dim;
            set => this._skinDim = value;
        }
        /// <summary>
        /// Follows the dark-mode animation: at 0 the dim skin, at 1 the lit skin, and in between an
        /// interpolation. At 0.25 the result is a quarter of the way from SkinDim to SkinLit.
        /// </summary>
        public Skin Skin
        {
            get
            {
                var now = this._darkModeUx.ValueNow;
                if (now <= 0.0f)
                    return this.SkinDim;
                if (now >= 1.0f)
                    return this.SkinLit;
                return this.SkinDim.Interpolate(this.SkinLit, now);
            }
        }

        public bool ShowTilesWhenEmpty { get; set; }
        public TileSet? Tiles { get; internal set; }
        #endregion

        #region Selection
        /// <summary>
        /// The display is refreshed only when the window selection actually selected or deselected
        /// something.
        /// </summary>
        private void WindowSelectHandler(object? sender, WindowSelectionEventArgs e)
        {
            var res = this.Document.Objects.WindowSelect(
                e.Window,
                this.SelectionMode(),
                this.WindowSelectObjects,
                this.WindowSelectGroups,
                this.WindowSelectWires);
            if (res.SelectedCount > 0 || res.DeselectedCount > 0)
                this.Document.Display.UpdateDisplay();
        }

        public bool WindowSelectObjects { get; set; }
        public bool WindowSelectWires { get; set; }
        public bool WindowSelectGroups { get; set; }
        #endregion

        #region Dark mode animation

        private readonly IIcon? _darkModeIcon = StandardIcons.SunMoon(OpenColor.Yellow5, OpenColor.Gray5);
        /// <summary>
        /// Starts finished at 1 (lit). The constructor immediately retargets it from the current
        /// dark-mode setting.
        /// </summary>
        private Animated<float> _darkModeUx = Animators.Finished(1.0f, Duration.Slow, Motion.Linear);
        private Animated<float> _darkIconUx = Animators.Finished(1.0f, Duration.Torpid, Motion.Linear);

        private void DarkModeChangedHandler(object? sender, EventArgs e)
        {
            this.DarkModeChangedHandler(Settings.DarkMode);
        }

        /// <summary>
        /// Dark mode on targets 0 (dim), off targets 1 (lit). The icon value chains toward the same
        /// target over three seconds, independently of the skin fade.
        /// </summary>
        private void DarkModeChangedHandler(bool setting)
        {
            this._darkModeUx += setting ? 0.0f : 1.0f;
            this._darkIconUx = this._darkIconUx.Chain(setting ? 0.0f : 1.0f, TimeSpan.FromSeconds(3.0), Motion.Linear);
            this.Invalidate();
        }

        /// <summary>
        /// Draws the sun/moon sweep only while the icon animation is strictly between 0 and 1; it
        /// draws nothing at rest.
        /// </summary>
        private void DrawDarkModeAnimation(Skin skin, ControlGraphics graphics)
        {
            if (this._darkModeIcon is null)
                return;

            var t = this._darkIconUx.ValueNow;
            if (t <= 0.0f || t >= 1.0f)
                return;

            var viewBox = new RectangleF(0.0f, 0.0f, this.Width, this.Height);
            // The arc's endpoints sit 144 pixels left and right of the bottom centre and 10 pixels
            // below it, so the icon rises and sets along a curve at the bottom edge.
            var pivot = ArcF.CreateTangent(viewBox.MiddleBottom.Move(-144f, 10f), viewBox.MiddleBottom.Move(144f, 10f), new SizeF(1.0f, -3.0f));

            // The icon position advances along the arc in proportion to t.
            var pos = pivot.PointAt(pivot.Start + t * pivot.Sweep);
            // Brightness is 0 at both ends and 1 at t = 0.5. At t = 0.25, sin is about 0.707, so
            // lit is about 0.84.
            var lit = (float)Math.Sqrt(Math.Sin(t * Math.PI));

            var centerGradient = RectangleF.FromCenter(pos, new SizeF(340.0f, 340.0f));
            // A 340-pixel dark halo with a 170-pixel radius and an alpha of 0.4 × lit is drawn
            // behind the icon.
            graphics.Control.FillEllipse(new RadialGradientBrush(Colors.Black.WithA(0.4f * lit), Colors.Black.WithA(0.0f), pos, pos, new Size(170, 170)), centerGradient);

            // The icon grows from 10 to 72 pixels. At t = 0.25 it is about 62 × 0.84 + 10 ≈ 62
            // pixels.
            var iconSize = 62.0f * lit + 10.0f;
            var iconBox = RectangleF.FromCenter(pos, new SizeF(iconSize, iconSize));

            this._darkModeIcon.SetState(t.Map(-0.2f, 1.2f).Clip(0.0f, 1.0f));
            var ctx = new IconContext(graphics.ControlContext, iconBox, OpenColor.Gray2);
            this._darkModeIcon.Draw(ctx);
        }
        #endregion

        #region Canvas animation
        private Animated<float> _zuiLabels = Animators.Finished(0.0f, Duration.Normal, Motion.EaseInOut);

        private void CanvasNamesChangedHandler(object? sender, EventArgs e)
        {
            this.CanvasNamesChangedHandler(Settings.CanvasDrawLabels);
        }

        /// <summary>
        /// Labels on targets 1 and off targets 0; the repaint starts the fade.
        /// </summary>
        private void CanvasNamesChangedHandler(bool setting)
        {
            this._zuiLabels += setting ? 1.0f : 0.0f;
            this.Invalidate();
        }

        private readonly GuidAnimatedList _identifierAnimation = new(0f, 1.0f, Duration.Normal, Motion.EaseInOutDelayed);
        #endregion

        #region Context menus
        private void CanvasInvalidateAllLayouts(object? sender, EventArgs e)
        {
            this.CanvasInvalidateAllLayouts();
        }

        /// <summary>
        /// Marks the layout of every primary and secondary object dirty, then repaints. This is
        /// triggered by the icon and full-name settings and by skin changes.
        /// </summary>
        private void CanvasInvalidateAllLayouts()
        {
            foreach (var obj in this.Document.Objects.PrimaryAndSecondary)
                obj.Attributes.InvalidateLayout();
            this.Invalidate();
        }

        /// <summary>
        /// Tabs, then tiles, may each claim the menu, which stops the chain. Otherwise the cursor
        /// is mapped to content coordinates and picked. An object under the cursor claims the menu
        /// next, then wires, and the canvas menu is the last fallback.
        /// </summary>
        private void PopulateContextMenuHandler(object? sender, PopulateContextMenuEventArgs e)
        {
            this.Tabs?.PopulateMenu(e.Menu, e.MouseEvent.Location);
            if (e.IsMenu)
                return;

            this.Tiles?.PopulateMenu(e.Menu, e.MouseEvent.Location);
            if (e.IsMenu)
                return;

            var cursor = this.Map(e.MouseEvent.Location, CoordinateSystem.Control, CoordinateSystem.Content);
            var pick = this.ResolvePick(cursor, false, true, true, true, true);

            if (this.AllowedActions.AllowObjectMenu && this.PopulateDocumentObjectMenu(e, pick))
                return;

            if (this.AllowedActions.AllowWireMenu)
                this.PopulateWireConnectionMenu(e, pick);

            if (e.IsMenu)
                return;

            if (this.AllowedActions.AllowCanvasMenu)
                PopulateCanvasMenu(this.Document, e);
        }

        /// <summary>
        /// Returns true whenever an object lies under the pick, even if it adds nothing to the
        /// panel. This suppresses the wire and canvas menus for any click on an object.
        /// </summary>
        private bool PopulateDocumentObjectMenu(PopulateContextMenuEventArgs e, SelectionResult pick)
        {
            var hit = this.Document?.Objects.Find(pick.ObjectUnderPick);
            if (hit is null)
                return false;

            var panel = new UI.InputPanel.InputPanel();
            hit.AppendToInputPanel(panel);

            if (panel.Count != 0)
            {
                // The object bounds are mapped to control coordinates so the panel form can be
                // placed relative to both the mouse and the object.
                var bounds = this.Map(hit.Attributes.Bounds, CoordinateSystem.Content, CoordinateSystem.Control);
                panel.ShowAsForm(this, e.MouseEvent.Location, bounds);
            }
            return true;
        }
        #endregion
    }
}
