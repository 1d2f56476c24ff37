/*
 * Runs the non-modal dialog that sets up, runs and encodes a document's animations. A single open
 * instance is reused, and it edits one Animation at a time. Edits in the controls write straight
 * into that Animation, then call Document.Modify and a chain of refresh methods that copy values
 * back into other controls. The shared _loading flag stops those copies from being read back as
 * user edits. A run goes through the AnimationServer, whose progress events are moved onto the UI
 * thread and written to a throttled log. A successful run can then be encoded to video on a worker
 * task, one captured stream after another. Closing unhooks every Rhino and document event the
 * constructor subscribed to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using global::Eto.Drawing;
using global::Eto.Forms;
using Grasshopper2.UI;

namespace Grasshopper2.Animation
{
  /// <summary>The animation setup dialog. Non modal, and slaved to Rhino.</summary>
  sealed class AnimationForm : RhinoSlavedForm
  {
    #region Construction

    /// <summary>
    /// The one open dialog, or null once it has closed, so each call to the static Show methods
    /// reuses an existing window instead of opening a second one.
    /// </summary>
    static AnimationForm _instance;

    readonly Document _document;
    readonly AnimationServer _server;
    /// <summary>
    /// The animation being edited. Every handler reads and writes this object, and it is replaced
    /// only by Adopt, the animation list, NewAnimation or DeleteHandler, each of which then calls
    /// LoadAnimation.
    /// </summary>
    Animation _animation;

    readonly DropDown _animations;
    readonly TextBox _name;
    readonly TextBox _folder;
    readonly Button _browseFolder;
    readonly TextBox _baseFolder;
    readonly CheckBox _customFolder;
    readonly TextArea _summary;

    readonly AnimationWell _bindings;
    readonly TextBox _frames;
    readonly DropDown _rate;
    readonly CheckBox _cyclic;

    readonly CheckBox _captureViewport;
    readonly DropDown _viewport;
    readonly Label _viewportPath;
    readonly TextBox _viewportTemplate;
    readonly ComboBox _viewportSize;
    readonly CheckBox _transparent;
    readonly CheckBox _grid;
    readonly CheckBox _axes;
    readonly AnimationPreviewControl _viewportPreview;
    readonly Label _viewportPreviewNote;

    readonly CheckBox _captureCanvas;
    readonly Label _canvasPath;
    readonly TextBox _canvasTemplate;
    readonly ComboBox _canvasSize;
    readonly CheckBox _canvasFixed;
    readonly ComboBox _canvasZoom;
    readonly Label _canvasRatio;
    readonly CanvasRegionPicker _canvasPicker;
    readonly Button _fitDocument;
    readonly Button _fitSelection;
    readonly Button _matchCanvas;
    readonly CheckBox _canvasBackground;
    readonly CheckBox _canvasWires;
    readonly CheckBox _canvasMessages;

    readonly ProgressBar _progress;
    readonly Label _progressResult;
    readonly Label _progressFrame;
    readonly Label _progressElapsed;
    readonly Label _progressRemaining;
    readonly TextArea _log;
    readonly Button _run;
    readonly Button _clean;
    readonly Button _reveal;
    readonly DropDown _postProcess;
    readonly DropDown _frameDisposal;
    readonly TabControl _tabs;
    readonly Label _counter;
    readonly Button _cancel;
    readonly Button _close;

    /// <summary>
    /// How far the read-only summary's background is pushed away from the form's own background
    /// colour, applied in OnLoadComplete once that colour is known.
    /// </summary>
    const float SummaryShade = 0.06f;
    /// <summary>
    /// Starting size of the viewport preview control in pixels. The Fill row it sits in lets it
    /// grow with the window.
    /// </summary>
    const int PreviewWidth = 360;
    const int PreviewHeight = 240;

    /// <summary>What lies between a caption and the control to its right.</summary>
    const int CaptionGutter = 8;

    /// <summary>Wide enough for "1000" and a small bit of padding.</summary>
    const int FrameFieldWidth = 70;

    /// <summary>Wide enough for "999.976 NTSC" and a small bit of padding.</summary>
    const int RateFieldWidth = 150;

    /// <summary>What runs two things sitting side by side.</summary>
    const int SpacerWidth = 14;

    /// <summary>The last entry of the animation list, which starts setting up another one.</summary>
    const string AddNewEntry = "Add new animation…";

    /// <summary>Leeway given when framing the whole document, so nothing is drawn on the edge.</summary>
    const float FitMargin = 30;

    /// <summary>
    /// Runs PreviewHandler after PreviewDelay. It is created on first use by SchedulePreview and
    /// stopped when the dialog closes.
    /// </summary>
    DelayedMethod _previewDelay;
    /// <summary>
    /// Byte length of the last viewport preview saved as PNG, used by DescribeSize as the size of
    /// one frame. Zero means not measured yet, and every change that could alter the image resets
    /// it.
    /// </summary>
    long _measuredFrame;
    long _measuredCanvas;

    /// <summary>
    /// A second timer for previews started by Rhino view changes. Its delay scales with the capture
    /// size, and _viewportDelayUsed records the delay it was built with so it is rebuilt only when
    /// that delay changes.
    /// </summary>
    DelayedMethod _viewportDelay;
    TimeSpan _viewportDelayUsed;

    // Where each page lives in the tab control, order relied on by the selection changed handler.
    const int AnimationTabIndex = 0;
    const int BindingTabIndex = 1;
    const int ViewportTabIndex = 2;
    const int CanvasTabIndex = 3;

    /// <summary>How long the preview waits for the dialog to settle before it renders.</summary>
    static readonly TimeSpan PreviewDelay = TimeSpan.FromMilliseconds(200);

    /// <summary>
    /// Opens the dialog, or brings the open one forward. A null document does nothing, and any
    /// exception is logged rather than passed to the caller.
    /// </summary>
    public static void ShowAnimation(Document document, Animation animation)
    {
      if (document is null) return;
      try
      {
        // When a window is already open, Adopt may leave it on its current animation if a run is
        // under way, if the document differs, or if the animation is null or already shown.
        var form = _instance;
        if (form is not null && !form.IsDisposed)
        {
          form.Adopt(document, animation);
          form.BringToFront();
          return;
        }
        var created = new AnimationForm(document, animation);
        _instance = created;
        // Clearing the static field on close lets the next call build a new window instead of
        // reusing a disposed one.
        created.Closed += (_, _) => _instance = null;
        created.Show();
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(ShowAnimation) + "()"); }
    }

    /// <summary>
    /// Adopts the animation already driving <paramref name="objectId"/>, or starts one for it,
    /// and opens the dialog on it.
    /// </summary>
    public static void ShowAnimationFor(Document document, Guid objectId)
    {
      if (document is null) return;
      try
      {
        var form = _instance;
        // Only a window already showing this same document takes the object directly. Otherwise
        // the server adopts the object into an animation, and ShowAnimation opens the dialog or
        // brings the other window forward.
        if (form is not null && !form.IsDisposed && form._document == document)
        {
          form.AdoptObject(objectId);
          form.BringToFront();
          return;
        }
        ShowAnimation(document, document.Animations.Adopt(objectId));
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(ShowAnimationFor) + "()"); }
    }

    /// <summary>Dialog, for a window already open: adds <paramref name="objectId"/> and shows its tab.</summary>
    void AdoptObject(Guid objectId)
    {
      // Bindings cannot change during a run, so the user is told why instead of the request being
      // silently dropped.
      if (_server.IsRunning)
      {
        MessageBox.Show(this, "This animation is running. Objects cannot be added to it until it finishes.",
          "Animation", MessageBoxType.Warning);
        return;
      }
      // Contains prevents a second binding for an object this animation already drives. Either way
      // the Objects tab is shown.
      if (!_animation.Contains(objectId)) AddBinding(objectId);
      _tabs.SelectedIndex = BindingTabIndex;
    }

    /// <summary>Switches the dialog to another animation of the same document, unless one is running.</summary>
    void Adopt(Document document, Animation animation)
    {
      // Each guard leaves the dialog as it is. Switching is not allowed mid-run, only animations
      // of the document this window was built for are accepted, and re-adopting the current one
      // would reload it for nothing.
      if (_server.IsRunning) return;
      if (!ReferenceEquals(document, _document)) return;
      if (animation is null || animation.Id == _animation.Id) return;
      _animation = animation;
      RefreshAnimationList();
      LoadAnimation();
    }

    /// <summary>
    /// Builds every control and wires its handler, lays out the five tabs, loads the animation and
    /// only then subscribes to Rhino, document and server events. Those subscriptions are removed
    /// in ClosingHandler.
    /// </summary>
    AnimationForm(Document document, Animation animation)
    {
      _document = document;
      _server = document.Animations;
      // _server must be set before this line, because FirstOrNew reads it to pick or create the
      // animation.
      _animation = animation ?? FirstOrNew();

      Title = "Grasshopper Animation";
      ShowInTaskbar = false;
      Resizable = true;
      Width = 550;
      MinimumSize = new Size(500, 400);

      _animations = new DropDown();
      _animations.SelectedIndexChanged += AnimationSelectedHandler;
      _name = new TextBox();
      // Every handler below first returns when _loading is set, so values written by LoadAnimation
      // or a refresh are not written back into the animation as edits.
      _name.TextChanged += (_, _) =>
        {
          if (_loading) return;
          _animation.Name = _name.Text;
          RefreshAnimationList();
          RefreshFolders();
        };
      _customFolder = new CheckBox { ToolTip = "Write this animation somewhere other than underneath the global folder." };
      _customFolder.CheckedChanged += (_, _) => { if (!_loading) CustomFolderHandler(); };
      _folder = new TextBox { ToolTip = "The specific folder where this animations saves its frames." };
      // Only reachable when the custom folder box is checked, since UpdateEnabledState disables
      // the field otherwise. RefreshFolders then leaves the typed text alone because CustomFolder
      // is true.
      _folder.TextChanged += (_, _) =>
      {
        if (_loading) return;
        _animation.Folder = _folder.Text;
        RefreshFolders();
      };
      _browseFolder = Push("Change…", "Select a custom folder for this animation.");
      _browseFolder.Click += (_, _) => BrowseHandler(_folder);
      _baseFolder = new TextBox { ToolTip = "The default folder for all animations." };
      // The base folder is static on Animation, so changing it here moves every animation that
      // does not use a custom folder.
      _baseFolder.TextChanged += (_, _) =>
      {
        if (_loading) return;
        Animation.BaseFolder = _baseFolder.Text;
        RefreshFolders();
      };
      _summary = new TextArea { Wrap = false, ReadOnly = true };
      _summary.Font = Grasshopper2.Eto.Drawing.StandardFonts.Mono(Grasshopper2.Eto.Drawing.FontSize.Normal, FontStyle.None);
      _summary.BackgroundColor = SystemColors.ControlBackground;

      _bindings = new AnimationWell(document);
      _bindings.RemoveRequested += (_, e) => RemoveBinding(e.Binding);
      _bindings.FrameCountRequested += (_, e) => AdoptFrameCount(e.Binding);
      _bindings.AddRequested += AddObjectHandler;
      _bindings.LimitRequested += (_, e) => CaptureLimit(e.Binding, e.Start);
      _bindings.EnableRequested += (_, e) => EnableBinding(e.Binding, e.Start);

      _frames = new TextBox { Width = FrameFieldWidth, TextAlignment = TextAlignment.Center };
      _frames.TextChanged += (_, _) => { if (!_loading) FramesTypedHandler(); };
      // When focus leaves, RefreshTiming puts the stored frame count back into the field, which
      // replaces any text FramesTypedHandler rejected.
      _frames.LostFocus += (_, _) => RefreshTiming();
      _rate = new DropDown { Width = RateFieldWidth };
      _rate.SelectedIndexChanged += (_, _) => { if (!_loading) RateChosenHandler(); };

      _cyclic = new CheckBox
      {
        Text = "Loop",
        ToolTip = "A looping animation drops the final frame, to avoid a discontinuity at the start of each loop."
      };
      // Looping changes the number of images written, so the timing, paths and summary are all
      // rebuilt.
      _cyclic.CheckedChanged += (_, _) =>
        {
          if (_loading) return;
          _animation.Cyclic = _cyclic.Checked == true;
          RefreshTiming();
        };

      _captureViewport = new CheckBox { Text = "Capture Rhino viewport" };
      // Turning the viewport capture on or off enables or disables all the viewport controls and
      // changes what the summary lists.
      _captureViewport.CheckedChanged += (_, _) =>
        {
          if (_loading) return;
          _animation.CaptureViewport = _captureViewport.Checked == true;
          UpdateEnabledState();
          RefreshSummary();
        };
      _viewport = new DropDown();
      _viewport.SelectedIndexChanged += (_, _) => { if (!_loading) ViewportChosenHandler(); };
      _viewportPath = new Label { TextColor = Colors.Gray };
      _viewportTemplate = new TextBox
      {
        ToolTip = "The longest run of hashes is replaced with the zero padded frame number. "
                + "Folders may be included, and are created as needed."
      };
      // Changing the template changes the file names, so the example path under the field is
      // rebuilt.
      _viewportTemplate.TextChanged += (_, _) =>
        {
          if (_loading) return;
          _animation.ViewportTemplate = _viewportTemplate.Text;
          RefreshFolders();
        };
      _viewportSize = CreateSizeField();
      _viewportSize.TextChanged += (_, _) => { if (!_loading) ViewportSizeTypedHandler(); };
      // On leaving the field, ShowSizes rewrites the text from the stored width and height.
      // Partial or invalid input is replaced by the last size that parsed.
      _viewportSize.LostFocus += (_, _) => ShowSizes();
      _transparent = new CheckBox { Text = "Transparent" };
      _transparent.CheckedChanged += (_, _) =>
        {
          if (_loading) return;
          _animation.TransparentBackground = _transparent.Checked == true;
          StalePreview();
        };
      _grid = new CheckBox { Text = "Grid" };
      _grid.CheckedChanged += (_, _) =>
        {
          if (_loading) return;
          _animation.DrawGrid = _grid.Checked == true;
          StalePreview();
        };
      _axes = new CheckBox { Text = "Axes" };
      _axes.CheckedChanged += (_, _) =>
        {
          if (_loading) return;
          _animation.DrawAxes = _axes.Checked == true;
          StalePreview();
        };
      _viewportPreview = new AnimationPreviewControl { Size = new Size(PreviewWidth, PreviewHeight) };
      _viewportPreviewNote = new Label { TextColor = Colors.Gray };

      _captureCanvas = new CheckBox { Text = "Capture Grasshopper canvas" };
      _captureCanvas.CheckedChanged += (_, _) =>
        {
          if (_loading) return;
          _animation.CaptureCanvas = _captureCanvas.Checked == true;
          StaleCanvas();
          UpdateEnabledState();
          RefreshSummary();
        };
      _canvasPath = new Label { TextColor = Colors.Gray };
      _canvasTemplate = new TextBox
      {
        ToolTip = "The longest run of hashes is replaced with the zero padded frame number. "
                + "Folders may be included, and are created as needed."
      };
      _canvasTemplate.TextChanged += (_, _) =>
        {
          if (_loading) return;
          _animation.CanvasTemplate = _canvasTemplate.Text;
          RefreshFolders();
        };
      _canvasSize = CreateSizeField();
      _canvasSize.TextChanged += (_, _) => { if (!_loading) CanvasSizeTypedHandler(); };
      _canvasSize.LostFocus += (_, _) => ShowSizes();
      // With this checked the typed resolution drives the capture. Without it the size field is
      // disabled, as UpdateEnabledState shows.
      _canvasFixed = new CheckBox
      {
        ToolTip = "Fix the resolution. The capture region is then sized by the resolution and the zoom, "
                + "and can only be moved."
      };
      _canvasFixed.CheckedChanged += (_, _) => { if (!_loading) CanvasFixedChangedHandler(); };
      _canvasZoom = new ComboBox { ToolTip = "Pixels per canvas unit, as a percentage. 100% is the canvas at actual size." };
      _canvasZoom.TextChanged += (_, _) => { if (!_loading) CanvasZoomTypedHandler(); };
      _canvasZoom.LostFocus += (_, _) => ShowSizes();
      _canvasRatio = new Label { TextColor = Colors.Gray, VerticalAlignment = VerticalAlignment.Top };
      _canvasPicker = new CanvasRegionPicker { Size = new Size(-1, 180) };
      // RegionChanged fires while the region is being dragged and only updates the displayed
      // sizes. RegionCommitted marks the document modified and drops the canvas measurement once
      // the edit is finished.
      _canvasPicker.RegionChanged += (_, _) =>
        {
          ShowSizes();
          RefreshSummary();
        };
      _canvasPicker.RegionCommitted += (_, _) =>
        {
          _document.Modify();
          StaleCanvas();
        };
      _fitDocument = new Button { Text = "Fit Document", ToolTip = "Frame every object in the document." };
      // The document's attribute bounds are grown by FitMargin on each side before the region is
      // fitted to them.
      _fitDocument.Click += (_, _) => FrameRegion(_document.Objects.AttributeBounds.AdjustSides(FitMargin));
      _fitSelection = new Button { Text = "Fit Selection", ToolTip = "Frame the selected objects." };
      _fitSelection.Click += (_, _) => FrameRegion(SelectionBounds().AdjustSides(FitMargin));
      _matchCanvas = new Button { Text = "Match Canvas", ToolTip = "Frame what the Grasshopper canvas is showing right now." };
      // With no canvas resolved the rectangle is empty, and FrameRegion ignores empty rectangles.
      _matchCanvas.Click += (_, _) => FrameRegion(AnimationServer.ResolveCanvas(_document)?.VisibleFrame ?? RectangleF.Empty);
      _canvasBackground = new CheckBox { Text = "Background" };
      // Only the stored flag is guarded by _loading. The picker repaint, the dropped measurement
      // and the summary refresh also run when LoadAnimation sets the box.
      _canvasBackground.CheckedChanged += (_, _) =>
        {
          if (!_loading) _animation.CanvasBackground = _canvasBackground.Checked == true;
          _canvasPicker.Invalidate();
          StaleCanvas();
          RefreshSummary();
        };
      _canvasWires = new CheckBox { Text = "Wires" };
      _canvasWires.CheckedChanged += (_, _) =>
        {
          if (!_loading) _animation.CanvasWires = _canvasWires.Checked == true;
          _canvasPicker.Invalidate();
          StaleCanvas();
          RefreshSummary();
        };
      _canvasMessages = new CheckBox { Text = "Balloons" };
      _canvasMessages.CheckedChanged += (_, _) =>
        {
          if (!_loading) _animation.CanvasMessages = _canvasMessages.Checked == true;
          StaleCanvas();
          RefreshSummary();
        };

      _progressFrame = new Label();
      _progressElapsed = new Label();
      _progressRemaining = new Label();
      _log = new TextArea { ReadOnly = true, Wrap = false };
      _log.Font = Grasshopper2.Eto.Drawing.StandardFonts.Mono(Grasshopper2.Eto.Drawing.FontSize.Small, FontStyle.None);
      _log.BackgroundColor = Grasshopper2.Eto.Drawing.OsColours.WindowBackground.Contrast(RecessContrast);
      // The bar works in thousandths. Encode progress and run progress are both fractions scaled
      // by MaxValue.
      _progress = new ProgressBar { MinValue = 0, MaxValue = 1000 };
      _progressResult = new Label { TextColor = Colors.Gray };
      // Hidden until a run starts. It shows the current frame or encode stage next to the Close
      // button, so it stays visible from any tab.
      _counter = new Label { TextColor = Colors.Gray, Visible = false };
      _postProcess = new DropDown { ToolTip = "Select a video encoding option." };
      _postProcess.SelectedIndexChanged += (_, _) => { if (!_loading) PostProcessChosenHandler(); };
      _frameDisposal = new DropDown { ToolTip = "Choose what happens to the animation frame images." };
      // The disposal choice is stored at once. PostProcessHandler reads it after encoding to
      // decide whether to delete the frames.
      _frameDisposal.SelectedIndexChanged += (_, _) => { if (!_loading) _animation.FrameDisposal = SelectedDisposal(); };
      _cancel = Push("Cancel", "Stop the animation.");
      // Cancel is enabled only while a run or an encode is in progress, as set by
      // UpdateEnabledState.
      _cancel.Enabled = false;
      _cancel.Click += CancelHandler;
      _run = Push("Run", "Start running the animation and begin capturing its frames.");
      _run.Click += (_, _) => RunHandler();
      _clean = Push("Clean", "Delete the frames already in the folder. This will cause the next run to start from scratch.");
      _clean.Click += (_, _) => CleanHandler();
      _reveal = Push("Show Files", "Open the folder the frames and video files are written to.");
      _reveal.Click += (_, _) => RevealHandler();
      _close = Push("Close");
      _close.Click += (_, _) => Close();

      // The order of these pages must match the tab index constants, and RunHandler selects the
      // last page as the Animate tab.
      _tabs = new TabControl();
      _tabs.Pages.Add(new TabPage(CreateProjectTab()) { Text = "Project" });
      _tabs.Pages.Add(new TabPage(CreateBindingTab()) { Text = "Objects" });
      _tabs.Pages.Add(new TabPage(CreateViewportTab()) { Text = "Viewport" });
      _tabs.Pages.Add(new TabPage(CreateCanvasTab()) { Text = "Canvas" });
      _tabs.Pages.Add(new TabPage(CreateAnimateTab()) { Text = "Animate" });
      _tabs.SelectedIndexChanged += TabSelectedHandler;

      // LoadAnimation must follow PopulateViewports so that SelectViewport can find the stored
      // viewport among the Rhino view names.
      Content = CreateLayout();
      PopulateViewports();
      RefreshAnimationList();
      LoadAnimation();

      // Rhino's view events are static, so these handlers stay attached until ClosingHandler
      // removes them.
      Rhino.Display.RhinoView.Modified += ViewModifiedHandler;
      Rhino.Display.DisplayPipeline.DisplayModeChanged += DisplayModeChangedHandler;
      _document.Objects.ObjectAdded += ObjectsChangedHandler;
      _document.Objects.ObjectRemoved += ObjectsChangedHandler;
      _document.Objects.ObjectLayoutChanged += ObjectsChangedHandler;
      _document.Objects.ObjectSelectionChanged += ObjectsChangedHandler;
      _document.Objects.ObjectDisplayChanged += ObjectsChangedHandler;
      _document.Objects.ObjectEnabledChanged += ObjectsChangedHandler;
      _server.Progress += ProgressHandler;
      Closing += ClosingHandler;
    }

    /// <summary>
    /// _shuttingDown lets ClosingHandler allow a close during a run. _loading marks programmatic
    /// control updates. The two stale flags start true so the first visit to a tab renders or
    /// measures.
    /// </summary>
    bool _shuttingDown;
    bool _loading;
    bool _previewStale = true;
    bool _canvasStale = true;

    protected override void OnLoadComplete(EventArgs e)
    {
      base.OnLoadComplete(e);
      try
      {
        // Caption widths are set here because each label's preferred width is only reliable once
        // the form has loaded.
        AlignCaptions();
        _summary.BackgroundColor = BackgroundColor.Contrast(SummaryShade);
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(OnLoadComplete) + "()"); }
    }

    /// <summary>
    /// A shorthand for the shared button factory, so the many button declarations stay on one line.
    /// </summary>
    static Button Push(string text, string tooltip = null)
    {
      return AnimationUi.Push(text, tooltip);
    }

    /// <summary>
    /// Numeric rather than a drop down, or a project at 4K could not be asked for at all. The
    /// drop down still offers the common sizes (and, for a viewport, the one Rhino is showing),
    /// so the obvious ones are not a matter of typing.
    /// </summary>
    static ComboBox CreateSizeField()
    {
      return new ComboBox { ToolTip = "Width and height in pixels. Pick a common size or type one." };
    }

    /// <summary>
    /// The common sizes, and for the viewport the size Rhino is actually showing. What was typed
    /// into the field is kept while the list is rebuilt.
    /// </summary>
    void RefreshSizes(ComboBox field, bool includeViewport)
    {
      // The flag is saved and restored rather than cleared, so a refresh called during
      // LoadAnimation does not end that load's protection early.
      var wasLoading = _loading;
      _loading = true;
      try
      {
        var typed = field.Text;
        field.Items.Clear();
        if (includeViewport)
        {
          // The size Rhino is showing for the chosen view is offered first, labelled "(viewport)".
          // TryReadSize still reads the first two numbers from it.
          var active = AnimationServer.FindView(_animation.ViewportName)?.ActiveViewport?.Size ?? System.Drawing.Size.Empty;
          if (active.Width > 0 && active.Height > 0)
            field.Items.Add($"{active.Width} x {active.Height} (viewport)");
        }
        foreach (var size in _sizes) field.Items.Add(size);
        // Clearing the items can clear the text too, so what the user had typed or loaded is put
        // back.
        field.Text = typed;
      }
      finally { _loading = wasLoading; }
    }

    /// <summary>
    /// Every caption shares the widest one's width, so the fields to their right line up.
    /// </summary>
    readonly System.Collections.Generic.List<Label> _captions = new System.Collections.Generic.List<Label>();

    /// <summary>Empty panels that take the width of the control they stand in for.</summary>
    readonly System.Collections.Generic.List<(Panel, Control)> _blanks = new System.Collections.Generic.List<(Panel, Control)>();

    /// <summary>
    /// Each caption is recorded so AlignCaptions can later give all of them the same width.
    /// </summary>
    Label Caption(string text)
    {
      var caption = new Label
      {
        Text = text ?? string.Empty,
        TextAlignment = TextAlignment.Right,
        VerticalAlignment = VerticalAlignment.Top
      };
      _captions.Add(caption);
      return caption;
    }

    /// <summary>Run after the form is sized, when every caption and blank is as wide as it is going to get.</summary>
    void AlignCaptions()
    {
      var widest = 0f;
      for (var i = 0; i < _captions.Count; i++) widest = Math.Max(widest, _captions[i].GetPreferredSize().Width);
      // For example, a widest caption measuring 72.3 pixels gives every caption 73 + 8 = 81
      // pixels, so the fields to their right start in one column.
      var width = (int)Math.Ceiling(widest) + CaptionGutter;
      for (var i = 0; i < _captions.Count; i++) _captions[i].Width = width;
      // Each blank takes the preferred width of the control it stands in for, so the fields after
      // it line up with that control's row.
      for (var i = 0; i < _blanks.Count; i++) _blanks[i].Item1.Width = (int)Math.Ceiling(_blanks[i].Item2.GetPreferredSize().Width);
    }

    /// <summary>
    /// A row is laid out as an optional caption, an optional leading control, then either a
    /// stretchy control followed by fixed ones, or fixed controls followed by empty space.
    /// </summary>
    Control CreateRow(string caption, Control leading, Control stretchy, bool fill, params Control[] trailing)
    {
      var row = new DynamicLayout { DefaultSpacing = new Size(6, 0) };
      row.BeginHorizontal();
      if (caption is not null) row.Add(Caption(caption));
      if (leading is not null) row.Add(leading);
      // Without a stretchy control, a null cell with xscale takes up the spare width, which keeps
      // the fixed controls at their natural size against the left.
      if (stretchy is null)
      {
        for (var i = 0; i < trailing.Length; i++) row.Add(trailing[i]);
        row.Add(null, xscale: true);
      }
      else
      {
        // The stretchy control gets the width between the caption and the fixed controls.
        row.Add(stretchy, xscale: true, yscale: fill);
        for (var i = 0; i < trailing.Length; i++) row.Add(trailing[i]);
      }
      row.EndHorizontal();
      return row;
    }

    /// <summary>A caption, a stretchy control that fills the width, and controls that do not.</summary>
    void Stretch(DynamicLayout layout, string caption, Control stretchy, params Control[] trailing)
    {
      layout.Add(CreateRow(caption, null, stretchy, false, trailing), xscale: true);
    }

    /// <summary>Like Stretch, but also grows with the window.</summary>
    void Fill(DynamicLayout layout, string caption, Control stretchy)
    {
      layout.Add(CreateRow(caption, null, stretchy, true), xscale: true, yscale: true);
    }

    /// <summary>A caption and controls with everything at its natural size.</summary>
    void Fixed(DynamicLayout layout, string caption, params Control[] controls)
    {
      layout.Add(CreateRow(caption, null, null, false, controls), xscale: true);
    }

    /// <summary>Takes the space down one side, so whatever follows sits on that side.</summary>
    static void Slack(DynamicLayout layout) { layout.Add(null, yscale: true); }

    /// <summary>An empty space between groups of fixed sized rows.</summary>
    static void Gap(DynamicLayout layout) { layout.Add(new Panel { Height = 10 }); }

    /// <summary>A tab page, with the padding and spacing all of them share.</summary>
    static DynamicLayout CreatePage()
    {
      return new DynamicLayout
      {
        Padding = new Padding(10),
        DefaultSpacing = new Size(6, 5)
      };
    }

    Control CreateLayout()
    {
      var layout = new DynamicLayout { Padding = new Padding(8), DefaultSpacing = new Size(6, 6) };
      layout.Add(_tabs, yscale: true);
      layout.BeginVertical();
      layout.AddRow(_counter, null, _close);
      layout.EndVertical();
      return layout;
    }

    Control CreateProjectTab()
    {
      var page = CreatePage();
      var delete = Push("Delete…", "Delete the current animation setup from the document.");
      delete.Click += DeleteHandler;
      var change = Push("Change…", "Select a new default folder for all animations.");
      change.Click += (_, _) => BrowseHandler(_baseFolder);

      Stretch(page, "Animation", _animations, delete);
      Stretch(page, "Name", _name);
      Gap(page);
      // The blank stands in for the custom folder check box on the row below, so both folder text
      // boxes start at the same column.
      page.Add(CreateRow("Global folder", Blank(_customFolder), _baseFolder, false, change), xscale: true);
      page.Add(CreateRow("Custom folder", _customFolder, _folder, false, _browseFolder), xscale: true);
      Gap(page);
      Fixed(page, "Frames", _frames, Units("at"), _rate, Units("fps"), _cyclic);
      Gap(page);
      Fill(page, "Summary", _summary);
      return page;
    }

    /// <summary>Pads out a row with nothing in it, so the controls under it can line up.</summary>
    Control Blank(Control like)
    {
      var panel = new Panel();
      _blanks.Add((panel, like));
      return panel;
    }

    /// <summary>
    /// The binding well fills the whole page, and grows in both directions with the window.
    /// </summary>
    Control CreateBindingTab()
    {
      var page = CreatePage();
      Fill(page, null, _bindings);
      return page;
    }

    /// <summary>
    /// A small grey label that sits after a field, such as "at" and "fps" in the frames row.
    /// </summary>
    static Label Units(string text)
    {
      return new Label { Text = text, VerticalAlignment = VerticalAlignment.Top, TextColor = Colors.Gray };
    }

    Control CreateViewportTab()
    {
      var page = CreatePage();
      Fixed(page, "", _captureViewport);
      Gap(page);
      Stretch(page, "File names", _viewportTemplate);
      Stretch(page, "", _viewportPath);
      Gap(page);
      Fixed(page, "Viewport", _viewport);
      Stretch(page, "Capture", _viewportSize, Spacer(), FlagRow(_transparent, _grid, _axes));

      // The image takes what the window is not using, the same as the canvas region.
      Fill(page, "Preview", _viewportPreview);
      Fixed(page, "", _viewportPreviewNote);
      return page;
    }

    Control CreateCanvasTab()
    {
      var page = CreatePage();
      Fixed(page, "", _captureCanvas);
      Gap(page);
      Stretch(page, "File names", _canvasTemplate);
      Stretch(page, "", _canvasPath);
      Gap(page);
      Fixed(page, "Capture", FlagRow(_canvasBackground, _canvasWires, _canvasMessages));
      page.Add(CreateRow("Resolution", _canvasFixed, _canvasSize, false, _canvasRatio, _canvasZoom), xscale: true);
      Gap(page);
      Fill(page, "Region", _canvasPicker);
      Stretch(page, "", ButtonRow(_fitDocument, _fitSelection, _matchCanvas));
      return page;
    }

    Control CreateAnimateTab()
    {
      var page = CreatePage();
      Stretch(page, "Run", ButtonRow(_run, _clean, _cancel, _reveal));
      Fixed(page, "Post-process", _postProcess, _frameDisposal);
      Gap(page);
      Stretch(page, "Progress", _progress);
      Fixed(page, "Frame", _progressFrame);
      Fixed(page, "Elapsed", _progressElapsed);
      Fixed(page, "Remaining", _progressRemaining);
      Gap(page);
      Stretch(page, "Result", _progressResult);
      Fill(page, "Log", _log);
      return page;
    }

    /// <summary>Buttons side by side, sharing the width of the row.</summary>
    static Control ButtonRow(params Control[] buttons)
    {
      // Every cell is given scaling on, so the buttons share the row's width equally.
      var row = new TableLayout { Spacing = new Size(6, 0) };
      var cells = new TableRow();
      for (var i = 0; i < buttons.Length; i++) cells.Cells.Add(new TableCell(buttons[i], true));
      row.Rows.Add(cells);
      return row;
    }

    static Control Spacer()
    {
      return new Panel { Width = SpacerWidth };
    }

    /// <summary>Check boxes side by side at their natural size, rather than spread out across the window.</summary>
    static Control FlagRow(Control a, Control b, Control c)
    {
      var row = new DynamicLayout { DefaultSpacing = new Size(10, 0) };
      row.AddRow(a, b, c, null);
      return row;
    }

    #endregion

    #region Post-processing

    /// <summary>
    /// Rebuilds the post-process list, including whether each entry needs FFmpeg.
    /// An entry that cannot be used is still shown, so that choosing it can explain.
    /// </summary>
    void RefreshPostProcess()
    {
      // Items are rebuilt under _loading, so selecting the stored entry does not fire
      // PostProcessChosenHandler.
      var wasLoading = _loading;
      _loading = true;
      try
      {
        var available = VideoEncoder.IsAvailable;
        _postProcess.Items.Clear();
        for (var i = 0; i < _postProcesses.Length; i++)
        {
          var label = _postProcesses[i].Item2;
          // Entries are never hidden. The suffix only marks that FFmpeg is missing, and choosing
          // such an entry offers to install it.
          if (!available && VideoEncoder.NeedsFfmpeg(_postProcesses[i].Item1)) label += " (needs FFmpeg)";
          _postProcess.Items.Add(label);
          if (_postProcesses[i].Item1 == _animation.PostProcess) _postProcess.SelectedIndex = i;
        }
        // If the stored value matches no entry, the first entry (None) is selected.
        if (_postProcess.SelectedIndex < 0) _postProcess.SelectedIndex = 0;

        _frameDisposal.Items.Clear();
        for (var i = 0; i < _frameDisposals.Length; i++)
        {
          _frameDisposal.Items.Add(_frameDisposals[i].Item2);
          if (_frameDisposals[i].Item1 == _animation.FrameDisposal) _frameDisposal.SelectedIndex = i;
        }
        if (_frameDisposal.SelectedIndex < 0) _frameDisposal.SelectedIndex = 0;
      }
      finally { _loading = wasLoading; }
    }

    /// <summary>
    /// An index outside the table, such as -1 when nothing is selected, reads as None.
    /// </summary>
    PostProcess SelectedPostProcess()
    {
      var index = _postProcess.SelectedIndex;
      return index < 0 || index >= _postProcesses.Length ? PostProcess.None : _postProcesses[index].Item1;
    }

    /// <summary>
    /// An index outside the table reads as Keep, so frames are only deleted when the user picked
    /// Delete.
    /// </summary>
    FrameDisposal SelectedDisposal()
    {
      var index = _frameDisposal.SelectedIndex;
      return index < 0 || index >= _frameDisposals.Length ? FrameDisposal.Keep : _frameDisposals[index].Item1;
    }

    /// <summary>
    /// Choosing an encode option that needs FFmpeg, when it is not installed, offers installation
    /// and does not keep the encode option if the user says no.
    /// </summary>
    void PostProcessChosenHandler()
    {
      // Only an entry that needs FFmpeg while it is missing goes through the install dialog. Any
      // other choice is stored at once.
      var chosen = SelectedPostProcess();
      if (VideoEncoder.NeedsFfmpeg(chosen) && !VideoEncoder.IsAvailable)
      {
        if (!FfmpegDialog.Show(this))
        {
          _animation.PostProcess = PostProcess.None; // The None entry, which never needs anything.
          RefreshPostProcess();
          UpdateEnabledState();
          return;
        }
        _animation.PostProcess = chosen;
        RefreshPostProcess(); // Now installed, so the label no longer says so.
        UpdateEnabledState();
        return;
      }
      _animation.PostProcess = chosen;
      UpdateEnabledState();
    }

    /// <summary>Encodes each captured stream in turn into the chosen format.</summary>
    async Task PostProcessHandler()
    {
      // True in the list stands for the viewport stream and false for the canvas, with the
      // viewport encoded first when both are captured.
      var format = _animation.PostProcess;
      if (format == PostProcess.None) return;
      var streams = new System.Collections.Generic.List<bool>();
      if (_animation.CaptureViewport) streams.Add(true);
      if (_animation.CaptureCanvas) streams.Add(false);
      if (streams.Count == 0) return;

      // _encoding counts as running in UpdateEnabledState and ClosingHandler, so the dialog is
      // locked and cannot close until the finally block clears it.
      _encoding = true;
      _encodeCancel = new CancellationTokenSource();
      UpdateEnabledState();

      var token = _encodeCancel.Token;
      var animation = _animation;
      // Taken once before the loop so the progress text uses the same total for each stream.
      var count = animation.ImageCount;
      var written = new System.Collections.Generic.List<string>();
      try
      {
        for (var i = 0; i < streams.Count; i++)
        {
          var viewport = streams[i];
          var label = viewport ? "viewport" : "canvas";
          _counter.Text = "Encoding " + label + "…";
          _counter.Visible = true;
          Log(string.Empty);
          Log($"Encoding {label} as {format}…");

          var width = viewport ? animation.ViewportWidth : animation.CanvasWidth;
          var height = viewport ? animation.ViewportHeight : animation.CanvasHeight;
          // The encoder may need other dimensions than the captured ones. When they differ, the
          // log says which size the video will have.
          VideoEncoder.OutputSize(format, width, height, out var outWidth, out var outHeight);
          if (outWidth != width || outHeight != height)
            Log($"    {width}x{height} cannot be encoded as it stands, so the video is {outWidth}x{outHeight}.");
          FlushLog(true);

          Action<int> progress = frame => ShowEncodeProgress(frame, count);
          Action<string> stage = text => ShowEncodeStage(label + ": " + text);
          // Encoding runs on a worker task. Its progress and stage callbacks return to the UI
          // thread through AsyncInvoke.
          var result = await Task.Run(() => VideoEncoder.Encode(animation, viewport, format, progress, stage, token));
          if (!result.Success)
          {
            Log("FAILED: " + result.Message);
            FlushLog(true);
            // A failed stream stops the loop, so no later stream is encoded and the frames are not
            // deleted. The finally block still unlocks the dialog.
            return;
          }
          Log(result.File);
          FlushLog(true);
          written.Add(result.File);
        }

        _progress.Value = _progress.MaxValue;
        _progressResult.Text += $" Encoded {string.Join(", ", written.ConvertAll(Path.GetFileName))}.";
        // The last video written is what Show Files opens.
        if (written.Count > 0) _lastEncoded = written[written.Count - 1];

        // Frames are deleted only after every stream has encoded.
        if (_animation.FrameDisposal == FrameDisposal.Delete) DeleteFrames();
      }
      finally
      {
        // This runs on success, failure or cancellation, so the controls are always re-enabled and
        // the token source is disposed exactly once.
        _encoding = false;
        _encodeCancel?.Dispose();
        _encodeCancel = null;
        UpdateEnabledState();
      }
    }

    /// <summary>Shows the encoder's current stage, from whichever thread reports it.</summary>
    void ShowEncodeStage(string text)
    {
      // The IsDisposed check covers a dialog that closed before the queued update ran.
      Application.Instance.AsyncInvoke(() =>
        {
          if (IsDisposed) return;
          _counter.Text = text;
          _progressFrame.Text = text;
        });
    }

    void ShowEncodeProgress(int frame, int count)
    {
      Application.Instance.AsyncInvoke(() =>
        {
          if (IsDisposed) return;
          if (count > 0)
          {
            // For example, frame 50 of 200 gives 0.25, and the bar shows 250 of its 1000 steps. A
            // count of zero leaves the bar as it was.
            var value = Math.Min(1d, frame / (double)count);
            _progress.Value = (int)(value * _progress.MaxValue);
          }
          _progressFrame.Text = $"Encoding frame {frame} of {count}";
        });
    }

    /// <summary>Removes every frame image from the animation folder, once they have all been encoded.</summary>
    void DeleteFrames()
    {
      // Files come from CleanableFiles, so the manifest is removed with the frames and encoded
      // videos stay. A file that cannot be deleted is logged and left out of the count.
      var files = CleanableFiles();
      var deleted = 0;
      for (var i = 0; i < files.Count; i++)
      {
        try
        {
          File.Delete(files[i]);
          deleted++;
        }
        catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(DeleteFrames) + "()"); }
      }

      _progressResult.Text = $"{_progressResult.Text} {deleted} frames deleted.";
      Log($"{deleted} frame images deleted.");
      FlushLog(true);
    }

    #endregion

    #region Animation list

    /// <summary>
    /// There is always at least one: a fresh document has no animations at all, and without this
    /// the dialog would open on a name and a folder that mean nothing. The placeholder is
    /// discarded if left untouched.
    /// </summary>
    Animation FirstOrNew()
    {
      // The first animation in the server's list is reused. Only when there are none is a new one
      // created under a suggested name.
      var existing = _server.Animations;
      if (existing.Length > 0) return existing[0];
      var fresh = new Animation(_server.SuggestName());
      _server.Add(fresh);
      return fresh;
    }

    /// <summary>Rate also accepts anything else, so the value already used is not lost just by opening the dialog.</summary>
    void RefreshRates()
    {
      // Rebuilt under _loading, so selecting the matching entry does not store the rate again.
      var wasLoading = _loading;
      _loading = true;
      try
      {
        _rate.Items.Clear();
        var matched = -1;
        for (var i = 0; i < _rates.Length; i++)
        {
          _rate.Items.Add(_rates[i].Item2);
          // Rates are compared within a millionth, so a stored 29.97 matches the preset 29.97
          // despite floating point rounding.
          if (Math.Abs(_rates[i].Item1 - _animation.FrameRate) < 0.000001) matched = i;
        }
        // A rate not in the table, say 10, gets its own entry "10" at the end, so the dialog shows
        // the real value instead of a wrong preset.
        if (matched < 0)
        {
          _rate.Items.Add($"{_animation.FrameRate:0.###}");
          matched = _rate.Items.Count - 1;
        }
        _rate.SelectedIndex = matched;
      }
      finally { _loading = wasLoading; }
    }

    void RateChosenHandler()
    {
      var index = _rate.SelectedIndex;
      // Choosing that appended entry falls outside the table and changes nothing, since its rate
      // is already the stored one.
      if (index < 0 || index >= _rates.Length) return;
      _animation.FrameRate = _rates[index].Item1;
      _document.Modify();
      RefreshTiming();
    }

    void FramesTypedHandler()
    {
      // Unparseable text, such as a field half cleared while typing, is ignored until it reads as
      // a number.
      if (!int.TryParse(_frames.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var frames)) return;
      // Counts below 2 or above 500000 are not stored. The same cap is used by AdoptFrameCount.
      if (frames < 2 || frames > 500000) return;
      _animation.FrameCount = frames;
      _document.Modify();
      RefreshTiming();
    }

    /// <summary>
    /// Hours, minutes, seconds and frame, at the playback rate. The rate is rounded before the
    /// division, because a count of frames drifts if an NTSC rate is itself rounded.
    /// </summary>
    static string Timecode(int frames, double rate)
    {
      // For example, 75 frames at 24 fps gives 3 whole seconds and 3 frames left over, shown as
      // 00:00:03(003). At 29.97 fps the rate is rounded to 30 first.
      var fps = (int)Math.Round(rate);
      if (fps < 1) fps = 1;
      // The rate is floored at 1 on the line above, so this division never divides by zero.
      var totalSeconds = frames / fps;
      var frame = frames % fps;
      var hours = totalSeconds / 3600;
      var minutes = (totalSeconds / 60) % 60;
      var seconds = totalSeconds % 60;
      return $"{hours:00}:{minutes:00}:{seconds:00}({frame:000})";
    }

    /// <summary>Rebuilds the animation list and leaves the active one selected.</summary>
    void RefreshAnimationList()
    {
      // Rebuilt under _loading so the selection set below does not reach AnimationSelectedHandler
      // as a user choice.
      var wasLoading = _loading;
      _loading = true;
      try
      {
        _animations.Items.Clear();
        var animations = _server.Animations;
        var selected = -1;
        for (var i = 0; i < animations.Length; i++)
        {
          _animations.Items.Add(animations[i].Name);
          if (animations[i].Id == _animation.Id) selected = i;
        }
        // The add entry always comes last, at index Animations.Length, which is how
        // AnimationSelectedHandler recognises it.
        _animations.Items.Add(AddNewEntry);
        _animations.SelectedIndex = selected;
      }
      finally { _loading = wasLoading; }
    }

    /// <summary>The entry after the last animation starts setting up another one, instead of needing a second way to show the dialog.</summary>
    void AnimationSelectedHandler(object sender, EventArgs e)
    {
      if (_loading) return;
      var animations = _server.Animations;
      var index = _animations.SelectedIndex;
      // The add entry sits right after the last animation. An index past it, or -1, is ignored.
      if (index == animations.Length)
      {
        NewAnimation();
        return;
      }
      if (index < 0 || index >= animations.Length) return;
      if (animations[index].Id == _animation.Id) return;
      _animation = animations[index];
      LoadAnimation();
    }

    void NewAnimation()
    {
      // The new animation is added to the server straight away, so it appears in the rebuilt list
      // and can be selected.
      _animation = new Animation(_server.SuggestName());
      _server.Add(_animation);
      RefreshAnimationList();
      LoadAnimation();
      // The name is focused and selected so the user can type over the suggested name at once.
      _name.Focus();
      _name.SelectAll();
    }

    /// <summary>Removes every animation nobody has kept, so the default one does not linger in a document that never used this.</summary>
    void DiscardPlaceholders()
    {
      try
      {
        // Only animations that report IsDefault are removed. Any animation the user has changed
        // stays in the document.
        var animations = _server.Animations;
        for (var i = 0; i < animations.Length; i++)
          if (animations[i].IsDefault) _server.Remove(animations[i]);
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(DiscardPlaceholders) + "()"); }
    }

    void DeleteHandler(object sender, EventArgs e)
    {
      if (MessageBox.Show(
           this,
           "Delete the animation '" + _animation.Name + "'? Images already written are left intact.",
           "Animation",
           MessageBoxButtons.YesNo,
           MessageBoxType.Question,
           MessageBoxDefaultButton.Default) != DialogResult.Yes)
        return;

      // After the removal, FirstOrNew moves to the first remaining animation, or makes a new
      // placeholder if none is left.
      _server.Remove(_animation);
      _animation = FirstOrNew();
      RefreshAnimationList();
      LoadAnimation();
    }

    #endregion

    #region Load and refresh

    /// <summary>
    /// Copies every property of _animation into its control under _loading, then runs the refreshes
    /// that rebuild lists, paths, timing, summary and enabled states.
    /// </summary>
    void LoadAnimation()
    {
      _loading = true;
      try
      {
        _name.Text = _animation.Name;
        _customFolder.Checked = _animation.CustomFolder;
        _folder.Text = _animation.CustomFolder ? _animation.Folder : _animation.ResolvedFolder;
        _baseFolder.Text = Animation.BaseFolder;
        _frames.Text = _animation.FrameCount.ToString();
        _cyclic.Checked = _animation.Cyclic;
        _captureViewport.Checked = _animation.CaptureViewport;

        // An animation with no viewport name takes the active Rhino view's name before the drop
        // down is set.
        DefaultViewport();
        SelectViewport(_animation.ViewportName);
        _viewportTemplate.Text = _animation.ViewportTemplate;
        _viewportSize.Text = FormatSize(_animation.ViewportWidth, _animation.ViewportHeight);
        _transparent.Checked = _animation.TransparentBackground;
        _grid.Checked = _animation.DrawGrid;
        _axes.Checked = _animation.DrawAxes;

        _captureCanvas.Checked = _animation.CaptureCanvas;
        _canvasTemplate.Text = _animation.CanvasTemplate;
        // The canvas region is set up for this document before the picker is given the animation.
        _animation.EnsureCanvasRegion(_document);
        _canvasFixed.Checked = _animation.CanvasFixedResolution;
        _canvasSize.Text = FormatSize(_animation.CanvasWidth, _animation.CanvasHeight);
        _canvasZoom.Text = FormatZoom(_animation.CanvasZoom);
        _canvasRatio.Text = FormatRatio(_animation.CanvasWidth, _animation.CanvasHeight);
        _canvasPicker.Document = _document;
        _canvasPicker.Animation = _animation;
        _canvasBackground.Checked = _animation.CanvasBackground;
        _canvasWires.Checked = _animation.CanvasWires;
        _canvasMessages.Checked = _animation.CanvasMessages;
      }
      finally { _loading = false; }

      // The last encoded video belongs to the previous animation, so Show Files must not open it
      // for this one.
      _lastEncoded = string.Empty;
      RefreshPostProcess();
      StaleCanvas();
      RefreshRates();
      RefreshSizes(_viewportSize, true);
      RefreshSizes(_canvasSize, false);
      RefreshZooms();
      RefreshTiming();
      RefreshFolders();
      UpdateEnabledState();
      StalePreview();
    }

    /// <summary>
    /// Puts the stored frame count back into the field unless the user is typing in it, then
    /// rebuilds bindings, paths and summary, all of which depend on the count.
    /// </summary>
    void RefreshTiming()
    {
      var wasLoading = _loading;
      _loading = true;
      try { if (!_frames.HasFocus) _frames.Text = _animation.FrameCount.ToString(); }
      finally { _loading = wasLoading; }
      RefreshBindings();
      RefreshFolders();
      RefreshSummary();
    }

    /// <summary>
    /// Shows the resolved folder in the folder field when no custom folder is used, and the path of
    /// the last frame under each template.
    /// </summary>
    void RefreshFolders()
    {
      var wasLoading = _loading;
      _loading = true;
      try
      {
        // Only ever a suggestion while no custom folder is used.
        if (!_animation.CustomFolder) _folder.Text = _animation.ResolvedFolder;
      }
      finally { _loading = wasLoading; }

      // The last frame, the longest of each template's names.
      var last = Math.Max(0, _animation.ImageCount - 1);
      // The last frame is used because it has the largest frame number in its name. With no images
      // at all, frame 0 is used instead.
      _viewportPath.Text = Describe(_animation.ViewportFile(last));
      _canvasPath.Text = Describe(_animation.CanvasFile(last));
    }

    /// <summary>
    /// A blank path is shown as a short message instead of an empty label.
    /// </summary>
    static string Describe(string path)
    {
      return string.IsNullOrWhiteSpace(path) ? "No folder set." : path;
    }

    /// <summary>
    /// The binding well is rebuilt from the current animation every time the timing changes.
    /// </summary>
    void RefreshBindings()
    {
      _bindings.Populate(_animation);
    }

    /// <summary>What the animation will write, and roughly how much of it.</summary>
    void RefreshSummary()
    {
      // The first line gives the run's length as a timecode and the rate, then one line per
      // captured stream, then the size estimate.
      var sb = new StringBuilder();
      var count = _animation.ImageCount;
      sb.AppendLine($"{Timecode(count, _animation.FrameRate)} at {_animation.FrameRate:0.###} fps");
      sb.AppendLine();

      // With neither stream captured there is nothing to estimate, so the summary stops after this
      // note.
      if (!_animation.CaptureViewport && !_animation.CaptureCanvas)
      {
        sb.Append("Nothing. Neither the viewport nor the canvas is being captured.");
        _summary.Text = sb.ToString().TrimEnd();
        return;
      }

      // Raw sizes are four bytes per pixel and are computed in long. For example, 100 frames at
      // 1920 × 1080 give 829,440,000 bytes, and 500000 frames at 4K would overflow an int.
      long raw = 0;
      if (_animation.CaptureViewport)
      {
        sb.AppendLine($"{count} viewport images at {_animation.ViewportWidth} × {_animation.ViewportHeight}");
        raw += RawSize(count, _animation.ViewportWidth, _animation.ViewportHeight);
      }
      if (_animation.CaptureCanvas)
      {
        sb.AppendLine($"{count} canvas images at {_animation.CanvasWidth} × {_animation.CanvasHeight}");
        raw += RawSize(count, _animation.CanvasWidth, _animation.CanvasHeight);
      }
      sb.AppendLine();
      // DescribeSize decides between the measured estimate and the uncompressed upper bound.
      sb.Append(DescribeSize(count, raw));
      _summary.Text = sb.ToString().TrimEnd();
    }

    /// <summary>Megabytes with no decimals, never less than one.</summary>
    static string Megabytes(long bytes)
    {
      // For example, a raw size of 200 KB is shown as one megabyte.
      if (bytes < 1024L * 1024L) bytes = 1024L * 1024L; // "0 MB" reads as though nothing is written at all.
      return Prose.ByteSize.FromBytes(bytes).ToString("0 MB");
    }

    /// <summary>A four channel image at this size, uncompressed. PNG is smaller, and then depends on the image.</summary>
    static long RawSize(int frames, int width, int height) => (long)frames * width * height * 4;

    /// <summary>
    /// Estimates the whole run's size from the frames already rendered, because what a frame
    /// compresses to depends entirely on what it shows. Without a measured frame for every
    /// captured stream, the uncompressed size is given as the upper bound.
    /// </summary>
    string DescribeSize(int frames, long raw)
    {
      // Each measured figure is the PNG size of one sample frame, multiplied by the frame count. A
      // 2,000,000 byte viewport sample over 100 frames estimates 200,000,000 bytes.
      long measured = 0;
      var complete = true;
      if (_animation.CaptureViewport)
      {
        // Any captured stream without a measurement makes the estimate incomplete, so the summary
        // falls back to the raw upper bound.
        if (_measuredFrame > 0) measured += _measuredFrame * frames; else complete = false;
      }
      if (_animation.CaptureCanvas)
      {
        if (_measuredCanvas > 0) measured += _measuredCanvas * frames; else complete = false;
      }

      return complete
        ? "Estimated " + Megabytes(measured) + " on disk."
        : "At most " + Megabytes(raw) + " on disk.";
    }

    /// <summary>Width and height from text like "1920 x 1080".</summary>
    static bool TryReadSize(string text, out int width, out int height)
    {
      // Collects every run of digits in order. Looping to one past the end closes a run that ends
      // the string.
      width = 0;
      height = 0;
      if (string.IsNullOrWhiteSpace(text)) return false;

      var numbers = new System.Collections.Generic.List<int>(3);
      var start = -1;
      for (var i = 0; i <= text.Length; i++)
      {
        if (i < text.Length && char.IsDigit(text[i])) { if (start < 0) start = i; continue; }
        if (start < 0) continue;
        // A run too long for an int fails the whole read, as does having fewer than two numbers.
        if (!int.TryParse(text.Substring(start, i - start), out var n)) return false;
        numbers.Add(n);
        start = -1;
      }
      // "1920 x 1080 (1080p)" yields 1920, 1080, 1080. Only the first two are used, so preset
      // labels with suffixes parse too. A zero in either place is rejected.
      if (numbers.Count < 2) return false;
      width = numbers[0];
      height = numbers[1];
      return width > 0 && height > 0;
    }

    static string FormatSize(int width, int height)
    {
      return $"{width} x {height}";
    }

    /// <summary>
    /// Rewrites the size, zoom and ratio fields from the stored values, skipping any field that has
    /// focus so typing is not interrupted.
    /// </summary>
    void ShowSizes()
    {
      var wasLoading = _loading;
      _loading = true;
      try
      {
        if (!_viewportSize.HasFocus) _viewportSize.Text = FormatSize(_animation.ViewportWidth, _animation.ViewportHeight);
        if (!_canvasSize.HasFocus) _canvasSize.Text = FormatSize(_animation.CanvasWidth, _animation.CanvasHeight);
        if (!_canvasZoom.HasFocus) _canvasZoom.Text = FormatZoom(_animation.CanvasZoom);
        _canvasRatio.Text = FormatRatio(_animation.CanvasWidth, _animation.CanvasHeight);
      }
      finally { _loading = wasLoading; }
    }

    /// <summary>Pixels per canvas unit, from a percentage.</summary>
    static bool TryReadZoom(string text, out double zoom)
    {
      // Only the first run of digits, dots and commas is read, and a comma counts as a decimal
      // point.
      zoom = 0;
      if (string.IsNullOrWhiteSpace(text)) return false;
      var index = -1;
      for (var i = 0; i <= text.Length; i++)
      {
        if (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.' || text[i] == ','))
        {
          if (index < 0) index = i;
          continue;
        }
        if (index < 0) continue;
        if (!double.TryParse(
              text.Substring(index, i - index).Replace(',', '.'),
              NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) return false;
        // "150 %" reads as 150 and becomes 1.5 pixels per unit. Anything outside 5% to 2000% is
        // rejected.
        zoom = value / 100d;
        return zoom >= 0.05 && zoom <= 20;
      }
      return false;
    }

    /// <summary>
    /// The inverse of TryReadZoom: 1.5 becomes "150 %", the same form as the preset entries.
    /// </summary>
    static string FormatZoom(double zoom)
    {
      return (zoom * 100).ToString("0.#", CultureInfo.CurrentCulture) + " %";
    }

    /// <summary>The width to height ratio, in small whole numbers where there are any.</summary>
    static string FormatRatio(int width, int height)
    {
      // A zero or negative side gives no ratio text.
      if (width <= 0 || height <= 0) return string.Empty;
      var divisor = width;
      // Euclid's algorithm leaves the greatest common divisor in divisor. 1920 × 1080 has a
      // divisor of 120 and reads 16:9.
      for (var a = height; a != 0;) { (divisor, a) = (a, divisor % a); }
      var w = width / divisor;
      var h = height / divisor;
      // Ratios with a term above 32 are shown as a decimal instead. 2560 × 1080 reduces to 64:27,
      // so it is shown as 2.37:1.
      return w <= 32 && h <= 32
        ? $"{w}:{h}"
        : ((double)width / height).ToString("0.00", CultureInfo.CurrentCulture) + ":1";
    }

    void RefreshZooms()
    {
      var wasLoading = _loading;
      _loading = true;
      try
      {
        // As in RefreshSizes, the typed text is kept while the preset list is rebuilt.
        var typed = _canvasZoom.Text;
        _canvasZoom.Items.Clear();
        foreach (var zoom in _zooms) _canvasZoom.Items.Add(zoom);
        _canvasZoom.Text = typed;
      }
      finally { _loading = wasLoading; }
    }

    /// <summary>Takes the zoom as typed or picked, once it reads as one.</summary>
    void CanvasZoomTypedHandler()
    {
      // Text that does not read as a zoom between 5% and 2000% is ignored until it does. ShowSizes
      // restores the stored value on lost focus.
      if (!TryReadZoom(_canvasZoom.Text, out var zoom)) return;
      _animation.CanvasZoom = zoom;
      _document.Modify();
      _canvasPicker.Refresh();
      ShowSizes();
      StaleCanvas();
      RefreshSummary();
    }

    /// <summary>
    /// Switching the fixed resolution changes which of size and region drives the other. The region
    /// is re-assigned so the Animation applies the constraint now in force.
    /// </summary>
    void CanvasFixedChangedHandler()
    {
      _animation.CanvasFixedResolution = _canvasFixed.Checked == true;
      _document.Modify();
      _animation.CanvasRegion = _animation.CanvasRegion; // Clamp and snap for whichever constraint is now in force.
      _canvasPicker.Refresh();
      ShowSizes();
      StaleCanvas();
      UpdateEnabledState();
      RefreshSummary();
    }

    /// <summary>Fits the region to whatever is being asked for.</summary>
    void FrameRegion(RectangleF target)
    {
      // An empty or inverted target, such as an empty selection or no resolvable canvas, leaves
      // the region unchanged.
      if (target.Width <= 0 || target.Height <= 0) return;
      _animation.FrameCanvasRegion(target);
      _document.Modify();
      _canvasPicker.Refresh();
      ShowSizes();
      StaleCanvas();
      RefreshSummary();
    }

    /// <summary>The canvas area the selected objects occupy, empty when there is no selection.</summary>
    RectangleF SelectionBounds()
    {
      // The first selected object's bounds seed the union, and every later one widens it. Objects
      // without attributes are skipped.
      var bounds = RectangleF.Empty;
      foreach (var obj in _document.Objects.SelectedObjects)
      {
        var attributes = obj.Attributes;
        if (attributes is null) continue;
        bounds = bounds.Width > 0 && bounds.Height > 0
          ? RectangleF.Union(bounds, attributes.Bounds)
          : attributes.Bounds;
      }
      return bounds;
    }

    /// <summary>A pasted or moved object changes what the picker is showing.</summary>
    void ObjectsChangedHandler(object sender, EventArgs e)
    {
      // The repaint is queued on the UI thread. The form may have closed before the queued call
      // runs, hence the IsDisposed check.
      Application.Instance.AsyncInvoke(() =>
        {
          if (IsDisposed) return;
          _canvasPicker.Refresh();
        });
    }

    void ViewportSizeTypedHandler()
    {
      // Unparseable or partial text is ignored, and nothing is stored until both numbers are read.
      if (!TryReadSize(_viewportSize.Text, out var width, out var height)) return;
      _animation.ViewportWidth = width;
      _animation.ViewportHeight = height;
      _document.Modify();
      StalePreview();
      RefreshSummary();
    }

    void CanvasSizeTypedHandler()
    {
      // This field is only enabled with a fixed resolution, so a typed size always goes to the
      // fixed resolution.
      if (!TryReadSize(_canvasSize.Text, out var width, out var height)) return;
      _animation.CanvasWidth = width;
      _animation.CanvasHeight = height;
      _document.Modify();
      _canvasPicker.Refresh();
      _canvasRatio.Text = FormatRatio(_animation.CanvasWidth, _animation.CanvasHeight);
      StaleCanvas();
      RefreshSummary();
    }

    /// <summary>
    /// Fills the viewport drop down with the name of each Rhino view's main viewport in the active
    /// document. Nothing is added when no Rhino document is open.
    /// </summary>
    void PopulateViewports()
    {
      var doc = Rhino.RhinoDoc.ActiveDoc;
      if (doc is null) return;
      foreach (var view in doc.Views)
      {
        var name = view?.MainViewport?.Name;
        if (!string.IsNullOrWhiteSpace(name)) _viewport.Items.Add(name);
      }
    }

    /// <summary>
    /// A viewport name that is already set is left as it is.
    /// </summary>
    void DefaultViewport()
    {
      if (!string.IsNullOrWhiteSpace(_animation.ViewportName)) return;
      var active = Rhino.RhinoDoc.ActiveDoc?.Views?.ActiveView?.MainViewport?.Name;
      if (!string.IsNullOrWhiteSpace(active)) _animation.ViewportName = active!;
    }

    /// <summary>
    /// A new view can show at a different size, so the size list is rebuilt to offer that view's
    /// size.
    /// </summary>
    void ViewportChosenHandler()
    {
      var index = _viewport.SelectedIndex;
      if (index < 0 || index >= _viewport.Items.Count) return;
      _animation.ViewportName = _viewport.Items[index].Text;
      _document.Modify();
      RefreshSizes(_viewportSize, true);
      StalePreview();
    }

    /// <summary>
    /// The comparison ignores case. A name not found among the views is added and selected, so the
    /// stored choice is still shown.
    /// </summary>
    void SelectViewport(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
      {
        _viewport.SelectedIndex = -1;
        return;
      }
      for (var i = 0; i < _viewport.Items.Count; i++)
      {
        if (!string.Equals(name, _viewport.Items[i].Text, StringComparison.OrdinalIgnoreCase)) continue;
        _viewport.SelectedIndex = i;
        return;
      }

      _viewport.Items.Add(name);
      _viewport.SelectedIndex = _viewport.Items.Count - 1;
    }

    /// <summary>
    /// Drops the canvas measurement so the summary falls back to the upper bound until
    /// MeasureCanvas runs again.
    /// </summary>
    void StaleCanvas()
    {
      _measuredCanvas = 0;
      _canvasStale = true;
    }

    /// <summary>
    /// Captures one canvas image and records its PNG size. When canvas capture is off, or the
    /// capture returns nothing or fails, the size stays zero.
    /// </summary>
    void MeasureCanvas()
    {
      _canvasStale = false;
      _measuredCanvas = 0;
      if (!_animation.CaptureCanvas) return;
      try
      {
        var image = AnimationServer.CaptureCanvasImage(_animation, _document);
        if (image is null) return;
        using (image)
        using (var stream = new System.IO.MemoryStream())
        {
          image.Save(stream, ImageFormat.Png);
          _measuredCanvas = stream.Length;
        }
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(MeasureCanvas) + "()"); }
    }

    #endregion

    #region Preview

    /// <summary>
    /// Called after any change that alters the viewport image. The summary is refreshed straight
    /// away because the measured frame size has just been dropped.
    /// </summary>
    void StalePreview()
    {
      _previewStale = true;
      _measuredFrame = 0;
      RefreshSummary();
      // Without viewport capture the preview is cleared and nothing is scheduled.
      if (!_animation.CaptureViewport)
      {
        _viewportPreview.Image = null;
        _viewportPreview.Message = "The viewport is not being captured.";
        _viewportPreviewNote.Text = string.Empty;
        return;
      }
      // Only rendered while the viewport tab is showing.
      if (_tabs is not null && _tabs.SelectedIndex == ViewportTabIndex) SchedulePreview();
    }

    /// <summary>A change to a Rhino view, which may be the one being captured.</summary>
    void ViewModifiedHandler(object sender, Rhino.Display.ViewEventArgs e)
    {
      ViewportChanged(e?.View?.MainViewport?.Name);
    }

    /// <summary>The view modified handler misses a mode being switched, which renders the view all the same.</summary>
    void DisplayModeChangedHandler(object sender, Rhino.Display.DisplayModeChangedEventArgs e)
    {
      ViewportChanged(e?.Viewport?.Name);
    }

    /// <summary>What every view-change handler shares: the name test and the idle refresh.</summary>
    void ViewportChanged(string name)
    {
      // Changes are ignored while loading, after disposal, during a run, and for any view other
      // than the one being captured.
      if (_loading || IsDisposed || _server.IsRunning) return;
      if (string.IsNullOrWhiteSpace(name)) return;
      if (!string.Equals(name, _animation.ViewportName, StringComparison.OrdinalIgnoreCase)) return;
      _previewStale = true;
      _measuredFrame = 0;

      // Off the Viewport tab the preview is only marked stale. TabSelectedHandler schedules it
      // when that tab is shown.
      if (_tabs.SelectedIndex != ViewportTabIndex) return;
      KickViewportDelay();
    }

    /// <summary>A delay sized to the captured image, so the idle refresh waits longer for bigger renders.</summary>
    void KickViewportDelay()
    {
      var delay = ViewportDelayFor(_animation.ViewportWidth, _animation.ViewportHeight);
      // The timer is rebuilt only when the capture size gives a different delay. Otherwise the
      // existing one is kicked again.
      if (_viewportDelay is null || _viewportDelayUsed != delay)
      {
        _viewportDelay?.Stop();
        _viewportDelay = new DelayedMethod(PreviewHandler, delay, int.MaxValue, false);
        _viewportDelayUsed = delay;
      }
      _viewportDelay.Kick();
    }

    /// <summary>Half a second plus a quarter second per megapixel, kept between 0.6 and 3 seconds.</summary>
    static TimeSpan ViewportDelayFor(int width, int height)
    {
      // For example, 1920 × 1080 is about 2.07 megapixels, giving 1018 ms. 640 × 480 comes to 577
      // ms and is raised to 600, and very large sizes stop at 3000.
      var megapixels = width * (double)height / 1_000_000;
      return TimeSpan.FromMilliseconds(Math.Round((500d + 250d * megapixels).Clip(600d, 3000d)));
    }

    /// <summary>Refreshes the preview once the dialog has been idle for a moment.</summary>
    void SchedulePreview()
    {
      // No preview is rendered while a run is under way.
      if (_server.IsRunning) return;
      if (_previewDelay is null) _previewDelay = new DelayedMethod(PreviewHandler, PreviewDelay, int.MaxValue, false);
      _previewDelay.Kick();
    }

    /// <summary>
    /// Both timers call this. It renders only if something marked the preview stale since the last
    /// render.
    /// </summary>
    void PreviewHandler()
    {
      if (IsDisposed || _server.IsRunning) return;
      if (_previewStale) RefreshViewportPreview();
    }

    /// <summary>
    /// The stale flag is cleared first, so a failed capture does not keep retrying on every kick.
    /// </summary>
    void RefreshViewportPreview()
    {
      _previewStale = false;
      if (!_animation.CaptureViewport)
      {
        _viewportPreview.Image = null;
        _viewportPreview.Message = "The viewport is not being captured.";
        _viewportPreviewNote.Text = string.Empty;
        return;
      }

      try
      {
        var width = _animation.ViewportWidth;
        var height = _animation.ViewportHeight;
        // A null image means the named view was not found, or no view name is set, and each case
        // gets its own message.
        var image = AnimationServer.CaptureViewportImage(_animation, width, height);
        if (image is null)
        {
          _viewportPreview.Image = null;
          _viewportPreview.Message = string.IsNullOrWhiteSpace(_animation.ViewportName) ?
            "There is no active Rhino viewport to capture." :
            "There is no Rhino viewport named '" + _animation.ViewportName + "'.";
          return;
        }

        using (image)
        using (var stream = new System.IO.MemoryStream())
        {
          image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
          _measuredFrame = stream.Length;
          // The PNG encoding gives the frame size estimate. The stream is then rewound so the
          // preview bitmap is read from the start.
          stream.Position = 0;
          _viewportPreview.Image = new Bitmap(stream);
        }
        // The new measurement may complete the estimate, so the summary is rebuilt.
        RefreshSummary();

        _viewportPreviewNote.Text =
          $"Inspect the {width} × {height} captured image." + Environment.NewLine
          + "Change the Rhino viewport to modify the camera projection.";
      }
      catch (Exception ex)
      {
        Logger.Add(ex, nameof(AnimationForm) + "." + nameof(RefreshViewportPreview) + "()");
        _viewportPreview.Image = null;
        _viewportPreview.Message = "The viewport could not be captured.";
      }
    }

    /// <summary>
    /// Deferred work runs when its tab is shown: the viewport preview on the Viewport tab, and the
    /// canvas measurement on the first tab, which holds the summary.
    /// </summary>
    void TabSelectedHandler(object sender, EventArgs e)
    {
      if (_loading || _server.IsRunning) return;
      if (_previewStale && _tabs.SelectedIndex == ViewportTabIndex) SchedulePreview();
      // The canvas is measured here rather than on every change because a capture costs a full
      // canvas render.
      if (_canvasStale && _tabs.SelectedIndex == AnimationTabIndex)
      {
        MeasureCanvas();
        RefreshSummary();
      }
      // The picker is refreshed whenever the Canvas tab comes up, since objects may have moved
      // while it was hidden.
      if (_tabs.SelectedIndex == CanvasTabIndex) _canvasPicker.Refresh();
    }

    #endregion

    #region Bindings

    /// <summary>
    /// A null binding is ignored.
    /// </summary>
    void RemoveBinding(AnimationBinding binding)
    {
      if (binding is null) return;
      _animation.Remove(binding.ObjectId);
      _document.Modify();
      RefreshTiming();
    }

    /// <summary>
    /// The target and its resolved start and end give a suggested count of frames for passing
    /// through the binding's range.
    /// </summary>
    void AdoptFrameCount(AnimationBinding binding)
    {
      var target = binding?.Resolve(_document);
      binding.ResolveLimits(target, out var start, out var end);
      var suggested = target is null ? 0 : target.SuggestedFrameCount(start, end);
      if (suggested < 2) return; // A fixed value has no range to pass through.

      // The suggestion is capped at 500000, the same limit as typed frame counts.
      _animation.FrameCount = suggested > 500000 ? 500000 : (int)suggested;
      _document.Modify();
      RefreshTiming();
    }

    void EnableBinding(AnimationBinding binding, bool enabled)
    {
      // Setting the state a binding already has does nothing, so the document is not marked
      // modified.
      if (binding is null || binding.Enabled == enabled) return;
      binding.Enabled = enabled;
      _document.Modify();
      RefreshTiming();
    }

    /// <summary>Takes the object's current state as the start or the end of its binding.</summary>
    void CaptureLimit(AnimationBinding binding, bool start)
    {
      // A binding whose object cannot be resolved is left untouched.
      var target = binding?.Resolve(_document);
      if (target is null) return;
      // Limits are seeded from the target first, so the end not being set here already holds a
      // value.
      binding.SeedLimits(target);

      // An object with no current state leaves both limits unchanged.
      var value = target.GetCurrentState(out _, out _);
      if (value is null) return;

      if (start) binding.Start = value;
      else binding.End = value;
      _document.Modify();
      RefreshTiming();
    }

    /// <summary>Objects on this canvas that are animatable and not already driven by this animation.</summary>
    void AddObjectHandler(object sender, EventArgs e)
    {
      // Builds a menu under the binding well with one item per animatable object in the document
      // that this animation does not drive yet.
      var menu = new ContextMenu();
      var offered = 0;
      foreach (var obj in _document.Objects.ActiveObjects)
      {
        if (obj is not IAnimatableObject animatable || !animatable.CanAnimate) continue;
        if (_animation.Contains(obj.InstanceId)) continue;

        // The id is copied into a local, so each menu item adds the object it was built for.
        var id = obj.InstanceId;
        var label = string.IsNullOrWhiteSpace(obj.DisplayName) ? obj.Nomen.Name : obj.DisplayName;
        menu.Items.Add(new ButtonMenuItem((_, _) => AddBinding(id)) { Text = label });
        offered++;
      }
      // When nothing can be added, a disabled entry explains why instead of an empty menu.
      if (offered == 0)
      {
        menu.Items.Add(new ButtonMenuItem { Text = "No other animatable objects in this document.", Enabled = false });
      }
      menu.Show(_bindings);
    }

    void AddBinding(Guid objectId)
    {
      // Add returns false for an object already bound, and then nothing is seeded or marked
      // modified.
      if (!_animation.Add(objectId)) return;
      _server.Seed(_animation, objectId);
      _document.Modify();
      RefreshTiming();
    }

    #endregion

    #region Folders

    /// <summary>
    /// Every control is enabled or disabled from three facts: whether a run or encode is in
    /// progress, which streams are captured, and a few per-control settings.
    /// </summary>
    void UpdateEnabledState()
    {
      // Encoding counts as running, so the setup cannot change while frames are being encoded.
      var running = _server.IsRunning || _encoding;
      var viewport = !running && _animation.CaptureViewport;
      var canvas = !running && _animation.CaptureCanvas;

      _animations.Enabled = !running;
      _name.Enabled = !running;
      _customFolder.Enabled = !running;
      // The folder field and its browse button are only usable with a custom folder.
      _folder.Enabled = !running && _animation.CustomFolder;
      _browseFolder.Enabled = !running && _animation.CustomFolder;
      _baseFolder.Enabled = !running;
      _frames.Enabled = !running;
      _rate.Enabled = !running;
      _cyclic.Enabled = !running;
      _bindings.Enabled = !running;
      _captureViewport.Enabled = !running;
      _viewport.Enabled = viewport;
      _viewportTemplate.Enabled = viewport;
      _viewportSize.Enabled = viewport;
      _transparent.Enabled = viewport;
      _grid.Enabled = viewport;
      _axes.Enabled = viewport;
      _captureCanvas.Enabled = !running;
      _canvasTemplate.Enabled = canvas;
      _canvasFixed.Enabled = canvas;
      // The size can only be typed with a fixed resolution. Otherwise the region and the zoom set
      // it.
      _canvasSize.Enabled = canvas && _animation.CanvasFixedResolution;
      _canvasZoom.Enabled = canvas;
      _canvasPicker.Enabled = canvas;
      _fitDocument.Enabled = canvas;
      _fitSelection.Enabled = canvas;
      _matchCanvas.Enabled = canvas;
      _canvasBackground.Enabled = canvas;
      _canvasWires.Enabled = canvas;
      _canvasMessages.Enabled = canvas;
      _run.Enabled = !running;
      // These touch the disk on every call. They check whether any frame or manifest exists and
      // whether the frame folder exists.
      _clean.Enabled = !running && AnythingToClean();
      _reveal.Enabled = !running && Directory.Exists(FrameFolder());
      _postProcess.Enabled = !running;
      // Frame disposal only matters after an encode, so it is disabled while post-processing is
      // None.
      _frameDisposal.Enabled = !running && _animation.PostProcess != PostProcess.None;
      _cancel.Enabled = running;
      // Matches ClosingHandler, which also refuses to close during a run or an encode.
      _close.Enabled = !running;
    }

    /// <summary>Switches between a custom folder for this animation and the global one.</summary>
    void CustomFolderHandler()
    {
      var custom = _customFolder.Checked == true;
      if (custom && string.IsNullOrWhiteSpace(_animation.Folder)) _animation.Folder = _animation.ResolvedFolder; // Starts from where it was writing.
      _animation.CustomFolder = custom;
      _document.Modify();

      // The flag is set by hand so writing the folder text does not run the folder TextChanged
      // handler.
      _loading = true;
      try { _folder.Text = custom ? _animation.Folder : _animation.ResolvedFolder; }
      finally { _loading = false; }

      UpdateEnabledState();
      RefreshFolders();
    }

    void BrowseHandler(TextBox field)
    {
      var dialog = new SelectFolderDialog { Title = "Animation output folder" };
      try
      {
        // The picker starts in the field's folder only if that folder exists. A path that throws
        // is logged and the picker starts elsewhere.
        if (!string.IsNullOrWhiteSpace(field.Text) && Directory.Exists(field.Text)) dialog.Directory = field.Text;
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(BrowseHandler) + "()"); }

      if (dialog.ShowDialog(this) != DialogResult.Ok) return;
      // Writing the field fires its TextChanged handler, which stores the new folder as if it had
      // been typed.
      field.Text = dialog.Directory;
    }

    #endregion

    #region Run and log

    void CancelHandler(object sender, EventArgs e)
    {
      // An encode in progress is cancelled through its token. Its finally block then resets the
      // dialog.
      if (_encoding)
      {
        _encodeCancel?.Cancel();
        _cancel.Enabled = false;
        _counter.Text = "Stopping…";
        return;
      }
      // Cancelling the server only requests a stop. RunHandler finishes the cleanup once the run's
      // report comes back.
      if (!_server.IsRunning) return;
      _server.Cancel();
      _cancel.Enabled = false;
      _counter.Text = "Stopping…";
    }

    async void RunHandler()
    {
      if (_server.IsRunning) return;
      // A run needs at least one binding and one captured stream, and CanRun must accept the
      // folder contents. Each refusal is explained in a message box.
      if (_animation.BindingCount == 0)
      {
        MessageBox.Show(this, "This animation drives no objects. Use the animate button on a slider to add one.",
          "Animation", MessageBoxType.Warning);
        return;
      }
      if (!_animation.CaptureViewport && !_animation.CaptureCanvas)
      {
        MessageBox.Show(this, "This animation captures neither the viewport nor the canvas, so it would write nothing.",
          "Animation", MessageBoxType.Warning);
        return;
      }
      if (!CanRun(out var refusal))
      {
        MessageBox.Show(this, refusal, "Animation", MessageBoxType.Warning);
        return;
      }

      _lastEncoded = string.Empty; // Nothing from an earlier run is open now.
      _document.Modify();
      _progress.Value = 0;
      _counter.Text = "Starting…";
      _counter.Visible = true;
      _progressResult.Text = string.Empty;
      // The last page is the Animate tab, where the progress and log are shown.
      _tabs.SelectedIndex = _tabs.Pages.Count - 1;
      _log.Text = string.Empty;
      // The log's size count and full flag are reset with its text, so each run starts with the
      // whole LogLimit.
      _logLength = 0;
      _logFull = false;
      _reusedFrom = -1;
      _reusedTo = -1;
      Log($"{_animation.Name}: {_animation.ImageCount} frames at {_animation.FrameRate:0.###} fps");
      Log(FrameFolder());
      Log(string.Empty);
      UpdateEnabledState();

      // UpdateEnabledState runs again once the run has started, when the server reports it as
      // running and the controls lock.
      var running = _server.Run(_animation, true);
      UpdateEnabledState();
      var report = await running;

      // Only a completed run fills the bar. A cancelled or failed run leaves it where progress
      // stopped.
      _progress.Value = report.Outcome == AnimationOutcome.Completed ? _progress.MaxValue : _progress.Value;
      _progressResult.Text = report.ToString();
      FlushReused();
      Log(string.Empty);
      Log(report.Outcome == AnimationOutcome.Cancelled ? "Cancelled. " + report.Message
        : $"{report.Outcome}. {report.Message}");
      FlushLog(true);

      // Encoding runs only after a complete run with every frame written.
      if (report.Outcome == AnimationOutcome.Completed && report.FailedFrames.Length == 0)
      {
        await PostProcessHandler();
      }

      _counter.Visible = false;
      _counter.Text = string.Empty;
      UpdateEnabledState();
      // A failed run gets an error box. Otherwise any frames that could not be written are
      // reported by count and first frame.
      if (report.Outcome == AnimationOutcome.Failed)
      {
        MessageBox.Show(this, report.Message, "Animation", MessageBoxType.Error);
      }
      else if (report.FailedFrames.Length > 0)
      {
        MessageBox.Show(this,
          $"{report.FailedFrames.Length} frames could not be written. "
          + $"The first is frame {report.FailedFrames[0]}. Re-running with resume enabled will fill the gaps.",
          "Animation", MessageBoxType.Warning);
      }
    }

    /// <summary>
    /// Refuses to mix this animation with images that belong to another setup, or to images
    /// no manifest accounts for, because they would be joined into one sequence.
    /// </summary>
    bool CanRun(out string refusal)
    {
      refusal = string.Empty;
      // A folder without a manifest may be used only if no first frame of a captured stream is
      // already there.
      var manifest = AnimationManifest.Read(_animation.ResolvedFolder);
      if (manifest is null)
      {
        if (!AnyFrameOnDisk()) return true;
        refusal = "This folder already holds images named like this animation's frames, but "
                  + "nothing says which animation wrote them.\n\n"
                  + "They cannot be mixed with new ones. Press Clean to remove them first.";
        return false;
      }
      // With a manifest, the run continues only if the manifest matches this animation's setup.
      // The refusal names the setup that wrote the files.
      if (!manifest.Matches(_animation))
      {
        refusal = $"This folder holds frames from a different animation setup "
                  + $"('{manifest.Name}', {manifest.FrameCount} frames).\n\n"
                  + "They cannot be mixed with new ones. Press Clean to remove them first.";
        return false;
      }
      return true;
    }

    void CleanHandler()
    {
      var files = CleanableFiles();
      // With nothing to delete, the buttons are refreshed, since the folder may have been emptied
      // outside the dialog.
      if (files.Count == 0) { UpdateEnabledState(); return; }

      var folder = FrameFolder();
      if (MessageBox.Show(
            this,
            $"Delete {files.Count} files from\n{folder}?\n\nEncoded videos in the folder are left intact.",
            "Animation",
            MessageBoxButtons.OKCancel,
            MessageBoxType.Question,
            MessageBoxDefaultButton.Default) != DialogResult.Ok) return;

      var deleted = 0;
      var failed = 0;
      for (var i = 0; i < files.Count; i++)
      {
        try { File.Delete(files[i]); deleted++; }
        catch (Exception ex) { failed++; Logger.Add(ex, nameof(AnimationForm) + "." + nameof(CleanHandler) + "()"); }
      }

      // Failed deletions are logged one by one and counted in the result text.
      _progressResult.Text = failed == 0 ? $"{deleted} files deleted." : $"{deleted} files deleted, {failed} could not be.";
      _progress.Value = 0;
      _progressFrame.Text = string.Empty;
      // A video that was just encoded is forgotten, so Show Files opens the folder instead.
      _lastEncoded = string.Empty;
      _log.Text = string.Empty;
      _logLength = 0;
      _logFull = false;
      UpdateEnabledState();
    }

    /// <summary>Shows the most recently encoded video, or else the folder the frames are written to.</summary>
    void RevealHandler()
    {
      try
      {
        // The last encoded video is shown only if it still exists. Otherwise the frame folder is
        // opened, and nothing happens if that folder is missing.
        if (_lastEncoded.Length > 0 && File.Exists(_lastEncoded)) { Folders.ShowFileInOsFileViewer(_lastEncoded); return; }
        var folder = FrameFolder();
        if (Directory.Exists(folder)) Folders.ShowDirectoryInOsFileViewer(folder);
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(RevealHandler) + "()"); }
    }

    /// <summary>
    /// The folder frames go in, which depends on which of the streams are captured.
    /// </summary>
    string FrameFolder()
    {
      try
      {
        // Templates may include subfolders, so the folder comes from the first frame's full path,
        // taken from the viewport stream before the canvas stream.
        if (_animation.CaptureViewport) return Path.GetDirectoryName(_animation.ViewportFile(0)) ?? string.Empty;
        if (_animation.CaptureCanvas) return Path.GetDirectoryName(_animation.CanvasFile(0)) ?? string.Empty;
        return _animation.ResolvedFolder;
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(FrameFolder) + "()"); return string.Empty; }
    }

    /// <summary>Any frame image or manifest sitting in the folder, which Clean can remove.</summary>
    bool AnythingToClean()
    {
      try
      {
        if (AnyFrameOnDisk()) return true;
        var folder = _animation.ResolvedFolder;
        if (string.IsNullOrWhiteSpace(folder)) return false;
        // Besides frames, a leftover manifest named _animation.txt in the resolved folder is
        // enough for Clean to be enabled.
        return File.Exists(Path.Combine(folder, "_animation.txt"));
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(AnythingToClean) + "()"); return false; }
    }

    /// <summary>
    /// The frame images of every captured stream, and the manifest. Encoded videos are left alone.
    /// </summary>
    System.Collections.Generic.List<string> CleanableFiles()
    {
      // Frames are gathered from each captured stream's folder, and the manifest from the resolved
      // folder. An exception returns the files gathered so far.
      var files = new System.Collections.Generic.List<string>();
      try
      {
        if (_animation.CaptureViewport) Gather(files, _animation.ViewportFile(0), _animation.ViewportTemplate);
        if (_animation.CaptureCanvas) Gather(files, _animation.CanvasFile(0), _animation.CanvasTemplate);
        var manifest = Path.Combine(_animation.ResolvedFolder, "_animation.txt");
        if (File.Exists(manifest)) files.Add(manifest);
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(CleanableFiles) + "()"); }
      return files;
    }

    /// <summary>Files in the first frame's folder whose names match the template's frame names.</summary>
    static void Gather(System.Collections.Generic.List<string> files, string firstFrame, string template)
    {
      // Only the folder holding the first frame is searched, without subfolders. A missing folder
      // adds nothing.
      var folder = Path.GetDirectoryName(firstFrame);
      if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)) return;
      // The filter comes from the template, so only files named like this template's frames are
      // picked up. Videos and other files are left out.
      var filter = VideoEncoder.FrameFilter(template);
      var candidates = Directory.GetFiles(folder);
      for (var i = 0; i < candidates.Length; i++)
        if (filter.IsMatch(Path.GetFileName(candidates[i]))) files.Add(candidates[i]);
    }

    /// <summary>Whether the first frame of any captured stream is already on disk.</summary>
    bool AnyFrameOnDisk()
    {
      try
      {
        // Only frame 0 of each captured stream is checked.
        if (_animation.CaptureViewport && File.Exists(_animation.ViewportFile(0))) return true;
        if (_animation.CaptureCanvas && File.Exists(_animation.CanvasFile(0))) return true;
        return false;
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(AnyFrameOnDisk) + "()"); return false; }
    }

    #endregion

    #region Logging

    const int LogLimit = 4_000_000; // So a long run cannot grow the log without bound.
    /// <summary>
    /// How far the log's background is pushed away from the window background.
    /// </summary>
    const float RecessContrast = 0.1f;
    /// <summary>
    /// Entries of the frame disposal drop down, in display order. Index 0 (Keep) is the fallback.
    /// </summary>
    static readonly Tuple<FrameDisposal, string>[] _frameDisposals = new[]
    {
      new Tuple<FrameDisposal, string>(FrameDisposal.Keep, "Keep Frame Images"),
      new Tuple<FrameDisposal, string>(FrameDisposal.Delete, "Delete Frame Images"),
    };

    /// <summary>
    /// Lines waiting to be written to the log control. Writing them in batches keeps a fast run
    /// from updating the text area on every frame.
    /// </summary>
    readonly StringBuilder _logPending = new StringBuilder();
    /// <summary>
    /// When the log was last written. MinValue makes the first flush always pass the interval
    /// check.
    /// </summary>
    DateTime _logStamp = DateTime.MinValue;
    /// <summary>
    /// Characters queued so far this run, counting one extra for each line break. It is compared
    /// with LogLimit.
    /// </summary>
    int _logLength;
    bool _logFull;
    /// <summary>
    /// The first and last frame of the current run of frames skipped as already on disk, or -1 when
    /// there is none.
    /// </summary>
    int _reusedFrom = -1;
    int _reusedTo = -1;
    /// <summary>
    /// Output files of the first and last skipped frame, used to name the reused range in the log.
    /// </summary>
    string[] _reusedFirst = Array.Empty<string>();
    string[] _reusedLast = Array.Empty<string>();

    /// <summary>
    /// Path of the last video written, or empty. RevealHandler opens it when it still exists.
    /// </summary>
    string _lastEncoded = string.Empty;
    /// <summary>
    /// True while PostProcessHandler encodes. _encodeCancel holds its cancellation source and is
    /// null otherwise.
    /// </summary>
    bool _encoding;
    CancellationTokenSource _encodeCancel;

    const double LogInterval = 200; // ms

    /// <summary>
    /// Queues a line for the log, which is appended to rather than replaced, and stops taking
    /// lines once the log is full.
    /// </summary>
    void Log(string line)
    {
      // Once full, the log takes no more lines for the rest of the run. RunHandler and
      // CleanHandler reset this.
      if (_logFull) return;
      // The limit is checked before adding, so the log can go past LogLimit by one line plus the
      // closing notice.
      if (_logLength > LogLimit)
      {
        _logFull = true;
        _logPending.AppendLine("… log full, no further entries are being kept.");
        FlushLog(true);
        return;
      }
      var text = line ?? string.Empty;
      // Counted when queued, not when written, so queued lines count toward the limit too.
      _logLength += text.Length + 1;
      _logPending.AppendLine(text);
    }

    void FlushLog(bool force)
    {
      // An empty queue is never written.
      if (_logPending.Length == 0) return;
      var now = DateTime.UtcNow;
      // Unforced flushes are throttled to one every 200 ms. Lines held back stay queued for the
      // next flush.
      if (!force && (now - _logStamp).TotalMilliseconds < LogInterval) return;
      _logStamp = now;
      // Appended rather than replaced, with the view scrolled to the newest line.
      _log.Append(_logPending.ToString(), scrollToCursor: true);
      _logPending.Clear();
    }

    /// <summary>
    /// Frames kept from an earlier run are reported as one range, with file names where there
    /// are any, rather than one by one.
    /// </summary>
    void FlushReused()
    {
      // Nothing is written unless LogFrame has recorded a skipped range.
      if (_reusedFrom < 0) return;
      var first = _reusedFirst; var last = _reusedLast;
      // Frames are zero-based, and the messages add one. Skipped frames 3 to 7 are logged as
      // "Frames 4-8 reused from a previous run (5 frames)."
      var count = _reusedTo - _reusedFrom + 1;
      // File names are used only when the first and last frames list the same nonzero number of
      // files, giving one line per output stream. Otherwise frame numbers are logged.
      if (first.Length == 0 || first.Length != last.Length)
        Log(count == 1 ? $"Frame {_reusedFrom + 1} reused from a previous run."
                       : $"Frames {_reusedFrom + 1}-{_reusedTo + 1} reused from a previous run ({count} frames).");
      else for (var i = 0; i < first.Length; i++)
      {
        var from = Path.GetFileName(first[i]);
        var to = Path.GetFileName(last[i]);
        Log(count == 1 ? from + " reused from a previous run."
                       : $"{from} - {to} reused from a previous run ({count} frames).");
      }
      // The range is reset so the next skipped frame starts a new one.
      _reusedFrom = -1;
      _reusedTo = -1;
      _reusedFirst = Array.Empty<string>();
      _reusedLast = Array.Empty<string>();
    }

    void LogFrame(AnimationProgressEventArgs e)
    {
      if (_logFull) return;
      // Skipped frames only stretch the current range. Nothing is logged for them until a rendered
      // frame or the end of the run.
      if (e.Skipped)
      {
        if (_reusedFrom < 0)
        {
          _reusedFrom = e.Frame;
          _reusedFirst = e.Files;
        }
        _reusedTo = e.Frame;
        _reusedLast = e.Files;
        return;
      }

      // The pending range is written first, so the reused frames come before this frame in the
      // log.
      FlushReused();
      Log($"Frame {e.Frame + 1}/{e.FrameCount}");
      foreach (var value in e.Values) Log("    " + value);
      // An empty message means the frame's solution succeeded. Otherwise the message is logged as
      // a failure.
      Log(e.Message.Length == 0 ? "    solution completed" : "    FAILED: " + e.Message);
      foreach (var file in e.Files) Log("    " + file);
    }

    void ProgressHandler(object sender, AnimationProgressEventArgs e)
    {
      // Progress events are moved onto the UI thread before any control is touched.
      Application.Instance.AsyncInvoke(() =>
      {
        if (IsDisposed) return;
        // The progress fraction is scaled by the bar's 1000 steps, so 0.5 shows as 500.
        _progress.Value = (int)(e.Progress * _progress.MaxValue);
        var frame = $"Frame {e.Frame + 1} of {e.FrameCount}";
        _counter.Text = frame;
        // The counter shows only the frame, and the progress line also says when that frame was
        // already on disk.
        if (e.Skipped) frame += " (already on disk)";
        _progressFrame.Text = frame;
        _progressElapsed.Text = Format(e.Elapsed);
        // A remaining time of zero or less is shown as a dash.
        _progressRemaining.Text = e.Remaining > TimeSpan.Zero ? Format(e.Remaining) : "—";
        LogFrame(e);
        FlushLog(false);
      });
    }

    static string Format(TimeSpan span)
    {
      // Under a minute shows seconds only, such as 45s, and under an hour shows 2m 5s. Longer
      // spans drop the seconds and count whole hours, so 26 hours 3 minutes is 26h 3m.
      if (span.TotalMinutes < 1) return $"{span.Seconds}s";
      if (span.TotalHours < 1) return $"{span.Minutes}m {span.Seconds}s";
      return $"{(int)span.TotalHours}h {span.Minutes}m";
    }

    #endregion

    #region Closing

    protected override void HandleShutDown()
    {
      // Setting this first lets ClosingHandler allow the close even while a run or encode is still
      // stopping.
      _shuttingDown = true;
      try
      {
        _encodeCancel?.Cancel();
        if (_server.IsRunning) _server.Cancel();
      }
      catch (Exception ex) { Logger.Add(ex, nameof(AnimationForm) + "." + nameof(HandleShutDown) + "()"); }
      // Cancelling the encode and the run only requests a stop. The form closes straight after
      // either way.
      Close();
    }

    void ClosingHandler(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // The dialog cannot be closed while a run or an encode is in progress, except during
      // shutdown. Its Close button is disabled while running.
      if ((_server.IsRunning || _encoding) && !_shuttingDown)
      {
        e.Cancel = true;
        return;
      }
      // Untouched placeholder animations are removed, then the timers are stopped and every
      // subscription from the constructor is removed, so Rhino's static events do not keep calling
      // a closed form.
      DiscardPlaceholders();
      _previewDelay?.Stop();
      _viewportDelay?.Stop();
      Rhino.Display.RhinoView.Modified -= ViewModifiedHandler;
      Rhino.Display.DisplayPipeline.DisplayModeChanged -= DisplayModeChangedHandler;
      _document.Objects.ObjectAdded -= ObjectsChangedHandler;
      _document.Objects.ObjectRemoved -= ObjectsChangedHandler;
      _document.Objects.ObjectLayoutChanged -= ObjectsChangedHandler;
      _document.Objects.ObjectSelectionChanged -= ObjectsChangedHandler;
      _document.Objects.ObjectDisplayChanged -= ObjectsChangedHandler;
      _document.Objects.ObjectEnabledChanged -= ObjectsChangedHandler;
      _server.Progress -= ProgressHandler;
    }

    #endregion

    #region Presets

    /// <summary>
    /// Common sizes in the "width x height (label)" form that TryReadSize reads.
    /// </summary>
    static readonly string[] _sizes =
    {
      "640 x 480", "800 x 600",
      "1280 x 720 (720p)", "1920 x 1080 (1080p)", "2560 x 1440 (1440p)",
      "3840 x 2160 (4K UHD)", "4096 x 2160 (DCI 4K)",
      "1080 x 1080 (square)", "1080 x 1920 (vertical)",
    };

    /// <summary>
    /// Post-processing choices in display order. Index 0 (None) is the fallback when no other entry
    /// matches or the FFmpeg install is declined.
    /// </summary>
    static readonly Tuple<PostProcess, string>[] _postProcesses =
    {
      new Tuple<PostProcess, string>(PostProcess.None, "None"),
      new Tuple<PostProcess, string>(PostProcess.Mp4, "Encode MP4"),
      new Tuple<PostProcess, string>(PostProcess.Gif, "Encode GIF"),
      new Tuple<PostProcess, string>(PostProcess.Apng, "Encode APNG"),
      new Tuple<PostProcess, string>(PostProcess.Webm, "Encode WEBM"),
    };

    /// <summary>
    /// Preset frame rates with their labels. A stored rate not in this table gets its own entry in
    /// RefreshRates.
    /// </summary>
    static readonly Tuple<double, string>[] _rates =
    {
      Tuple.Create(8.0, "8"),
      Tuple.Create(12.0, "12"),
      Tuple.Create(15.0, "15"),
      Tuple.Create(16.0, "16"),
      Tuple.Create(18.0, "18"),
      Tuple.Create(23.976, "23.976 NTSC"),
      Tuple.Create(24.0, "24 cinema"),
      Tuple.Create(25.0, "25 PAL"),
      Tuple.Create(29.97, "29.97 NTSC"),
      Tuple.Create(30.0, "30"),
      Tuple.Create(48.0, "48"),
      Tuple.Create(50.0, "50 PAL"),
      Tuple.Create(59.94, "59.94 NTSC"),
      Tuple.Create(60.0, "60"),
      Tuple.Create(120.0, "120"),
    };

    /// <summary>
    /// Preset zooms in the same "N %" form that FormatZoom writes and TryReadZoom reads.
    /// </summary>
    static readonly string[] _zooms = { "25 %", "50 %", "100 %", "150 %", "200 %", "400 %" };

    #endregion
  }
}
