/*
 * Hosts an editable colour gradient in a canvas control. It draws the gradient strip, a number
 * line under it and an optional sRGB-channel or luminance graph at the bottom, with floating
 * buttons for presets, export, graphs, zoom and snapping. A gradient passed to SetGradient hands
 * its GripGradientInteraction to the control. That interaction then draws grips and gets first
 * look at keyboard and mouse input; only events it ignores reach the control's own pan, zoom and
 * window selection. The visible parameter range Parameter0..Parameter1 is the shared state: wheel,
 * drag-pan and drag-zoom change it directly, and SmoothZoomToGradient animates it. Each draw pass
 * applies that animation, clamps the range and raises ViewChanged when the range moved.
 * GradientChanged fires whenever the modified gradient reference differs from the one last
 * reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.UI.Numberline;
using Rhino;
using Rhino.UI;

namespace Grasshopper2.UI.Gradient
{

  public class GradientControl : FlexControl
  {
    #region Constants
    /// <summary>
    /// Keys identifying each floating button; the same string is used to add, show, hide and look
    /// up a button's icon.
    /// </summary>
    private const string bPresets = "Presets";
    private const string bExport = "Export";
    private const string bZoom = "Zoom";
    private const string bSnap = "Snap";
    private const string bRgb = "Rgb";
    private const string bLum = "Lum";
    #endregion Constants

    #region Private properties
    /// <summary>
    /// Both flags only matter in UpdateButtons while a gradient is present; with no gradient those
    /// buttons are hidden whatever the flags say.
    /// </summary>
    private bool _graphButtons = true;
    private bool _exportButton = true;

    /// <summary>
    /// The modified gradient last reported through GradientChanged, passed as the old value of the
    /// next event; starts null.
    /// </summary>
    private Types.Colour.Gradient _before;

    private Types.Colour.GripGradientInteraction _interaction;

    /// <summary>
    /// Current pointer gesture: set on mouse down, moved from a Begin state to its active state on
    /// the first drag move, and cleared on mouse up.
    /// </summary>
    private Mode _mode;
    /// <summary>
    /// Press location; pan and zoom measure their offsets from here rather than from the previous
    /// move, so nothing accumulates.
    /// </summary>
    private PointF _down;
    /// <summary>
    /// Snapshot mapping pixels 0..Width onto the range at the moment of the press; drag pan and
    /// zoom always derive the new range from this snapshot.
    /// </summary>
    private DomainF _stretch;

    /// <summary>
    /// NaN means no draw has happened yet, so the first draw only records the range and does not
    /// raise ViewChanged.
    /// </summary>
    private double _cacheP0 = double.NaN;
    private double _cacheP1 = double.NaN;

    /// <summary>
    /// Pending smooth-zoom animations for the two range ends; non-null from SmoothZoomToGradient
    /// until the draw pass on which both have finished.
    /// </summary>
    private Animated<double> _p0Anim;
    private Animated<double> _p1Anim;
    #endregion Private properties

    public GradientControl()
    {

      // The control handles all its own input and painting through these handlers; the interaction
      // only sees events forwarded from them.
      Draw += OnDraw;
      KeyUp += OnKeyUp;
      KeyDown += OnKeyDown;
      MouseDown += MouseDownHandler;
      MouseMove += MouseMoveHandler;
      MouseUp += MouseUpHandler;
      MouseDoubleClick += MouseDoubleClickHandler;
      MouseWheel += MouseWheelHandler;
      WindowSelection += WindowSelectHandler;
      UnLoad += OnUnLoad;

      //Create our canvas.
      this.AllowPan = false;
      // Together with AllowPan above, this turns off the canvas's built-in navigation; panning and
      // zooming here change Parameter0 and Parameter1 instead of the projection.
      this.AllowZoom = false;
      this.ResizeBehaviour = ContentResizeBehaviour.RetainOrigin;
      // A fixed identity projection, so layout bounds and mouse locations share control
      // coordinates.
      this.Projection = new Projection(new PointF(0, 0), 1);

      // The number line starts visible while the graph starts collapsed to zero height until a
      // graph button is clicked.
      LineUx = 1;
      GraphUx = 0;

      // The initial view shows 0..1 with a 0.1 margin on each side; SetGradient later animates
      // away from it.
      Parameter0 = -0.1;
      Parameter1 = 1.1;

      // Luminance is preselected, but nothing is drawn for it until GraphUx opens the graph area.
      GraphDisplayMode = GraphDisplay.Luminance;
    }

    #region Floating buttons
    /// <summary>
    /// All six buttons are always added here; UpdateButtons then hides those that need a gradient
    /// or are switched off.
    /// </summary>
    protected override void CreateFloatingButtons()
    {
      var presets = StandardIcons.ColourSplatter(Colors.White);
      // The export icon samples the current gradient through IconSampler, so its colours follow
      // the gradient being edited.
      var export = StandardIcons.ColourGrid(IconSampler);
      var rgb = RgbGraphIcon();
      var lum = LumGraphIcon();
      var zoom = ZoomIcon();
      var snap = StandardIcons.Magnet(SpecialColour.Foreground, Colors.Red);

      this.FloatingButtons.Add(FloatingPosition.TopLeft, bPresets, "Show all standard gradients.", default, presets, PresetClickHandler);
      this.FloatingButtons.Add(FloatingPosition.TopLeft, bExport, "Render the current gradient to a bitmap.", default, export, ExportClickHandler);
      this.FloatingButtons.Add(FloatingPosition.TopLeft, bRgb, "Display the sRGB channel graph of this gradient.", default, rgb, RgbGraphClickHandler);
      this.FloatingButtons.Add(FloatingPosition.TopLeft, bLum, "Display the luminosity graph of this gradient.", default, lum, LumGraphClickHandler);
      this.FloatingButtons.Add(FloatingPosition.TopLeft, bZoom, "Zoom to the gradient extent.", default, zoom, ZoomClickHandler);
      this.FloatingButtons.Add(FloatingPosition.TopLeft, bSnap, "Snap to the number line values.", default, snap, SnapClickHandler);

      UpdateButtons();
    }

    /// <summary>
    /// Only Draw and UnLoad are detached when the control unloads.
    /// </summary>
    private void OnUnLoad(object sender, EventArgs eventArgs)
    {
      Draw -= OnDraw;
      UnLoad -= OnUnLoad;
    }

    /// <summary>
    /// Maps the icon's 0..1 parameter onto the gradient's apparent domain, e.g. domain (2, 6) and
    /// parameter 0.25 give 2 + 0.25 * 4 = 3; with no gradient the colour is DeepPink.
    /// </summary>
    private Color IconSampler(double parameter)
    {
      var gradient = ModifiedGradient;
      if (gradient == null) { return Colors.DeepPink; }

      var (d0, d1) = gradient.ApparentDomain;
      parameter = d0 + parameter * (d1 - d0);

      return gradient.ColourAt(parameter);
    }

    private static IIcon ZoomIcon()
    {
      return StandardIcons.Magnifier(
        Colors.White,
        new Color(1, 1, 1, 0.2f)
      );
    }

    private static IIcon LumGraphIcon()
    {
      return StandardIcons.LightBulb(SpecialColour.Foreground, Colors.Gold);
    }

    private static IIcon RgbGraphIcon()
    {
      return StandardIcons.ColourCrystal(
        SpecialColour.Foreground,
        new[] {
          Colors.GreenYellow,
          Colors.Green,
          Colors.MediumBlue,
          Colors.Indigo,
          Colors.Crimson,
          Colors.Gold
        }
      );
    }

    /// <summary>
    /// Recomputes button visibility from the current gradient and the two Show flags, then
    /// repaints; it is called after any of these change.
    /// </summary>
    private void UpdateButtons()
    {
      FloatingButtons[bPresets].Icon.MoveState(1, null, Duration.Torpid);

      if (ModifiedGradient == null)
      {
        FloatingButtons.Hide(bExport, bZoom, bSnap, bRgb, bLum);
      }
      else
      {
        if (this.ShowExportButton) { FloatingButtons.Show(bExport); }
        else { FloatingButtons.Hide(bExport); }

        if (this.ShowGraphButtons) { FloatingButtons.Show(bRgb, bLum); }
        else { FloatingButtons.Hide(bRgb, bLum); }

        FloatingButtons.Show(bZoom);
        FloatingButtons.Show(bSnap);
      }

      Invalidate();
    }

    /// <summary>
    /// Lists the standard gradients, each routed to SetGradientHandler, followed by an entry that
    /// opens the custom-save dialog.
    /// </summary>
    private Response PresetClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      var menu = new ContextMenu();

      StandardGradients.PopulateContextMenu(menu, SetGradientHandler);
      menu.AddSeparator();
      menu.AddItem("Save Custom…", Cmd.Create("Save", "Save the current gradient as a user standard.", SaveGradientToStandardSet));

      menu.Show(this);

      return Response.Handled;
    }


    /// <summary>
    /// Expects a Command whose CommandParameter is a Nomen; any other sender, or a name with no
    /// standard gradient, leaves the current gradient unchanged.
    /// </summary>
    private void SetGradientHandler(object sender, EventArgs eventArgs)
    {
      if (!(sender is Command command)) { return; }
      if (!(command.CommandParameter is Nomen fridge)) { return; }

      var gradient = StandardGradients.GetStandardGradient(fridge);
      if (gradient == null) { return; }
      this.SetGradient(gradient);
    }

    private Response ZoomClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      SmoothZoomToGradient();
      return Response.Handled;
    }

    /// <summary>
    /// Toggles snapping and mirrors it on the icon (state 1 on, 0 off); the flag itself is read on
    /// each mouse move.
    /// </summary>
    private Response SnapClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      this.SnapToVisibleNumbers = !this.SnapToVisibleNumbers;

      if (this.SnapToVisibleNumbers) { FloatingButtons[bSnap].Icon.MoveState(1); }
      else { FloatingButtons[bSnap].Icon.MoveState(0); }

      return Response.Handled;
    }


    /// <summary>
    /// Normalise is set when the graph shows another mode or GraphUx.Value1 is zero; only then is
    /// one added to GraphUx and the icon moved to state 1, otherwise the mode is kept and the RGB
    /// icon still resets.
    /// </summary>
    private Response LumGraphClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      var normalise = false;
      normalise |= GraphDisplayMode != GraphDisplay.Luminance;
      normalise |= GraphUx.Value1.Equals(0);

      this.GraphDisplayMode = GraphDisplay.Luminance;

      FloatingButtons[bRgb].Icon.MoveState(0);
      FloatingButtons[bLum].Icon.MoveState(normalise ? 1 : 0);

      GraphUx += normalise ? 1 : 0;

      Invalidate();

      return Response.Handled;
    }


    /// <summary>
    /// Mirror of the luminance handler for the sRGB channel graph, with the two icons' roles
    /// swapped.
    /// </summary>
    private Response RgbGraphClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      var normalise = false;
      normalise |= GraphDisplayMode != GraphDisplay.RedGreenBlue;
      normalise |= GraphUx.Value1.Equals(0);

      this.GraphDisplayMode = GraphDisplay.RedGreenBlue;

      FloatingButtons[bLum].Icon.MoveState(0);
      FloatingButtons[bRgb].Icon.MoveState(normalise ? 1 : 0);

      GraphUx += normalise ? 1 : 0;

      Invalidate();

      return Response.Handled;
    }

    /// <summary>
    /// Both entries act on ModifiedGradient as it is when the entry is chosen, not when the menu
    /// opens.
    /// </summary>
    private Response ExportClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      var menu = new ContextMenu()
      {
        Items = {
          {Cmd.Create("Image", "Save the gradient as an image file.", (sender, e) => { SaveGradientToBitmap(ModifiedGradient); }), 0},
          {Cmd.Create("GH text", "Create a textual description of the gradient.", (sender, e) => { SaveGradientToText(ModifiedGradient); }), 0}
        }
      };

      menu.Show(this);

      return Response.Handled;
    }

    /// <summary>
    /// Export settings bound to the render dialog; the size setters ignore zero or negative values,
    /// so setting Width to 0 keeps the previous 1200.
    /// </summary>
    private class RenderViewModel
    {
      private int _width;
      private int _height;
      private string _file;

      public RenderViewModel(Types.Colour.Gradient gradient)
      {
        this.Gradient = gradient;
        this.Width = 1200;
        this.Height = 400;
        // The default target is gradient.png in the user's Documents folder.
        this.FilePath = Path.Combine(EtoEnvironment.GetFolderPath(EtoSpecialFolder.Documents), "gradient.png");
      }

      public Types.Colour.Gradient Gradient { get; }

      public string FilePath
      {
        get => _file;
        set
        {
          // Assigning the same path, compared by ordinal rules, returns early without changing the
          // field.
          if (string.Equals(_file, value, StringComparison.Ordinal)) { return; }
          _file = value;
        }
      }
      public int Width
      {
        get => _width;
        set
        {
          if (value <= 0) { return; }
          _width = value;
        }
      }
      public int Height
      {
        get => _height;
        set
        {
          if (value <= 0) { return; }
          _height = value;
        }
      }
    }

    /// <summary>
    /// Builds a resizable modal dialog whose DataContext is the view model, with rows for file,
    /// width and height; ShowModal blocks until it closes.
    /// </summary>
    private static void SaveGradientToBitmap(Types.Colour.Gradient gradient)
    {
      var viewModel = new RenderViewModel(gradient);

      var dialog = new Dialog()
      {
        DataContext = viewModel
      };

      var filePicker = new TextBox();

      var filePickerButton = new Button()
      {
        Text = "Browse…"
      };

      // Width can be set from 10 to 10000 pixels and starts at 1000; height below allows 1 to
      // 10000 and starts at 200.
      var widthStepper = new NumericStepper()
      {
        MinValue = 10,
        MaxValue = 10000,
        Value = 1000
      };

      var heightStepper = new NumericStepper()
      {
        MinValue = 1,
        MaxValue = 10000,
        Value = 200
      };

      var filePickerPanel = new StackLayout()
      {
        Spacing = 4, Orientation = Orientation.Horizontal, Items = { new StackLayoutItem(filePicker, true), filePickerButton }
      };

      dialog.Resizable = true;
      dialog.Width = 400;
      dialog.Height = 200;

      dialog.Content = new TableLayout
      {
        Padding = new Padding(10), Spacing = new Size(4, 4),
        Rows = { new TableRow("File", filePickerPanel), new TableRow("Width", widthStepper), new TableRow("Height", heightStepper), null },
      };

      dialog.ShowInTaskbar = false;
      dialog.ShowModal();
    }


    private static void SaveGradientToText(Types.Colour.Gradient gradient)
    {
    }


    /// <summary>
    /// Opens a modal NomenControl dialog prefilled with empty names and the "User" category, owned
    /// by this control.
    /// </summary>
    private void SaveGradientToStandardSet(object sender, EventArgs e)
    {
      var frm = new Dialog()
      {
        Width = 250,
        Height = 450,
        Resizable = true,
        ShowInTaskbar = false,
        Title = "Create standard gradient.",
        Content = new NomenControl(new Nomen(string.Empty, string.Empty, "User"))
      };
      frm.ShowModal(this);
    }

    #endregion Floating buttons

    #region Event handlers

    /// <summary>
    /// Setting either flag calls UpdateButtons, so the button row and the repaint follow the new
    /// value immediately.
    /// </summary>
    public bool ShowGraphButtons
    {
      get => _graphButtons;
      set
      {
        _graphButtons = value;
        UpdateButtons();
      }
    }

    public bool ShowExportButton
    {
      get => _exportButton;
      set
      {
        _exportButton = value;
        UpdateButtons();
      }
    }
    #endregion Event handlers

    #region Commands

    public event EventHandler<GradientEventArgs> GradientChanged;
    /// <summary>
    /// Skipped when the reference is unchanged; _before is updated after handlers run, so each
    /// handler sees the previous gradient as the old value.
    /// </summary>
    private void OnGradientChanged()
    {
      var oldGradient = _before;
      var newGradient = this.ModifiedGradient;
      if (ReferenceEquals(oldGradient, newGradient)) { return; }
      this.GradientChanged?.Invoke(this, new GradientEventArgs(this, oldGradient, newGradient));
      _before = newGradient;
    }

    public event EventHandler<EventArgs> ViewChanged;
    private void OnViewChanged()
    {
      this.ViewChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Order matters: detach the old interaction's buttons, back reference and repaint handler,
    /// adopt the new gradient's Interaction (null for a null gradient), attach it, then refresh
    /// buttons, animate the view and raise GradientChanged.
    /// </summary>
    public void SetGradient(Types.Colour.Gradient gradient)
    {
      if (Interaction != null)
      {
        this.Interaction.RemoveFloatingButtons(this);
        this.Interaction.Control = null;
        this.Interaction.GradientChanged -= InteractionOnGradientChanged;
      }

      this.OriginalGradient = gradient;
      if (this.OriginalGradient == null) { this.Interaction = null; }
      else { this.Interaction = gradient.Interaction; }

      if (Interaction != null)
      {
        Interaction.Control = this;
        Interaction.CreateFloatingButtons(this);
        Interaction.GradientChanged += InteractionOnGradientChanged;
      }

      UpdateButtons();
      SmoothZoomToGradient();
      OnGradientChanged();
    }

    /// <summary>
    /// Only repaints; the Interaction setter separately wires GradientChangedHandler, which is the
    /// path that raises GradientChanged.
    /// </summary>
    private void InteractionOnGradientChanged(object sender, EventArgs eventArgs)
    {
      Invalidate();
    }

    public Types.Colour.Gradient OriginalGradient { get; private set; }

    /// <summary>
    /// The interaction's edited gradient when one is attached, otherwise the gradient given to
    /// SetGradient.
    /// </summary>
    public Types.Colour.Gradient ModifiedGradient => Interaction != null
      ? this.Interaction.ModifiedGradient
      : this.OriginalGradient;

    /// <summary>
    /// Moves the GradientChangedHandler subscription from the old to the new interaction, so only
    /// the current one can raise GradientChanged, and gives it the inner bounds before its first
    /// draw.
    /// </summary>
    public GripGradientInteraction Interaction
    {
      get => _interaction;
      set
      {
        var oldValue = _interaction;
        if (oldValue != null) { oldValue.GradientChanged -= GradientChangedHandler; }

        _interaction = value;

        if (value != null)
        {
          value.GradientChanged += GradientChangedHandler;
          value.Bounds = this.InnerBounds;
        }
      }
    }

    void GradientChangedHandler(object sender, EventArgs e)
    {
      OnGradientChanged();
    }

    /// <summary>
    /// The test uses OriginalGradient but the target comes from ModifiedGradient; both animations
    /// start from the current range and are advanced during drawing.
    /// </summary>
    private void SmoothZoomToGradient()
    {
      if (OriginalGradient == null)
      {
        _p0Anim = Animators.Unfinished(this.Parameter0, -0.5, Duration.Slow, Motion.EaseInOut);
        _p1Anim = Animators.Unfinished(this.Parameter1, +1.5, Duration.Slow, Motion.EaseInOut);
      }
      else
      {
        var (d0, d1) = this.ModifiedGradient.ApparentDomain;
        // Pads the domain by 5% of its width on each side, e.g. domain 0..1 gives targets
        // -0.05..1.05.
        var offset = 0.05 * Math.Abs(d1 - d0);

        _p0Anim = Animators.Unfinished(this.Parameter0, d0 - offset, Duration.Slow, Motion.EaseInOut);
        _p1Anim = Animators.Unfinished(this.Parameter1, d1 + offset, Duration.Slow, Motion.EaseInOut);
      }

      Invalidate();
    }
    #endregion Commands

    #region Layout methods

    /// <summary>
    /// Parameter values shown at the left and right edges of the gradient strip, number line and
    /// graph.
    /// </summary>
    public double Parameter0 { get; private set; }
    public double Parameter1 { get; private set; }

    private GraphDisplay GraphDisplayMode { get; set; }

    /// <summary>
    /// Recalculates the size of different rectangular layout bounds.
    /// This function is intended to be called from within the <see cref="OnDraw"/>
    /// event handler, just before the layout bounds are being used.
    /// </summary>
    /// <param name="graphics">Graphics context.</param>
    private void LayoutBounds(Context graphics)
    {
      var bounds = InnerBounds;

      var lineDx = graphics.Animate(LineUx);
      var graphDx = graphics.Animate(GraphUx);

      var lineHeight = 28.0f * lineDx;
      var graphHeight = bounds.Height * 0.35f * graphDx;

      // The graph never grows past half the height minus 45, which keeps room for the strip and
      // the number line.
      var diff = bounds.Height * 0.5f - 35.0f - 10.0f;
      if (graphHeight > diff) { graphHeight = diff; }

      // The strip takes the top, the graph the bottom, and the number line sits directly on top of
      // the graph.
      GradientBounds = new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height - lineHeight - graphHeight);
      GraphBounds = new RectangleF(bounds.X, bounds.Bottom - graphHeight, bounds.Width, graphHeight);
      LineBounds = new RectangleF(bounds.X, GraphBounds.Top - lineHeight, bounds.Width, lineHeight);
    }

    private RectangleF GradientBounds { get; set; }
    private RectangleF LineBounds { get; set; }
    private RectangleF GraphBounds { get; set; }

    private TickLayout NumberLine { get; set; }


    /// <summary>
    /// Gets or sets a 0..1 animated value that tracks the opaqueness of the number line.
    /// A value of 0 means the number line is not visible. A value of 1 means the number
    /// line is visible in full. Animation creates smooth transition.
    /// </summary>
    private Animated<float> LineUx { get; set; }


    /// <summary>
    /// Gets or sets a 0..1 animated value that tracks the opaqueness and height
    /// of the graph. A value of 0 means the graph is not visible and has a height
    /// of zero. A value of 1 means the graph is fully visible and its height is
    /// set to a predetermined size. Animation creates smooth transition.
    /// </summary>
    private Animated<float> GraphUx { get; set; }

    /// <summary>
    /// Called when the content needs to be painted.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void OnDraw(object sender, ControlDrawEventArgs args)
    {
      // Layout runs first because every draw step below, and later mouse handlers, read the bounds
      // it sets.
      LayoutBounds(args.Graphics.ControlContext);

      PerformSmoothZoom(args.Graphics.ControlContext);

      #region Check for changes in view
      // Runs after PerformSmoothZoom, so each frame of an animated zoom, as well as wheel and drag
      // changes, raises ViewChanged.
      if (!double.IsNaN(_cacheP0) && !double.IsNaN(_cacheP1))
      {
        if (_cacheP0 != Parameter0 || _cacheP1 != Parameter1)
        {
          OnViewChanged();
        }
      }
      _cacheP0 = Parameter0;
      _cacheP1 = Parameter1;
      #endregion Check for changes in view

      args.Graphics.Control.Clear(this.BackgroundColor);

      // The shadow is drawn last so it overlays the bottom edge of the gradient strip.
      DrawGradient(args.Graphics.ControlContext);
      DrawNumberLine(args.Graphics.ControlContext);
      DrawGraphs(args.Graphics.ControlContext);
      DrawGradientShadow(args.Graphics.ControlContext);
    }

    /// <summary>
    /// Replaces the range with the animated values each frame and drops the animations once both
    /// finish; LimitRange runs on every draw, so out-of-range wheel or drag results are clamped
    /// before use.
    /// </summary>
    private void PerformSmoothZoom(Context context)
    {
      if (_p0Anim != null && _p1Anim != null)
      {
        this.Parameter0 = context.Animate(_p0Anim);
        this.Parameter1 = context.Animate(_p1Anim);

        if (_p0Anim.State == State.Finished && _p1Anim.State == State.Finished)
        {
          _p0Anim = null;
          _p1Anim = null;
        }
      }

      this.LimitRange();
    }

    /// <summary>
    /// The interaction receives the current bounds and range every frame before drawing the
    /// gradient and then its grips; without one, the plain gradient or a "No gradient" placeholder
    /// is drawn.
    /// </summary>
    private void DrawGradient(Context context)
    {
      var interaction = this.Interaction;
      if (interaction != null)
      {
        interaction.Bounds = GradientBounds;
        interaction.Parameter0 = Parameter0;
        interaction.Parameter1 = Parameter1;

        interaction.DrawGradient(context);
        interaction.DrawInterface(context);
      }
      else
      {
        var gradient = this.ModifiedGradient;
        if (gradient != null)
        {
          gradient.Draw(context.Graphics, GradientBounds, Parameter0, Parameter1);
        }
        else
        {
          var clr = this.BackgroundColor;
          var contrast = clr.Contrast();

          context.Graphics.FillRectangle(clr, GradientBounds);
          context.Graphics.DrawCenteredText(GradientBounds.Center, StandardFonts.Sans(), contrast, "No gradient");
        }
      }
    }

    private void DrawNumberLine(Context context)
    {
      var props = Numberline.Properties.Default;

      // Rebuilt on every draw, even while the line is too short to be drawn, because
      // MouseMoveHandler uses it as the snapping space.
      NumberLine = TickLayout.Create(this.LineBounds, (decimal)this.Parameter0, (decimal)this.Parameter1, props);
      if (this.LineBounds.Height > 1)
      {
        NumberLine.Draw(context.Graphics);
      }
    }

    private void DrawGradientShadow(Context context)
    {
      // A 10-pixel band at the bottom of the strip that fades from transparent to 15% black,
      // finished with a black edge line.
      var shadow = new RectangleF(GradientBounds.X, GradientBounds.Bottom - 10, GradientBounds.Width, 10);
      var brush = new LinearGradientBrush(
        new Color(0, 0, 0, 0.00f),
        new Color(0, 0, 0, 0.15f),
        shadow.TopLeft, shadow.BottomLeft);

      context.Graphics.FillRectangle(brush, shadow);
      brush.Dispose();

      context.Graphics.DrawLine(Colors.Black, shadow.BottomLeft, shadow.BottomRight);
    }


    private void DrawGraphs(Context context)
    {
      var bounds = this.GraphBounds;
      // Below 11 pixels the graph is closed or still opening, so neither frame nor curves are
      // drawn.
      if (bounds.Height < 11) { return; }

      // Insets top and bottom by 5 pixels so curves at 0 and 1 are not clipped.
      bounds = bounds.AdjustSides(0, -5, 0, -5);

      var graphBackground = new Color(0, 0, 0, 0.2f);
      using (var framePen = new Pen(graphBackground, 1))
      {
        framePen.SetDash(2, 2);
        // Dashed guides at quarter heights, labelled 0.00 to 1.00; labels sit 12 and lines start
        // 24 zoom-corrected units from the left.
        foreach (var fraction in new[] { 0.0f, 0.25f, 0.5f, 0.75f, 1.0f })
        {
          var start = bounds.PointAt(0, 1 - fraction);
          var text = new PointF(start.X + context.ZoomInverse * 12, start.Y);
          var end0 = new PointF(start.X + context.ZoomInverse * 24, start.Y);
          var end1 = bounds.PointAt(1, 1 - fraction);

          context.Graphics.DrawCenteredText(text, StandardFonts.Sans(FontSize.Small), graphBackground, $"{fraction:0.00}");
          context.Graphics.DrawLine(framePen, end0, end1);
        }
      }

      var gradient = this.ModifiedGradient;
      if (gradient == null) { return; }

      // Green is drawn widest and first so red and the dashed blue on top stay visible where the
      // channels coincide.
      if (GraphDisplayMode == GraphDisplay.RedGreenBlue)
      {
        var greenPath = TraceGraph(gradient, ChannelGreen, this.Parameter0, this.Parameter1, bounds);
        if (greenPath != null)
        {
          using (var bluePen = new Pen(Colors.LimeGreen, 4)) { context.Graphics.DrawPath(bluePen, greenPath); }
          greenPath.Dispose();
        }

        var redPath = TraceGraph(gradient, ChannelRed, this.Parameter0, this.Parameter1, bounds);
        if (redPath != null)
        {
          using (var bluePen = new Pen(Colors.Crimson, 2)) { context.Graphics.DrawPath(bluePen, redPath); }
          redPath.Dispose();
        }

        var bluePath = TraceGraph(gradient, ChannelBlue, this.Parameter0, this.Parameter1, bounds);
        if (bluePath != null)
        {
          using (var bluePen = new Pen(Colors.MediumBlue, 2))
          {
            bluePen.SetDash(2, 2);
            context.Graphics.DrawPath(bluePen, bluePath);
          }
          bluePath.Dispose();
        }
      }

      // Two luminance metrics drawn together: a solid photometric curve and a thin dashed
      // perceived curve.
      if (GraphDisplayMode == GraphDisplay.Luminance)
      {
        var solidPath = TraceGraph(gradient, LuminanceCie, this.Parameter0, this.Parameter1, bounds);
        if (solidPath != null)
        {
          using (var bluePen = new Pen(Colors.Orange, 3)) { context.Graphics.DrawPath(bluePen, solidPath); }
          solidPath.Dispose();
        }

        var dashPath = TraceGraph(gradient, LuminanceHsp, this.Parameter0, this.Parameter1, bounds);
        if (dashPath != null)
        {
          using (var bluePen = new Pen(Colors.DarkMagenta, 1))
          {
            bluePen.SetDash(2, 2);
            context.Graphics.DrawPath(bluePen, dashPath);
          }
          dashPath.Dispose();
        }
      }
    }

    /// <summary>
    /// Each sampler returns a 0..1 value that TraceGraph uses as a fraction of the graph height.
    /// </summary>
    private static float LuminanceCie(Types.Colour.Gradient gradient, double parameter)
    {
      var clr = gradient.ColourAt(parameter);
      return clr.GetLuminance(LuminanceMetric.HdtvPhotometric);
    }

    private static float LuminanceHsp(Types.Colour.Gradient gradient, double parameter)
    {
      var clr = gradient.ColourAt(parameter);
      return clr.GetLuminance(LuminanceMetric.HdtvPerceived);
    }

    private static float ChannelRed(Types.Colour.Gradient gradient, double parameter)
    {
      return gradient.ColourAt(parameter).R;
    }

    private static float ChannelGreen(Types.Colour.Gradient gradient, double parameter)
    {
      return gradient.ColourAt(parameter).G;
    }

    private static float ChannelBlue(Types.Colour.Gradient gradient, double parameter)
    {
      return gradient.ColourAt(parameter).B;
    }

    /// <summary>
    /// Samples adaptively in 8-pixel steps; a step is accepted if its slope differs from the last
    /// accepted slope by under 0.15. Otherwise 33 samples at 0.5-pixel spacing cover the next 16.5
    /// pixels, and coarse stepping resumes with the last fine slope. Points go on a stack, so
    /// AddLines receives them right to left, which draws the same line.
    /// </summary>
    private static GraphicsPath TraceGraph(Types.Colour.Gradient gradient,
      Func<Types.Colour.Gradient, double, float> function,
      double t0, double t1, RectangleF frame)
    {
      var pixelsPerAdaptation = 8f;
      // Capacity hint only, e.g. a 400-pixel frame reserves 100 points.
      var breakPoints = (int)(frame.Width / pixelsPerAdaptation) * 2;

      float slope;
      var points = new Stack<PointF>(breakPoints);
      var pt = frame.PointAt(0, 1 - function(gradient, t0));
      points.Push(pt);
      slope = 0;
      for (var x = frame.X; x < frame.Right;)
      {
        var x1 = x + pixelsPerAdaptation;
        var t = t0 + ((x1 - frame.X) / frame.Width) * (t1 - t0);
        var v = function.Invoke(gradient, t);
        // Screen y grows downward, so v = 1 maps to the top of the frame and v = 0 to the bottom.
        pt = new PointF(x1, frame.Bottom - v * frame.Height);
        var diff = Derivative(points.Peek(), pt);
        if (Math.Abs(slope - diff) < 0.15)
        {
          points.Push(pt);
          slope = diff;
          x = x1;
        }
        else
        {
          x1 = points.Peek().X;
          var xmax = x1 + 16;
          while (x1 <= xmax)
          {
            x1 += 0.5f;
            t = t0 + ((x1 - frame.X) / frame.Width) * (t1 - t0);
            v = function.Invoke(gradient, t);
            pt = new PointF(x1, frame.Bottom - v * frame.Height);
            slope = Derivative(points.Peek(), pt);
            points.Push(pt);
            x = x1;
          }
        }
      }
      var gp = new GraphicsPath();
      gp.AddLines(points);
      return gp;
    }

    /// <summary>
    /// Slope in screen pixels; callers always pass p1 8 or 0.5 pixels to the right of p0, so the
    /// divisor is positive.
    /// </summary>
    private static float Derivative(PointF p0, PointF p1)
    {
      var diffX = p1.X - p0.X;
      return (p1.Y - p0.Y) / diffX;
    }

    public bool SnapToVisibleNumbers { get; set; }

    #endregion Layout methods

    #region Pan, zoom, grip movement

    /// <summary>
    /// Keeps the range width between 1e-5 and 1e6 around its centre, e.g. 2..2.000004 becomes
    /// 1.999997..2.000007.
    /// </summary>
    private void LimitRange()
    {
      var length = this.Parameter1 - this.Parameter0;
      if (length < MinimumRange)
      {
        var center = 0.5 * Parameter0 + 0.5 * Parameter1;
        Parameter0 = center - 0.5 * MinimumRange;
        Parameter1 = center + 0.5 * MinimumRange;
      }
      else if (length > MaximumRange)
      {
        var center = 0.5 * Parameter0 + 0.5 * Parameter1;
        Parameter0 = center - 0.5 * MaximumRange;
        Parameter1 = center + 0.5 * MaximumRange;
      }
    }

    private const double MinimumRange = 1e-05;
    private const double MaximumRange = 1e+06;
    #endregion Pan, zoom, grip movement

    #region Grip keyboard interactions
    /// <summary>
    /// Keys only matter when an interaction is attached; a Capture response switches to interaction
    /// mode, and every other answer except Ignored repaints.
    /// </summary>
    private void OnKeyUp(object sender, KeyEventArgs e)
    {
      var interaction = this.Interaction;
      if (interaction != null)
      {
        switch (interaction.Responder.KeyUp(e))
        {
          case Response.Ignored:
            return;
          case Response.Handled:
            this.Invalidate();
            return;
          case Response.Capture:
            _mode = Mode.Interaction;
            this.Invalidate();
            return;
          case Response.Release:
            this.Invalidate();
            return;
        }
      }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      var interaction = this.Interaction;
      if (interaction != null)
      {
        switch (interaction.Responder.KeyDown(e))
        {
          case Response.Ignored:
            return;
          case Response.Handled:
            this.Invalidate();
            return;
          case Response.Capture:
            _mode = Mode.Interaction;
            this.Invalidate();
            return;
          case Response.Release:
            this.Invalidate();
            return;
        }
      }
    }
    #endregion Grip keyboard interactions

    #region Mouse events

    /// <summary>
    /// Resets the gesture, then snapshots press point and range. The interaction gets first look,
    /// and Handled or Capture stops the control's own handling. Otherwise primary starts a window
    /// selection, alternate pans, alternate with only Control held zooms, and middle pans.
    /// </summary>
    void MouseDownHandler(object sender, MouseEventArgs e)
    {
      _mode = Mode.None;
      this._down = e.Location;
      this._stretch = new DomainF(0, Width, this.Parameter0, this.Parameter1);

      var interaction = this.Interaction;
      if (interaction != null)
      {
        // The interaction needs the current strip bounds before hit-testing the press.
        interaction.Bounds = GradientBounds;

        switch (interaction.Responder.MouseDown(new ResponseMouseArgs(e, this)))
        {
          case Response.Ignored:
            break;
          case Response.Handled:
          case Response.Capture:
            _mode = Mode.Interaction;
            this.Invalidate();
            return;
          case Response.Release:
            this.Invalidate();
            return;
        }
      }

      switch (e.Buttons)
      {
        case MouseButtons.Primary:
          this.BeginWindowSelect();
          return;

        case MouseButtons.Alternate:
          if (Keyboard.Modifiers == Keys.Control) { _mode = Mode.BeginZoom; }
          else { _mode = Mode.BeginPan; }

          return;

        case MouseButtons.Middle:
          _mode = Mode.BeginPan;
          return;

        default:
          _mode = Mode.None;
          return;
      }
    }

    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      // With no gesture and no button held the move is ignored, so the MouseOver branch below is
      // only reached while a gesture mode is set.
      if (_mode == Mode.None && e.Buttons == MouseButtons.None) { return; }
      e.Handled = true;

      // Begin states wait for the first move, so a click without movement never changes the range.
      if (_mode == Mode.BeginPan) { _mode = Mode.Panning; }
      if (_mode == Mode.BeginZoom) { _mode = Mode.Zooming; }

      if (_mode == Mode.Panning)
      {
        // The pan uses the horizontal distance from the press through the snapshot, so the range
        // follows the pointer.
        var yAxis = _stretch.Pan(e.Location.X - _down.X);

        Parameter0 = yAxis.Min;
        Parameter1 = yAxis.Max;

        Invalidate();
        return;
      }

      if (_mode == Mode.Zooming)
      {
        // The zoom uses the current x and the vertical distance from the press; the snapshot
        // computes the new range.
        var yAxis = _stretch.Zoom(e.Location.X, e.Location.Y - _down.Y);

        this.Parameter0 = yAxis.Min;
        this.Parameter1 = yAxis.Max;

        Invalidate();
        return;
      }

      var interaction = this.Interaction;
      if (interaction != null)
      {
        // The snap space is refreshed from the last drawn number line on each move, so snapping
        // follows the visible ticks; null switches it off.
        if (this.SnapToVisibleNumbers)
        {
          interaction.SnapSpace = this.NumberLine?.ToSnapSpace();
        }
        else { interaction.SnapSpace = null; }

        interaction.Bounds = GradientBounds;

        if (e.Buttons != MouseButtons.None)
        {
          switch (interaction.Responder.MouseDrag(new ResponseMouseArgs(e, this)))
          {
            case Response.Ignored:
              break;
            case Response.Handled:
            case Response.Capture:
              _mode = Mode.Interaction;
              Invalidate();
              return;
            case Response.Release:
              Invalidate();
              return;
          }
        }
        else
        {
          interaction.Responder.MouseOver(new ResponseMouseArgs(e, this));
        }
      }
    }

    /// <summary>
    /// Pan and zoom gestures end here without consulting the interaction; otherwise the interaction
    /// decides whether it keeps the capture.
    /// </summary>
    void MouseUpHandler(object sender, MouseEventArgs e)
    {
      var mode = _mode;
      switch (mode)
      {
        case Mode.BeginPan:
        case Mode.Panning:
        case Mode.BeginZoom:
        case Mode.Zooming:
          _mode = Mode.None;
          this.Invalidate();
          return;
      }

      var interaction = this.Interaction;
      if (interaction != null)
      {
        interaction.Bounds = GradientBounds;

        switch (interaction.Responder.MouseUp(new ResponseMouseArgs(e, this)))
        {
          case Response.Ignored:
          case Response.Handled:
          case Response.Release:
            _mode = Mode.None;
            break;
          case Response.Capture:
            _mode = Mode.Interaction;
            break;
        }
      }

      this.Invalidate();
    }


    /// <summary>
    /// Takes a fresh snapshot and clears the gesture so a drag after the double-click starts from
    /// the current view.
    /// </summary>
    void MouseDoubleClickHandler(object sender, MouseEventArgs e)
    {
      e.Handled = true;
      _stretch = new DomainF(0, Width, Parameter0, Parameter1);
      _down = e.Location;
      _mode = Mode.None;

      var interaction = this.Interaction;
      if (interaction != null)
      {
        interaction.Bounds = GradientBounds;

        switch (interaction.Responder.MouseDoubleClick(new ResponseMouseArgs(e, this)))
        {
          case Response.Ignored:
            break;
          case Response.Handled:
            this.Invalidate();
            return;
          case Response.Capture:
            _mode = Mode.Interaction;
            this.Invalidate();
            return;
          case Response.Release:
            this.Invalidate();
            return;
        }
      }
    }

    /// <summary>
    /// Zooms around the pointer: ux is its fraction across the control. With range 0..1, ux 0.25
    /// and delta +1, diff is -0.15, giving 0.0375..0.8875, and 0.25 stays under the pointer.
    /// Positive deltas zoom in; LimitRange clamps on the next draw.
    /// </summary>
    void MouseWheelHandler(object sender, MouseEventArgs e)
    {
      var ux = (e.Location.X - InnerBounds.Left) / InnerBounds.Width;
      var t0 = Parameter0;
      var t1 = Parameter1;

      var diff = (-0.15) * e.Delta.Height * (t1 - t0);
      Parameter0 -= ux * diff;
      Parameter1 += (1 - ux) * diff;

      Invalidate();
    }

    /// <summary>
    /// Window selections started by a primary press are passed to the interaction when one exists.
    /// </summary>
    private void WindowSelectHandler(object sender, WindowSelectionEventArgs e)
    {
      Interaction?.RespondToWindowSelect(e);
    }

    #endregion Mouse events

    /// <summary>
    /// Pointer gesture states; Begin states become their active states on the first drag move.
    /// </summary>
    private enum Mode
    {
      None,
      Interaction,
      BeginPan,
      Panning,
      BeginZoom,
      Zooming,
    }

    /// <summary>
    /// Chooses which curves DrawGraphs traces.
    /// </summary>
    private enum GraphDisplay
    {
      RedGreenBlue,
      Luminance
    }
  }
}
