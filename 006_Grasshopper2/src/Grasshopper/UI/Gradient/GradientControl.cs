/*
 * Provides an interactive colour-gradient editor: a gradient strip, a number line of its
 * parameters and an optional channel or luminance graph, laid out top to bottom inside the
 * control. A gradient arrives through SetGradient, which binds its grip interaction;
 * ModifiedGradient then reads the interaction's edited copy, and the interaction's change events
 * raise GradientChanged. Each Draw first lays out the three bands, advances any running zoom
 * animation into Parameter0 and Parameter1, clamps their span and then renders. The mouse and key
 * handlers offer input to the interaction first and fall back to window selection, panning,
 * zooming or wheel zoom, all of which rewrite the same two parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Figures;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;
using Grasshopper.UI.Numberline;

namespace Grasshopper.UI.Gradient
{

  public class GradientControl : FlexControl
  {
    public GradientControl()
    {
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

      AllowPan = false;
      AllowZoom = false;
      ResizeBehaviour = ContentResizeBehaviour.RetainOrigin;
      // Pan and zoom of the canvas are turned off; the visible parameter window is kept in
      // Parameter0 and Parameter1 and driven by this control's own handlers.
      Projection = new Projection(new PointF(0, 0), 1);

      GraphDisplayMode = GraphDisplay.Luminance;
      // The number line starts fully shown (factor 1) and the graph starts collapsed (factor 0);
      // LayoutBounds multiplies band heights by these factors.
      LineUx = (Animated<Single>)1.0f;
      GraphUx = (Animated<Single>)0.0f;

      // Before any gradient is set, the view shows the parameter range -0.1 to 1.1.
      Parameter0 = -0.1;
      Parameter1 = 1.1;
    }

    #region floating buttons

    const string bPresets = "Presets";
    const string bExport = "Export";
    const string bZoom = "Zoom";
    const string bSnap = "Snap";
    const string bRgb = "Rgb";
    const string bLum = "Lum";

    private bool _graphButtons = true;
    private bool _exportButton = true;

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

    protected override void CreateFloatingButtons()
    {
      VectorIcon splatter = StandardIcons.ColourSplatter(Colors.White);
      IIcon grid = StandardIcons.ColourGrid(IconSampler);
      IIcon rgbIcon = RgbGraphIcon();
      IIcon lumIcon = LumGraphIcon();
      IIcon zoomIcon = ZoomIcon();
      IIcon snapIcon = StandardIcons.Magnet(SpecialColour.Foreground, Colors.Red);

      FloatingButtons.Add(FloatingPosition.TopLeft, bPresets, "Show all standard gradients.", default, splatter, PresetClickHandler);
      FloatingButtons.Add(FloatingPosition.TopLeft, bExport, "Render the current gradient to a bitmap.", default, grid, ExportClickHandler);

      FloatingButtons.Add(FloatingPosition.TopLeft, bRgb, "Display the sRGB channel graph of this gradient.", default, rgbIcon, RgbGraphClickHandler);
      FloatingButtons.Add(FloatingPosition.TopLeft, bLum, "Display the luminosity graph of this gradient.", default, lumIcon, LumGraphClickHandler);

      FloatingButtons.Add(FloatingPosition.TopLeft, bZoom, "Zoom to the gradient extent.", default, zoomIcon, ZoomClickHandler);
      FloatingButtons.Add(FloatingPosition.TopLeft, bSnap, "Snap to the number line values.", default, snapIcon, SnapClickHandler);
      
      UpdateButtons();
    }

    private void OnUnLoad(object sender, EventArgs eventArgs)
    {
      Draw -= OnDraw;
      UnLoad -= OnUnLoad;
    }

    /// <summary>
    /// Maps a unit parameter onto the gradient's domain for the preset icon, e.g. domain (2, 4) and
    /// parameter 0.5 give 2 + 0.5 * 2 = 3; DeepPink is returned while no gradient is present.
    /// </summary>
    private Color IconSampler(Double parameter)
    {
      Types.Colour.Gradient gradiant = ModifiedGradient;
      if (gradiant is null) return Colors.DeepPink;

      (Double t0, Double t1) = gradiant.Domain;
      parameter = t0 + parameter * (t1 - t0);
      return gradiant.ColourAt(parameter);
    }

    private static IIcon ZoomIcon() => StandardIcons.Magnifier(Colors.White, new Color(1, 1, 1, 0.2f));

    private static IIcon LumGraphIcon() => StandardIcons.LightBulb(SpecialColour.Foreground, Colors.Gold);

    private static IIcon RgbGraphIcon() => StandardIcons.ColourCrystal(SpecialColour.Foreground, new[] { Colors.GreenYellow, Colors.Green, Colors.MediumBlue, Colors.Indigo, Colors.Crimson, Colors.Gold }, null);

    /// <summary>
    /// Recomputes which floating buttons are visible from the current gradient and the two Show
    /// flags; the setters of those flags and SetGradient call it so the buttons follow each change.
    /// </summary>
    private void UpdateButtons()
    {
      // Same for all.
      FloatingButtons[bPresets].Icon.MoveState(1, null, Duration.Torpid);

      // Nothing in particular.
      if (ModifiedGradient is null)
      {
        // Without a gradient only the presets button stays available, whatever the Show flags say.
        FloatingButtons.Hide(bExport, bSnap, bZoom, bRgb, bLum);
      }
      else
      {
        if (ShowExportButton) 
          FloatingButtons.Show(bExport);
        else 
          FloatingButtons.Hide(bExport);

        if (ShowGraphButtons)
          FloatingButtons.Show(bRgb, bLum);
        else
          FloatingButtons.Hide(bRgb, bLum);
        FloatingButtons.Show(bSnap);
        FloatingButtons.Show(bZoom);
      }
      Invalidate();
    }

    private Response PresetClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      ContextMenu menu = new ContextMenu();
      Types.Colour.StandardGradients.PopulateContextMenu(menu, SetGradientHandler);

      menu.AddSeparator();
      menu.AddItem("Save Custom…", Cmd.Create("Save", "Save the current gradient as a user standard.", SaveGradientToStandardSet));

      menu.Show(this);

      return Response.Handled;
    }

    private void SetGradientHandler(object sender, EventArgs eventArgs)
    {
      // Only menu commands carrying a Nomen that resolves to a known standard gradient are
      // applied; other senders are ignored.
      if (sender is Command { CommandParameter: Nomen nomen } && Types.Colour.StandardGradients.GetStandardGradient(nomen) is {} gradient)
        SetGradient(gradient);
    }

    private Response ZoomClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      SmoothZoomToGradient();
      return Response.Handled;
    }

    private Response SnapClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      // Toggles snapping; the magnet icon state mirrors the flag, and MouseMoveHandler reads the
      // flag to give the interaction a snap space.
      SnapToVisibleNumbers = !SnapToVisibleNumbers;

      if (SnapToVisibleNumbers)
        FloatingButtons[bSnap].Icon.MoveState(1);
      else
        FloatingButtons[bSnap].Icon.MoveState(0);
      return Response.Handled;
    }

    private Response LumGraphClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      // The graph is animated open when the display switches from RGB or when GraphUx's Value1 is
      // zero; a second click while the luminance graph is already the target adds 0 and sets its
      // icon state to 0.
      Boolean animated = false;

      animated |= GraphDisplayMode != GraphDisplay.Luminance;
      animated |= GraphUx.Value1.Equals(0.0f);

      GraphDisplayMode = GraphDisplay.Luminance;
      FloatingButtons[bRgb].Icon.MoveState(0);
      FloatingButtons[bLum].Icon.MoveState(animated ? 1 : 0);

      GraphUx += animated ? 1.0f : 0.0f;

      Invalidate();
      return Response.Handled;
    }

    private Response RgbGraphClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      // Mirrors LumGraphClickHandler for the RGB mode: the luminance icon state is set to 0 and
      // GraphUx gets 1 added only when the mode changes or Value1 of GraphUx is zero.
      Boolean animated = false;

      animated |= GraphDisplayMode != GraphDisplay.RedGreenBlue;
      animated |= GraphUx.Value1.Equals(0.0f);

      GraphDisplayMode = GraphDisplay.RedGreenBlue;
      FloatingButtons[bLum].Icon.MoveState(0);
      FloatingButtons[bRgb].Icon.MoveState(animated ? 1 : 0);

      GraphUx += animated ? 1.0f : 0.0f;

      Invalidate();
      return Response.Handled;
    }

    private Response ExportClickHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      // Each command reads ModifiedGradient when it runs, not when the menu opens.
      ContextMenu menu = new ContextMenu { Items =
      {
        { Cmd.Create("Image", "Save the gradient as an image file.", (sender, e) => SaveGradientToBitmap(ModifiedGradient)) },
        { Cmd.Create("GH text", "Create a textual description of the gradient.", (sender, e) => SaveGradientToText(ModifiedGradient)) }
      }};
      menu.Show(this);
      return Response.Handled;
    }

    private static void SaveGradientToBitmap(Types.Colour.Gradient gradient)
    {
      // Create dialog and viewmodel
      RenderViewModel model = new RenderViewModel(gradient);
      Dialog dialog = new Dialog
      {
        DataContext = model
      };

      TextBox path = new TextBox();
      Button browse = new Button { Text = "Browse…"};
      StackLayout pathLayout = new StackLayout
      {
        Spacing = 4,
        Orientation = Orientation.Horizontal,
        Items =
        {
          new StackLayoutItem(path, true),
          browse
        }
      };

      // Steppers allow widths of 10 to 10000 and heights of 1 to 10000 pixels.
      NumericStepper width = new NumericStepper{ MinValue = 10, MaxValue = 10000, Value = 1000 };
      NumericStepper height = new NumericStepper { MinValue = 1, MaxValue = 10000, Value = 200 };

      dialog.Resizable = true;
      dialog.Content = new TableLayout
      {
        Padding = new Padding(10),
        Spacing = new Size(4, 4),
        Rows =
        {
          new TableRow(new TableCell("File"), pathLayout),
          new TableRow(new TableCell("Width"), width),
          new TableRow(new TableCell("Height"), height),
          null // spacing
        }
      };
      dialog.Width = 400;
      dialog.Height = 200;
      dialog.ShowInTaskbar = false;

      dialog.ShowModal();
    }

    private static void SaveGradientToText(Types.Colour.Gradient gradient)
    {

    }

    private void SaveGradientToStandardSet(Object sender, EventArgs e)
    {
      // Shows a modal name editor seeded with an empty Nomen in the User category.
      Dialog dialog = new Dialog
      {
        Width = 250,
        Height = 450,
        Resizable = true,
        ShowInTaskbar = false,
        Title = "Create standard gradient.",
        Content = new NomenControl(new Nomen(String.Empty, String.Empty, "User", null))
      };
      dialog.ShowModal(this);
    }

    #endregion

    #region gradient itself

    /// <summary>
    /// Last gradient reported through GradientChanged; OnGradientChanged compares against it to
    /// avoid duplicate events.
    /// </summary>
    private Types.Colour.Gradient _before;

    public event EventHandler<GradientEventArgs> GradientChanged;

    /// <summary>
    /// Raises GradientChanged only when ModifiedGradient is a different object from the last one
    /// reported, then records it, so repeated calls without a real change raise nothing.
    /// </summary>
    void OnGradientChanged()
    {
      Types.Colour.Gradient before = _before;
      Types.Colour.Gradient after = ModifiedGradient;
      if (ReferenceEquals(before, after))
        return;

      GradientChanged?.Invoke(this, new GradientEventArgs(this, before, after));
      _before = after;
    }

    public event EventHandler<EventArgs> ViewChanged;

    void OnViewChanged()
    {
      ViewChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Detaches the previous interaction (its buttons, its binding and the redraw subscription)
    /// before attaching the new gradient's interaction, so two interactions never draw or respond
    /// at once. It then refreshes buttons, animates the view to the new gradient and raises
    /// GradientChanged if the effective gradient object changed. Passing null leaves the control
    /// with no gradient and no interaction.
    /// </summary>
    public void SetGradient(Types.Colour.Gradient gradient)
    {
      if (Interaction is not null)
      {
        Interaction.RemoveFloatingButtons(this);
        Interaction.Release(this);
        Interaction.GradientChanged -= InteractionOnGradientChanged;
      }

      OriginalGradient = gradient;
      Interaction = gradient?.Interaction;

      if (Interaction is not null)
      {
        Interaction.Bind(this);
        Interaction.CreateFloatingButtons(this);
        Interaction.GradientChanged += InteractionOnGradientChanged;
      }

      UpdateButtons();
      SmoothZoomToGradient();
      OnGradientChanged();
    }

    private void InteractionOnGradientChanged(object sender, EventArgs eventArgs)
    {
      Invalidate();
    }

    public Types.Colour.Gradient OriginalGradient { get; private set; }

    /// <summary>
    /// Falls back to the unedited gradient when there is no interaction or it has no edited copy.
    /// </summary>
    public Types.Colour.Gradient ModifiedGradient => Interaction?.ModifiedGradient ?? OriginalGradient;

    Types.Colour.GripGradientInteraction _interaction;
    /// <summary>
    /// The setter moves the GradientChanged subscription from the old interaction to the new one
    /// and gives the new one the current inner bounds; SetGradient adds a second subscription for
    /// redraws on top of this.
    /// </summary>
    public Types.Colour.GripGradientInteraction Interaction
    {
      get => _interaction;
      set
      {
        Types.Colour.GripGradientInteraction oldInteraction = _interaction;
        if (oldInteraction is not null)
          oldInteraction.GradientChanged -= GradientChangedHandler;

        _interaction = value;

        if (value is not null)
        {
          value.GradientChanged += GradientChangedHandler;
          value.Bounds = InnerBounds;
        }
      }
    }
    
    private void GradientChangedHandler(object sender, EventArgs e)
    {
      OnGradientChanged();
    }

    #endregion

    #region zoom and pan

    /// <summary>
    /// Running zoom animations for the two view ends; PerformSmoothZoom reads them each frame and
    /// clears them when both have finished.
    /// </summary>
    private Animated<Double> _p0Anim;
    private Animated<Double> _p1Anim;

    /// <summary>
    /// Bounds on the visible parameter span enforced by LimitRange.
    /// </summary>
    private const Double MinimumRange = 1e-5;
    private const Double MaximumRange = 1e6;

    /// <summary>
    /// Parameters seen at the previous draw; NaN until the first draw so that no ViewChanged is
    /// raised for the initial layout.
    /// </summary>
    private Double _cacheP0 = Double.NaN;
    private Double _cacheP1 = Double.NaN;

    /// <summary>
    /// Starts eased animations from the current view ends to the gradient's display domain, or to
    /// -0.5 and 1.5 when there is no gradient; OnDraw then advances them frame by frame.
    /// </summary>
    private void SmoothZoomToGradient()
    {
      Animated<Double> t0;
      Animated<Double> t1;

      if (OriginalGradient is null)
      {
        t0 = Animators.Unfinished(Parameter0, -0.5, Duration.Slow, Motion.EaseInOut);
        t1 = Animators.Unfinished(Parameter1, +1.5, Duration.Slow, Motion.EaseInOut);
      }
      else
      {
        (Double d0, Double d1) = ModifiedGradient.DisplayDomain;

        t0 = Animators.Unfinished(Parameter0, d0, Duration.Slow, Motion.EaseInOut);
        t1 = Animators.Unfinished(Parameter1, d1, Duration.Slow, Motion.EaseInOut);
      }

      _p0Anim = t0;
      _p1Anim = t1;
      Invalidate();
    }

    public Double Parameter0 { get; private set; }
    public Double Parameter1 { get; private set; }

    #endregion
    
    #region drawing

    private enum GraphDisplay
    {
      RedGreenBlue,
      Luminance
    }

    private GraphDisplay GraphDisplayMode { get; set; }

    Animated<Single> LineUx { get; set; }
    Animated<Single> GraphUx { get; set; }

    private void LayoutBounds(Context graphics)
    {
      RectangleF inner = InnerBounds;

      Single lineUx = graphics.Animate(LineUx);
      Single graphUx = graphics.Animate(GraphUx);
      
      Single lineHeight = 28 * lineUx;
      Single graphHeight = inner.Height * 0.35f * graphUx;

      Single lineMax = inner.Height * 0.5f - 35.0f - 10.0f;
      if (graphHeight > lineMax)
        graphHeight = lineMax;

      GradientBounds = new RectangleF(inner.X, inner.Y, inner.Width, inner.Height - lineHeight - graphHeight);
      GraphBounds = new RectangleF(inner.X, inner.Bottom - graphHeight, inner.Width, graphHeight);
      LineBounds = new RectangleF(inner.X, GraphBounds.Top - lineHeight, inner.Width, lineHeight);
    }

    RectangleF GradientBounds { get; set; }
    RectangleF LineBounds { get; set; }
    RectangleF GraphBounds { get; set; }

    TickLayout NumberLine { get; set; }

    /// <summary>
    /// Order matters: layout and zoom must run before the view-change check and before drawing,
    /// since both update the parameters the drawing uses.
    /// </summary>
    void OnDraw(object sender, ControlDrawEventArgs args)
    {
      LayoutBounds(args.Graphics.ControlContext);
      PerformSmoothZoom(args.Graphics.ControlContext);

      // ViewChanged fires once per draw in which either view end moved since the previous draw,
      // whether by animation, pan, zoom or wheel.
      if (!Double.IsNaN(_cacheP0) && !Double.IsNaN(_cacheP1))
      {
        if (_cacheP0 != Parameter0 || _cacheP1 != Parameter1)
          OnViewChanged();
      }

      _cacheP0 = Parameter0;
      _cacheP1 = Parameter1;

      args.Graphics.Control.Clear(BackgroundColor);

      DrawGradient(args.Graphics.ControlContext);
      DrawNumberLine(args.Graphics.ControlContext);
      DrawGraphs(args.Graphics.ControlContext);
      // The shadow is drawn last so it lies over the bottom edge of the gradient band.
      DrawGradientShadow(args.Graphics.ControlContext);
    }

    /// <summary>
    /// Copies the animated values into Parameter0 and Parameter1, drops the animations once both
    /// report Finished, and always clamps the span, so manual edits made between frames are clamped
    /// too.
    /// </summary>
    private void PerformSmoothZoom(Context context)
    {
      if (_p0Anim is not null && _p1Anim is not null)
      {
        Parameter0 = context.Animate(_p0Anim);
        Parameter1 = context.Animate(_p1Anim);

        if (_p0Anim.State == State.Finished && _p1Anim.State == State.Finished)
        {
          _p0Anim = null;
          _p1Anim = null;
        }
      }

      LimitRange();
    }

    /// <summary>
    /// With an interaction, its bounds and parameter window are refreshed from the current layout
    /// before it draws, so zoom and pan reach it every frame. Without one, the plain gradient is
    /// drawn; with no gradient, a placeholder label is shown.
    /// </summary>
    private void DrawGradient(Context context)
    {
      Types.Colour.GripGradientInteraction grip = Interaction;
      if (grip is not null)
      {
        // Update from zoom-pan.
        grip.Bounds = GradientBounds;
        grip.Parameter0 = Parameter0;
        grip.Parameter1 = Parameter1;

        grip.DrawGradient(context);
        grip.DrawInterface(context);
        return;
      }

      // No live interaction, b/c gradient is null.
      Types.Colour.Gradient gradient = ModifiedGradient;
      if (gradient is not null)
      {
        gradient.Draw(context.Graphics, GradientBounds, Parameter0, Parameter1);
        return;
      }

      // Nothing to draw.
      Color background = BackgroundColor;
      Color foreground = background.Contrast(0.5f);
      context.Graphics.FillRectangle(background, GradientBounds);
      context.Graphics.DrawCenteredText(GradientBounds.Center, SystemFonts.Label(), foreground, "No gradient");
    }
    
    /// <summary>
    /// The tick layout is rebuilt each frame even when the band is collapsed, so MouseMoveHandler
    /// can still derive a snap space from it.
    /// </summary>
    private void DrawNumberLine(Context context)
    {
      Numberline.Properties properties = Numberline.Properties.Default;
      NumberLine = TickLayout.Create(LineBounds, (Decimal)Parameter0, (Decimal)Parameter1, properties);

      if (LineBounds.Height > 1)
        NumberLine.Draw(context.Graphics);
    }

    private void DrawGradientShadow(Context context)
    {
      // A 10-pixel band at the bottom of the gradient fades from transparent to 15% black, topped
      // off by a black edge line.
      RectangleF shadow = new RectangleF(GradientBounds.X, GradientBounds.Bottom - 10, GradientBounds.Width, 10);
      using LinearGradientBrush gradientBrush = new LinearGradientBrush(new Color(0, 0, 0, 0), new Color(0, 0, 0, 0.15f), shadow.TopLeft, shadow.BottomLeft);
      
      context.Graphics.FillRectangle(gradientBrush, shadow);
      context.Graphics.DrawLine(Colors.Black, shadow.BottomLeft, shadow.BottomRight);
    }

    /// <summary>
    /// Skips everything while the graph band is under 11 pixels tall, e.g. while it animates open.
    /// Guide lines at 0, 0.25, 0.5, 0.75 and 1 carry labels offset by a fixed screen distance,
    /// scaled by ZoomInverse. Curves come from TraceGraph over the same parameter window as the
    /// gradient strip, so each x position matches the colour above it.
    /// </summary>
    private void DrawGraphs(Context context)
    {
      RectangleF frame = GraphBounds;
      if (frame.Height < 11) return;

      frame = frame.AdjustSides(up: 0.0f, down: -5.0f, left: 0.0f, right: -5.0f);
      Color color = new Color(0, 0, 0, 0.2f);

      using (Pen pen = new Pen(color, 1.0f))
      {
        pen.SetDash(2.0f, 2.0f);
        foreach (Single y in new[] { 0.0f, 0.25f, 0.5f, 0.75f, 1.0f })
        {
          PointF p0 = frame.PointAt(0, 1 - y);
          PointF p1 = new PointF(p0.X + context.ZoomInverse * 12, p0.Y);
          PointF p2 = new PointF(p0.X + context.ZoomInverse * 24, p0.Y);
          PointF p3 = frame.PointAt(1, 1 - y);
          context.Graphics.DrawCenteredText(p1, SystemFonts.Label(8), color, $"{y:0.00}");

          context.Graphics.DrawLine(pen, p2, p3);
        }
      }

      if (ModifiedGradient is null) return;

      if (GraphDisplayMode == GraphDisplay.RedGreenBlue)
      {
        // Green is drawn first and widest so the thinner red and dashed blue curves stay visible
        // where channels coincide.
        if (TraceGraph(ModifiedGradient, ChannelGreen, Parameter0, Parameter1, frame) is {} linesGreen)
        {
          using (Pen pen = new Pen(Colors.LimeGreen, 4))
            context.Graphics.DrawPath(pen, linesGreen);
          linesGreen.Dispose();
        }
        if (TraceGraph(ModifiedGradient, ChannelRed, Parameter0, Parameter1, frame) is {} linesRed)
        {
          using (Pen pen = new Pen(Colors.Crimson, 2))
            context.Graphics.DrawPath(pen, linesRed);
          linesRed.Dispose();
        }
        if (TraceGraph(ModifiedGradient, ChannelBlue, Parameter0, Parameter1, frame) is {} linesBlue)
        {
          using (Pen pen = new Pen(Colors.MediumBlue, 2))
          {
            pen.SetDash(2.0f, 2.0f);
            context.Graphics.DrawPath(pen, linesBlue);
          }
          linesBlue.Dispose();
        }
      }

      if (GraphDisplayMode == GraphDisplay.Luminance)
      {
        // Two luminance curves are shown: the photometric metric as a solid orange line and the
        // perceived metric as a thin dashed line.
        if (TraceGraph(ModifiedGradient, LuminanceCie, Parameter0, Parameter1, frame) is { } lineLumCie)
        {
          using (Pen pen = new Pen(Colors.Orange, 3.0f))
            context.Graphics.DrawPath(pen, lineLumCie);
          lineLumCie.Dispose();
        }
        if (TraceGraph(ModifiedGradient, LuminanceHsp, Parameter0, Parameter1, frame) is {} lineLumHsp)
        {
          using (Pen pen = new Pen(Colors.DarkMagenta, 1.0f))
          {
            pen.SetDash(2.0f, 2.0f);
            context.Graphics.DrawPath(pen, lineLumHsp);
          }
          lineLumHsp.Dispose();
        }
      }
    }

    private static Single LuminanceCie(Types.Colour.Gradient gradient, Double parameter) => gradient.ColourAt(parameter).GetLuminance(LuminanceMetric.HdtvPhotometric);
    private static Single LuminanceHsp(Types.Colour.Gradient gradient, Double parameter) => gradient.ColourAt(parameter).GetLuminance(LuminanceMetric.HdtvPerceived);

    private static Single ChannelRed(Types.Colour.Gradient gradient, Double parameter) => gradient.ColourAt(parameter).R;
    private static Single ChannelGreen(Types.Colour.Gradient gradient, Double parameter) => gradient.ColourAt(parameter).G;
    private static Single ChannelBlue(Types.Colour.Gradient gradient, Double parameter) => gradient.ColourAt(parameter).B;
    
    /// <summary>
    /// Samples the function left to right in 8-pixel steps while the slope stays within 0.15 of the
    /// last accepted slope. When the slope changes more, it resamples from the last point in
    /// 0.5-pixel steps: starting at x, it pushes 33 points from x + 0.5 to x + 16.5, then resumes
    /// coarse steps. Points are collected on a stack, so the path is built from its enumeration
    /// order, right to left.
    /// </summary>
    private static GraphicsPath TraceGraph(Types.Colour.Gradient gradient, Func<Types.Colour.Gradient, Double, Single> function, Double t0, Double t1, RectangleF frame)
    {
      // Initial stack capacity, e.g. a 400-pixel frame gives 50 * 2 = 100.
      Int32 N = (Int32)(frame.Width / 8) * 2;

      Single elevation = 0;
      Stack<PointF> points = new Stack<PointF>(N);

      points.Push(frame.PointAt(0.0f, 1 - function(gradient, t0)));

      for (Single x = frame.X; x < frame.Right; )
      {
        Single X = x + 8;
        // Converts the sample's pixel position into a gradient parameter by linear interpolation
        // across the frame.
        Double t = t0 + (X - frame.X) / frame.Width * (t1 - t0);
        Single y = function(gradient, t);

        PointF pn = new PointF(X, frame.Bottom - y * frame.Height);
        Single dn = Derivative(points.Peek(), pn);

        if (Math.Abs(elevation - dn) < 0.15f)
        {
          points.Push(pn);
          x = X;
          elevation = dn;
        }
        else
        {
          // We estimate the step size for the exp. cases to maintain effective resolution.
          X = points.Peek().X;
          Single limit = X + 16;

          while (X <= limit)
          {
            X += 0.5f;

            t = t0 + (X - frame.X) / frame.Width * (t1 - t0);
            y = function(gradient, t);
            pn = new PointF(X, frame.Bottom - y * frame.Height);

            elevation = Derivative(points.Peek(), pn);

            points.Push(pn);
            x = X;
          }
        }
      }

      GraphicsPath path = new GraphicsPath();
      path.AddLines(points);

      return path;
    }

    /// <summary>
    /// Slope dy/dx in pixel space; callers always pass points with increasing X, so dx is never
    /// zero here.
    /// </summary>
    private static Single Derivative(PointF p0, PointF p1)
    {
      Single dx = p1.X - p0.X;
      Single dy = p1.Y - p0.Y;

      return dy / dx;
    }

    public Boolean SnapToVisibleNumbers { get; set; }

    /// <summary>
    /// Keeps the view span between MinimumRange and MaximumRange by re-centring on the midpoint,
    /// e.g. equal ends at 2 become 1.999995 and 2.000005.
    /// </summary>
    private void LimitRange()
    {
      Double w = Parameter1 - Parameter0;
      if (w < MinimumRange)
      {
        Double w2 = (0.5 * Parameter0) + (0.5 * Parameter1);
        Parameter0 = w2 - MinimumRange * 0.5;
        Parameter1 = w2 + MinimumRange * 0.5;
      }
      else if (w > MaximumRange)
      {
        Double w2 = (0.5 * Parameter0) + (0.5 * Parameter1);
        Parameter0 = w2 - MaximumRange * 0.5;
        Parameter1 = w2 + MaximumRange * 0.5;
      }
    }

    #endregion

    #region mouse stuff

    /// <summary>
    /// Key events go only to the interaction; a Capture response puts the control into Interaction
    /// mode.
    /// </summary>
    private void OnKeyUp(object sender, KeyEventArgs e)
    {
      Types.Colour.GripGradientInteraction grip = Interaction;
      if (grip is not null)
      {
        switch (grip.RespondToKeyUp(e))
        {
          case Response.Ignored:
            break;
          case Response.Handled:
            Invalidate();
            break;
          case Response.Capture:
            _mode = Mode.Interaction;
            Invalidate();
            break;
          case Response.Release:
            Invalidate();
            break;
        }
      }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      Types.Colour.GripGradientInteraction grip = Interaction;
      if (grip is not null)
      {
        switch (grip.RespondToKeyDown(e))
        {
          case Response.Ignored:
            break;
          case Response.Handled:
            Invalidate();
            break;
          case Response.Capture:
            _mode = Mode.Interaction;
            Invalidate();
            break;
          case Response.Release:
            Invalidate();
            break;
        }
      }
    }

    /// <summary>
    /// Press location and the pixel-to-parameter mapping taken at mouse down; pan and zoom are
    /// measured against them, not against the previous move.
    /// </summary>
    Eto.Drawing.PointF _down;
    DomainF _stretch;

    /// <summary>
    /// Begin states mark a pressed button that has not moved yet; the first MouseMove promotes them
    /// to Panning or Zooming.
    /// </summary>
    private enum Mode
    {
      None,
      Interaction,
      BeginPan, Panning,
      BeginZoom, Zooming
    }

    private Mode _mode = Mode.None;

    /// <summary>
    /// The interaction gets first refusal; only when it ignores the press does the button pick a
    /// mode: primary starts window selection, alternate with Control zooms, alternate or middle
    /// pans.
    /// </summary>
    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      _mode = Mode.None;
      _down = e.Location;
      _stretch = new DomainF(0, Width, Parameter0, Parameter1);

      Types.Colour.GripGradientInteraction grip = Interaction;
      if (grip is not null)
      {
        grip.Bounds = GradientBounds;
        switch (grip.RespondToMouseDown(e))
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
      
      switch (e.Buttons)
      {
        case MouseButtons.Primary:
          BeginWindowSelect();
          return;
        case MouseButtons.Alternate when Keyboard.Modifiers == Keys.Control:
          _mode = Mode.BeginZoom;
          return;
        case MouseButtons.Alternate:
          _mode = Mode.BeginPan;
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
      // Plain hover with no active mode and no button held is left unhandled.
      if (_mode == Mode.None && e.Buttons == MouseButtons.None)
        return;

      e.Handled = true;
      
      if (_mode == Mode.BeginPan) _mode = Mode.Panning;
      if (_mode == Mode.BeginZoom) _mode = Mode.Zooming;

      if (_mode == Mode.Panning)
      {
        // Panning shifts the mapping captured at mouse down by the horizontal distance moved.
        DomainF r = _stretch.Pan(e.Location.X - _down.X);
        Parameter0 = r.Min;
        Parameter1 = r.Max;
        Invalidate();
        return;
      }

      if (_mode == Mode.Zooming)
      {
        // Zooming uses the current x position and the vertical distance moved since the press.
        DomainF r = _stretch.Zoom(e.Location.X, e.Location.Y - _down.Y);
        Parameter0 = r.Min;
        Parameter1 = r.Max;
        Invalidate();
        return;
      }

      Types.Colour.GripGradientInteraction grip = Interaction;
      if (grip is not null)
      {
        // The snap space comes from the tick layout of the last draw, or null if none was built
        // yet.
        if (SnapToVisibleNumbers)
          grip.SnapSpace = NumberLine?.ToSnapSpace();
        else
          grip.SnapSpace = null;

        grip.Bounds = GradientBounds; // Maybe (only) required for KeyModel.

        switch(grip.RespondToMouseMove(e))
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
    }

    private void MouseUpHandler(object sender, MouseEventArgs e)
    {

      // Ends a pan or zoom without passing the release to the interaction.
      if (_mode == Mode.Panning ||
          _mode == Mode.BeginPan ||
          _mode == Mode.Zooming ||
          _mode == Mode.BeginZoom)
      {
        _mode = Mode.None;
        Invalidate();
        return;
      }

      Types.Colour.GripGradientInteraction grip = Interaction;
      if (grip is not null)
      {
        grip.Bounds = GradientBounds; // Maybe (only) required for KeyModel.

        // Any response except Capture returns the control to idle.
        switch (grip.RespondToMouseUp(e))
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
      
      Invalidate();
    }

    /// <summary>
    /// Resets the drag reference and mode, then offers the double click only to the interaction.
    /// </summary>
    private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
    {
      e.Handled = true;
      
      _stretch = new DomainF(0, Width, Parameter0, Parameter1);
      _down = e.Location;
      _mode = Mode.None;

      Types.Colour.GripGradientInteraction grip = Interaction;
      if (grip is not null)
      {
        grip.Bounds = GradientBounds; // Maybe (only) required for KeyModel.

        switch(grip.RespondToMouseDoubleClick(e))
        {
          case Response.Ignored:
            break;
          case Response.Handled:
            Invalidate();
            break;
          case Response.Capture:
            _mode = Mode.Interaction;
            Invalidate();
            break;
          case Response.Release:
            Invalidate();
            break;
        }
      }
    }

    /// <summary>
    /// Zooms about the cursor: loc is the cursor's fraction across the inner bounds and each end
    /// moves in proportion to its distance from it. With view 0 to 1, delta 1 and loc 0.5, dx is
    /// -0.15, giving 0.075 to 0.925; a negative delta widens the view.
    /// </summary>
    private void MouseWheelHandler(object sender, MouseEventArgs e)
    {
      Single loc = (e.Location.X - InnerBounds.Left) / InnerBounds.Width;
      Double min = Parameter0;
      Double max = Parameter1;
      Double dx = -0.15 * e.Delta.Height * (max - min);

      Parameter0 -= loc * dx;
      Parameter1 += (1 - loc) * dx;

      Invalidate();
    }

    private void WindowSelectHandler(object sender, WindowSelectionEventArgs e)
    {
      Interaction?.RespondToWindowSelect(e);
    }
    
    #endregion

    /// <summary>
    /// Holds export settings; the setters ignore non-positive sizes and skip assignments equal to
    /// the current path.
    /// </summary>
    private class RenderViewModel
    {
      public RenderViewModel(Types.Colour.Gradient gradient)
      {
        Gradient = gradient;

        Width = 1200;
        Height = 400;
        FilePath = Path.Combine(EtoEnvironment.GetFolderPath(EtoSpecialFolder.Documents), "gradient.png");
      }

      public Types.Colour.Gradient Gradient { get; }

      #region path

      private String _file;

      public String FilePath
      {
        get => _file;

        set
        {
          if (String.Equals(_file, value, StringComparison.Ordinal)) return;
          _file = value;
        }
      }

      #endregion

      #region width

      private Int32 _width;

      public Int32 Width
      {
        get => _width;
        set
        {
          if (value <= 0) return;
          _width = value;
        }
      }

      #endregion

      #region height

      private Int32 _height;

      public Int32 Height
      {
        get => _height;

        set
        {
          if (value <= 0) return;
          _height = value;
        }
      }

      #endregion
      
    }

  }
}
