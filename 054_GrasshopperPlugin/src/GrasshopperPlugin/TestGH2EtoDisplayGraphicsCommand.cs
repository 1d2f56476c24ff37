/*
 * Draws the Grasshopper 2 canvas into the Rhino viewport and forwards the mouse to it. A display
 * conduit calls the canvas's non-public draw handler with an Eto Graphics made from the display
 * pipeline before objects are drawn. A view user-interface control passes mouse events to the
 * canvas's own handlers, and a themed panel picks the mouse target. Running the command toggles
 * the whole arrangement, with the static fields below as the shared state. Closing from the panel
 * and failed input are both deferred to RhinoApp.Idle, so teardown never runs inside the event
 * handler that asked for it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;

using Eto.Forms;

using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;

using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.UI;

using Editor = Grasshopper2.UI.Editor;
using MouseState = Rhino.UI.MouseState;

namespace GrasshopperPlugin
{
  /// <summary>
  /// Diagnostic: puts the whole Grasshopper 2 canvas into the viewport, ahead of the
  /// objects, by handing an Eto.Drawing.Graphics created on the display pipeline to the
  /// canvas's own draw handler. Nothing is reimplemented here.
  ///
  /// Input rides a UserInterfaceControl bound to the active view. Mouse events over the
  /// canvas are forwarded to FlexControl's own mouse handlers with a fresh Eto
  /// MouseEventArgs; a pressed button keeps the mouse until it is released.
  ///
  /// A panel in the lower left corner chooses whether the mouse goes to Grasshopper or to
  /// Rhino, toggles the magenta rasterization diagnostic where available, and offers a
  /// close glyph that takes the canvas out of the viewport again.
  /// </summary>
  [CommandStyle(Style.ScriptRunner)]
  [Guid("0F0A3C1B-6D53-4E8E-9E4B-6A0D2B7C1E44")]
  public class TestGH2EtoDisplayGraphicsCommand : Rhino.Commands.Command
  {
    public override string EnglishName => "TestGH2EtoDisplayGraphics";

    /// <summary>Optional Rhino.UI.EtoExtensions.ShowRasterizedDrawingInMagenta, in case this Rhino build still ships it.</summary>
    private static readonly PropertyInfo _magentaSwitch = typeof(EtoExtensions).GetProperty(
      "ShowRasterizedDrawingInMagenta",
      BindingFlags.Static | BindingFlags.NonPublic);

    /// <summary>
    /// Reads false when the property was not found or holds no bool; setting it does nothing when
    /// the property is missing.
    /// </summary>
    private static bool RasterizedInMagenta
    {
      get => _magentaSwitch?.GetValue(null) is bool on && on;
      set => _magentaSwitch?.SetValue(null, value);
    }

    /// <summary>
    /// Non-null exactly while the canvas is shown; RunCommand uses it as its on/off test.
    /// </summary>
    private static CanvasConduit _conduit;
    /// <summary>
    /// SetInput treats this as its on/off test; _panel and _inputDoc are set and cleared together
    /// with it.
    /// </summary>
    private static CanvasInputObject _input;
    private static CanvasPanel _panel;
    /// <summary>
    /// The document the input and panel were added to, so that a shutdown from Idle removes them
    /// from that same document.
    /// </summary>
    private static RhinoDoc _inputDoc;
    /// <summary>
    /// Set by the panel's close glyph and consumed by OnIdle.
    /// </summary>
    private static bool _closeRequested;

    /// <summary>Where the mouse goes while the pointer is over Grasshopper 2's canvas.</summary>
    private enum InputTarget { Grasshopper, Rhino }

    /// <summary>
    /// Written by the panel and read by IsMouseOver; Shutdown does not reset it, so the next panel
    /// starts with the last choice.
    /// </summary>
    private static InputTarget _target = InputTarget.Grasshopper;

    /// <summary>The translucent control panel that says what this does and offers the way out.</summary>
    /// <remarks>
    /// A grid bound to the active view, in the lower left corner, coloured from the Rhino UI
    /// theme and recoloured whenever the theme changes.
    /// </remarks>
    private sealed class CanvasPanel
    {
      /// <summary>
      /// Out of 255, so the panel is nearly opaque.
      /// </summary>
      private const int BackgroundAlpha = 240;

      private static Color Background => Themed(ThemeSettings.Content.Background, BackgroundAlpha);
      /// <summary>
      /// Not taken from the theme, so ApplyTheme writes the same value again each time.
      /// </summary>
      private static Color Border => Color.FromArgb(200, 30, 30, 30);
      private static Color Foreground => Themed(ThemeSettings.Content.Text.Enabled);
      private static Color GroupLabel => Themed(ThemeSettings.Content.Text.Secondary);
      private static Color Rule => Themed(ThemeSettings.Content.Divider);

      // Theme colours are Eto colours; ToArgb carries them over to System.Drawing.Color.
      private static Color Themed(Eto.Drawing.Color color) => Color.FromArgb(color.ToArgb());

      /// <summary>
      /// Keeps the theme colour's RGB and replaces its alpha; for example, a background of any
      /// opacity becomes alpha 240.
      /// </summary>
      private static Color Themed(Eto.Drawing.Color color, int alpha)
      {
        var c = Themed(color);
        return Color.FromArgb(alpha, c.R, c.G, c.B);
      }

      /// <summary>
      /// Rebuilt on every read from the current Foreground, so SetSvg in ApplyTheme picks up a new
      /// theme's text colour.
      /// </summary>
      private static string CloseSvg => string.Format(
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 12 12\">" +
        "<path d=\"M2.5 2.5 L9.5 9.5 M9.5 2.5 L2.5 9.5\" stroke=\"{0}\" stroke-width=\"1.6\" stroke-linecap=\"round\" fill=\"none\"/>" +
        "</svg>",
        HtmlColor(Foreground));
      /// <summary>
      /// Drops alpha; for example, R=G=B=30 gives "#1E1E1E".
      /// </summary>
      private static string HtmlColor(Color color) => string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);

      private readonly UserInterfaceGrid _grid;
      private readonly UserInterfaceRadioButton _toGrasshopper;
      private readonly UserInterfaceRadioButton _toRhino;
      private readonly UserInterfaceCheckBox _magenta;
      private readonly UserInterfaceButton _close;
      /// <summary>
      /// Filled by the constructor and AddGroupLabel so that ApplyTheme can recolour each text
      /// control after a theme change.
      /// </summary>
      private readonly System.Collections.Generic.List<UserInterfaceControl> _foregroundText = [];
      private readonly System.Collections.Generic.List<UserInterfaceControl> _groupLabels = [];

      /// <summary>Recolours everything above, rather than baking the theme in once and never looking again.</summary>
      private void ApplyTheme()
      {
        _grid.BackgroundColor = Background;
        _grid.BorderColor = Border;
        _grid.RowSeparatorColor = Rule;
        var foreground = Foreground;
        foreach (var text in _foregroundText)
          text.TextColor = foreground;
        var group = GroupLabel;
        foreach (var label in _groupLabels)
          label.TextColor = group;
        _close.SetSvg(CloseSvg);
      }

      /// <summary>
      /// Subscribed in the constructor and removed again in Unregister.
      /// </summary>
      private void ThemeChanged(object sender, EventArgs e)
      {
        ApplyTheme();
        Redraw();
      }

      /// <summary>
      /// ChildCount - 1 is the index of the label just added, and spanning both columns gives the
      /// label a row of its own.
      /// </summary>
      private void AddGroupLabel(string text)
      {
        var label = _grid.AddLabel(text);
        label.TextColor = GroupLabel;
        label.TextHeight = LabelHeight;
        _grid.SetChildColumnSpan(_grid.ChildCount - 1, 2);
        _groupLabels.Add(label);
      }

      /// <summary>For children that span the panel's full width, as its column widths require.</summary>
      private void AddWideChild(UserInterfaceControl child)
      {
        _grid.AddChild(child);
        _grid.SetChildColumnSpan(_grid.ChildCount - 1, 2);
      }

      private const float TitleHeight = 13f;
      private const float LabelHeight = 10f;

      /// <summary>
      /// Children fill the two columns in the order they are added: title and close glyph, then
      /// "Mouse input" over both radio buttons, then the optional diagnostics row.
      /// </summary>
      public CanvasPanel(InputTarget target)
      {
        // Anchored to the lower left corner of the view with an offset of 16 on each axis.
        _grid = new UserInterfaceGrid(2)
        {
          HorizontalAlignment = ControlHorizontalAlignment.Left,
          VerticalAlignment = ControlVerticalAlignment.Bottom,
          Location = new PointF(16f, 16f),
        };
        _grid.BoundToActiveView = true;
        _grid.BackgroundColor = Background;
        _grid.BorderColor = Border;
        _grid.BorderThickness = 1;
        _grid.CornerRadius = 6;
        _grid.RowSpacing = 6d;
        _grid.ColumnSpacing = 10d;
        _grid.RowSeparatorColor = Rule;
        _grid.BackgroundClaimsMouse = true;
        _grid.SetPadding(10d);

        var title = _grid.AddLabel("Grasshopper 2 canvas");
        title.TextColor = Foreground;
        title.TextHeight = TitleHeight;
        _foregroundText.Add(title);

        _close = new UserInterfaceButton { Size = new SizeF(14f, 14f) };
        _close.Tooltip = "Take the canvas out of the viewport";
        _close.SetSvg(CloseSvg);
        _close.Click += CloseClicked;
        _grid.AddChild(_close);
        // Right-aligns column 1, which puts the close glyph at the right edge of the title row.
        _grid.SetColumnContentAlignment(1, ControlHorizontalAlignment.Right, ControlVerticalAlignment.Center);
        _grid.EnableRowSeparatorBelowRow(0, true);

        AddGroupLabel("Mouse input");

        // Starts from the target passed in, which RunCommand takes from the static _target.
        _toGrasshopper = new UserInterfaceRadioButton("Grasshopper")
        {
          Checked = target == InputTarget.Grasshopper,
          TextColor = Foreground,
        };
        _toGrasshopper.Tooltip = "Clicks and drags over the canvas go to Grasshopper 2";
        _toRhino = new UserInterfaceRadioButton("Rhino")
        {
          Checked = target == InputTarget.Rhino,
          TextColor = Foreground,
        };
        _toRhino.Tooltip = "Clicks and drags go to Rhino, as if the canvas were not there";
        _grid.AddChild(_toGrasshopper);
        _grid.AddChild(_toRhino);
        _foregroundText.Add(_toGrasshopper);
        _foregroundText.Add(_toRhino);
        // Both buttons share one handler. It reads only _toGrasshopper and returns when the target
        // is unchanged, so a switch that raises the event on both buttons writes and logs only
        // once.
        _toGrasshopper.CheckedChanged += TargetChanged;
        _toRhino.CheckedChanged += TargetChanged;

        // Without the magenta property this row is never built and _magenta stays null, which
        // Unregister checks for.
        if (_magentaSwitch is not null)
        {
          AddGroupLabel("Diagnostics");
          _magenta = new UserInterfaceCheckBox("Rasterized in magenta")
          {
            Checked = RasterizedInMagenta,
            TextColor = Foreground,
          };
          _magenta.Tooltip = "Draw whatever the Eto handler could not draw natively, in magenta. Unticked, none of it is drawn at all";
          AddWideChild(_magenta);
          _foregroundText.Add(_magenta);
          _magenta.CheckedChanged += MagentaChanged;
        }

        // A static event holds this panel until Unregister removes the handler.
        ThemeSettings.ThemeChanged += ThemeChanged;
      }

      /// <summary>
      /// A false result makes SetInput give up before any input control is added.
      /// </summary>
      public bool Add(RhinoDoc doc) => doc.ViewUserInterface.Add(_grid);
      public bool IsRegistered => _grid.IsRegistered();

      /// <summary>
      /// Detaches every handler the constructor attached, including the static theme event, before
      /// removing the grid from the view.
      /// </summary>
      public void Unregister()
      {
        _toGrasshopper.CheckedChanged -= TargetChanged;
        _toRhino.CheckedChanged -= TargetChanged;
        if (_magenta is not null)
          _magenta.CheckedChanged -= MagentaChanged;
        _close.Click -= CloseClicked;
        ThemeSettings.ThemeChanged -= ThemeChanged;
        _grid.Unregister();
      }

      /// <summary>
      /// Gives an empty rectangle for a null view, so nothing is excluded from the canvas hit test
      /// and ReportInputPanel reports no layout.
      /// </summary>
      public RectangleF Bounds(RhinoView view)
      {
        if (view is null)
          return RectangleF.Empty;
        return _grid.ComputedRectangle(view, true);
      }

      /// <summary>
      /// Only a real change of target is logged and redrawn.
      /// </summary>
      private void TargetChanged(object sender, EventArgs e)
      {
        var wanted = _toGrasshopper.Checked ? InputTarget.Grasshopper : InputTarget.Rhino;
        if (wanted == _target) return;
        _target = wanted;
        RhinoApp.WriteLine(
          "Mouse input over the Grasshopper 2 canvas now goes to {0}.",
          wanted == InputTarget.Grasshopper ? "Grasshopper" : "Rhino");
        Redraw();
      }

      private void MagentaChanged(object sender, EventArgs e)
      {
        // Writes the process-wide switch, then redraws so the change is visible at once.
        RasterizedInMagenta = _magenta.Checked;
        Redraw();
      }

      /// <summary>
      /// Only sets a flag, because Shutdown unregisters this panel and is therefore left to the
      /// next Idle.
      /// </summary>
      private void CloseClicked(object sender, EventArgs e) => RequestClose();
      /// <summary>
      /// Does nothing when there is no active document.
      /// </summary>
      private static void Redraw() => RhinoDoc.ActiveDoc?.Views.Redraw();
    }

    /// <summary>
    /// Draws the canvas in PreDrawObjects on every frame while enabled, so the canvas lies under
    /// the scene's objects.
    /// </summary>
    private sealed class CanvasConduit : DisplayConduit
    {
      /// <summary>
      /// Looked up by name and signature among the non-public statics; null when absent, which
      /// IsAvailable reports.
      /// </summary>
      private static readonly MethodInfo _createEtoGraphics = typeof(EtoExtensions).GetMethod(
        "CreateEtoGraphics",
        BindingFlags.Static | BindingFlags.NonPublic,
        null,
        [typeof(DisplayPipeline)],
        null);

      /// <summary>
      /// The canvas's own paint handler, which takes the sender and the draw args.
      /// </summary>
      private static readonly MethodInfo _drawHandler = typeof(Canvas).GetMethod(
        "DrawHandler",
        BindingFlags.Instance | BindingFlags.NonPublic,
        null,
        [typeof(object), typeof(ControlDrawEventArgs)],
        null);

      /// <summary>
      /// These three paint-state fields are saved before each draw and put back afterwards.
      /// </summary>
      private static readonly FieldInfo _drawingGraphicsField = typeof(FlexControl).GetField("_drawingGraphics", BindingFlags.Instance | BindingFlags.NonPublic);
      private static readonly FieldInfo _drawTime0Field = typeof(FlexControl).GetField("_drawTime0", BindingFlags.Instance | BindingFlags.NonPublic);
      private static readonly FieldInfo _drawTime1Field = typeof(FlexControl).GetField("_drawTime1", BindingFlags.Instance | BindingFlags.NonPublic);

      /// <summary>
      /// Guards against re-entry while the draw handler runs.
      /// </summary>
      private bool _drawing;

      /// <summary>
      /// RunCommand calls this before creating the conduit, so PreDrawObjects can use these members
      /// without null checks. It reports only the first missing member.
      /// </summary>
      public static bool IsAvailable(out string problem)
      {
        if (_createEtoGraphics is null)
        {
          problem = "Could not find the internal Rhino.UI.EtoExtensions.CreateEtoGraphics(DisplayPipeline) method. Has it been renamed or made public?";
          return false;
        }
        if (_drawHandler is null)
        {
          problem = "Could not find the private Canvas.DrawHandler(object, ControlDrawEventArgs) method. Has it been renamed?";
          return false;
        }
        if (_drawingGraphicsField is null || _drawTime0Field is null || _drawTime1Field is null)
        {
          problem = "Could not find the FlexControl paint-state fields (_drawingGraphics, _drawTime0, _drawTime1). Have they been renamed?";
          return false;
        }
        problem = null;
        return true;
      }

      protected override void PreDrawObjects(DrawEventArgs e)
      {
        // The draw handler may re-enter this conduit. Draw only the outermost pass.
        if (_drawing) return;

        // With no editor or canvas the frame is skipped, but the conduit stays enabled and tries
        // again on the next frame.
        var canvas = Editor.Instance?.Canvas;
        if (canvas is null) return;

        _drawing = true;
        try
        {
          // A null result returns early; the outer finally still clears _drawing.
          var graphics = (Eto.Drawing.Graphics)_createEtoGraphics.Invoke(null, new object[] { e.Display });
          if (graphics is null) return;

          // For example, a DpiScale of 1.5 scales by 1.5, so a canvas drawn in device-independent
          // units fills the pixels; Point in the input control divides by the same factor.
          float scale = Scale(e.Display);
          if (Math.Abs(scale - 1f) > 0.0001f) graphics.ScaleTransform(scale, scale);

          // Both the args' Graphics and the created graphics are disposed in the finally below.
          var draw = new ControlDrawEventArgs(canvas, graphics);
          try
          {
            graphics.AntiAlias = true;
            graphics.PixelOffsetMode = (Eto.Drawing.PixelOffsetMode)2;
            graphics.ImageInterpolation = Eto.Drawing.ImageInterpolation.High;

            // Set the paint state the draw handler expects and put the old state back afterwards.
            var time0 = _drawTime0Field.GetValue(canvas);
            var time1 = _drawTime1Field.GetValue(canvas);
            var atDraw = _drawingGraphicsField.GetValue(canvas);
            _drawTime0Field.SetValue(canvas, DateTime.UtcNow);
            _drawTime1Field.SetValue(canvas, DateTime.MaxValue);
            _drawingGraphicsField.SetValue(canvas, draw.Graphics);
            try
            {
              // The canvas is both the target and the sender argument.
              _drawHandler.Invoke(canvas, new object[] { canvas, draw });
            }
            finally
            {
              // Restored in reverse order, and also when the handler throws.
              _drawingGraphicsField.SetValue(canvas, atDraw);
              _drawTime1Field.SetValue(canvas, time1);
              _drawTime0Field.SetValue(canvas, time0);
            }
          }
          finally
          {
            draw.Graphics.Dispose();
            graphics.Dispose();
          }
        }
        catch (TargetInvocationException tie)
        {
          // Disabling the conduit stops a repeated failure from printing on every frame. _conduit
          // stays set, so the next run of the command still goes through Shutdown.
          RhinoApp.WriteLine("TestGH2CanvasInViewport draw failed: " + (tie.InnerException?.Message ?? tie.Message));
          Enabled = false;
        }
        catch (Exception ex)
        {
          RhinoApp.WriteLine("TestGH2CanvasInViewport draw failed: " + ex.Message);
          Enabled = false;
        }
        finally
        {
          // Runs on every path, including the early return for null graphics.
          _drawing = false;
        }
      }

      /// <summary>
      /// A DpiScale of zero or less counts as 1.
      /// </summary>
      private static float Scale(DisplayPipeline display)
        => display.DpiScale > 0f ? display.DpiScale : 1f;
    }

    /// <summary>Forwards the mouse over the canvas to Grasshopper 2's own input handlers.</summary>
    /// <remarks>
    /// While a button is held the control keeps the mouse. After each forwarded event the
    /// view is redrawn, and for a short while afterwards on Idle as well. If a handler
    /// fails, input is taken down on the next Idle.
    /// </remarks>
    private sealed class CanvasInputObject : UserInterfaceControl
    {
      // How long after the last forwarded event the view keeps being redrawn on Idle.
      private static readonly TimeSpan RedrawTail = TimeSpan.FromSeconds(0.75);

      // FlexControl handlers take the Eto event args and return nothing; found by reflection.
      private static readonly MethodInfo _mouseDown = Handler("OnMouseDown");
      private static readonly MethodInfo _mouseMove = Handler("OnMouseMove");
      private static readonly MethodInfo _mouseUp = Handler("OnMouseUp");
      private static readonly MethodInfo _mouseDoubleClick = Handler("OnMouseDoubleClick");

      // Double click and leave are optional: they are only forwarded where this build has them.
      private static readonly MethodInfo _mouseLeave = Handler("OnMouseLeave");
      /// <summary>
      /// Set while a handler runs, so events raised during that call are not forwarded again.
      /// </summary>
      private bool _inDispatch;
      /// <summary>
      /// Set by Fail and read by the next IdleRedraw, which then takes input down.
      /// </summary>
      private bool _failed;

      /// <summary>The button whose press started an interaction, or none.</summary>
      private MouseButtons _capturedButton = MouseButtons.None;
      /// <summary>
      /// The view the last forwarded event came from; IdleRedraw keeps redrawing it for the tail
      /// period.
      /// </summary>
      private RhinoView _lastView;
      /// <summary>
      /// Only restored if this same canvas is still current.
      /// </summary>
      private Canvas _dwellCanvas;
      private TimeSpan _dwellDelay;

      /// <summary>
      /// MinValue keeps the redraw tail inactive until the first event is forwarded.
      /// </summary>
      private DateTime _lastEventUtc = DateTime.MinValue;

      /// <summary>
      /// Its own size is zero; IsMouseOver below decides whether it takes the mouse.
      /// </summary>
      public CanvasInputObject() : base(new Point(0, 0), new Size(0, 0)) { }

      /// <summary>
      /// Finds a non-public instance method taking MouseEventArgs, or null when it is missing.
      /// </summary>
      private static MethodInfo Handler(string name) => typeof(FlexControl).GetMethod(
        name,
        BindingFlags.Instance | BindingFlags.NonPublic,
        null,
        [typeof(MouseEventArgs)],
        null);

      /// <summary>
      /// Only down, move and up are required; double click and leave are checked where they are
      /// used.
      /// </summary>
      public static bool IsAvailable(out string problem)
      {
        if (_mouseDown is null || _mouseMove is null || _mouseUp is null)
        {
          problem = "Input is unavailable: could not find the FlexControl OnMouseDown/OnMouseMove/OnMouseUp(MouseEventArgs) handlers. Have they been renamed or resealed?";
          return false;
        }
        problem = null;
        return true;
      }

      /// <summary>
      /// Looked up again on each use, so a closed editor yields null and events are dropped.
      /// </summary>
      private static Canvas Canvas => Editor.Instance?.Canvas;

      /// <summary>
      /// Called by SetInput only after the control is registered; Detach undoes both steps.
      /// </summary>
      public void Attach()
      {
        SuppressDwell();
        RhinoApp.Idle += IdleRedraw;
      }

      public void Detach()
      {
        RhinoApp.Idle -= IdleRedraw;
        RestoreDwell();
      }

      /// <summary>
      /// Sets the canvas's MouseDwellDelay to zero while input is forwarded, remembering the
      /// old value so that RestoreDwell can put it back on the same canvas.
      /// </summary>
      private void SuppressDwell()
      {
        var canvas = Canvas;
        if (canvas is null) return;
        _dwellCanvas = canvas;
        _dwellDelay = canvas.MouseDwellDelay;
        canvas.MouseDwellDelay = TimeSpan.Zero;
      }

      private void RestoreDwell()
      {
        // If the editor has since given a different canvas, the saved delay is dropped and not
        // applied to it.
        if (_dwellCanvas is not null && ReferenceEquals(_dwellCanvas, Canvas))
          _dwellCanvas.MouseDwellDelay = _dwellDelay;
        _dwellCanvas = null;
      }

      /// <summary>
      /// A held button claims the mouse anywhere, so a drag that leaves the canvas still delivers
      /// its release. Otherwise the mouse is declined while Rhino is the target and over the panel,
      /// so the panel gets its own clicks. Anything else counts only when it lies inside the
      /// canvas.
      /// </summary>
      protected override bool IsMouseOver(MouseState mouse)
      {
        if (_capturedButton != MouseButtons.None)
          return true;

        if (_target != InputTarget.Grasshopper)
          return false;

        var location = Point(mouse);
        var panel = _panel;
        if (panel is not null && panel.Bounds(mouse.View).Contains(mouse.Location))
          return false;

        var canvas = Canvas;
        return canvas is not null && Contains(canvas, location);
      }

      protected override void OnMouseDown(MouseState mouse)
      {
        var canvas = Canvas;
        if (canvas is null || _inDispatch) return;

        var buttons = Translate(mouse.Button);
        // Buttons that Translate does not map are not forwarded and capture nothing.
        if (buttons == MouseButtons.None) return;

        // Recorded before dispatch so that IsMouseOver keeps the mouse for the moves that follow.
        _capturedButton = buttons;
        Dispatch(_mouseDown, canvas, buttons, mouse);
      }

      protected override void OnMouseMove(MouseState mouse)
      {
        var canvas = Canvas;
        if (canvas is null || _inDispatch) return;
        // Passes the captured button, which is None while only hovering.
        Dispatch(_mouseMove, canvas, _capturedButton, mouse);
      }

      protected override void OnMouseUp(MouseState mouse)
      {
        var canvas = Canvas;
        if (canvas is null || _inDispatch) return;

        var buttons = _capturedButton;
        // A release without a captured press is ignored.
        if (buttons == MouseButtons.None) return;
        // Cleared before dispatch so that a failing handler cannot leave the mouse captured.
        _capturedButton = MouseButtons.None;

        Dispatch(_mouseUp, canvas, buttons, mouse);
      }

      protected override void OnMouseDoubleClick(MouseState mouse)
      {
        var canvas = Canvas;
        if (canvas is null || _inDispatch || _mouseDoubleClick is null) return;

        var buttons = Translate(mouse.Button);
        // An unmapped button is sent as Primary rather than dropped.
        if (buttons == MouseButtons.None) buttons = MouseButtons.Primary;

        Dispatch(_mouseDoubleClick, canvas, buttons, mouse);
      }

      protected override void OnMouseLeave(MouseState mouse)
      {
        var canvas = Canvas;
        if (canvas is null || _inDispatch || _mouseLeave is null) return;
        Dispatch(_mouseLeave, canvas, MouseButtons.None, mouse);
      }
      /// <summary>
      /// Maps left, right and middle to Eto's Primary, Alternate and Middle; anything else gives
      /// None.
      /// </summary>
      private static MouseButtons Translate(MouseButton button)
      {
        switch (button)
        {
          case MouseButton.Left: return MouseButtons.Primary;
          case MouseButton.Right: return MouseButtons.Alternate;
          case MouseButton.Middle: return MouseButtons.Middle;
          default: return MouseButtons.None;
        }
      }

      // The mouse location is converted from pixels to the canvas's device-independent units by DpiScale.
      private static PointF Point(MouseState mouse)
      {
        PointF location = mouse.Location;
        var display = mouse.View?.DisplayPipeline;
        float scale = display is not null && display.DpiScale > 0f ? display.DpiScale : 1f;
        // For example, (300, 150) at DpiScale 1.5 becomes (200, 100).
        return new PointF(location.X / scale, location.Y / scale);
      }

      /// <summary>
      /// Half-open test: with a width of 800, x = 799.9 is inside and x = 800 is outside.
      /// </summary>
      private static bool Contains(Canvas canvas, PointF point)
        => point.X >= 0f && point.Y >= 0f
          && point.X < canvas.Width && point.Y < canvas.Height;

      private void Dispatch(MethodInfo handler, Canvas canvas, MouseButtons buttons, MouseState mouse)
      {
        var location = Point(mouse);
        // Keyboard modifiers are read at forwarding time, not taken from the Rhino mouse state.
        var args = new MouseEventArgs(
          buttons,
          Eto.Forms.Keyboard.Modifiers,
          new Eto.Drawing.PointF(location.X, location.Y));

        _inDispatch = true;
        try
        {
          handler.Invoke(canvas, new object[] { args });
        }
        catch (TargetInvocationException tie)
        {
          // Reports the handler's own exception, not the reflection wrapper.
          Fail(tie.InnerException ?? tie);
          return;
        }
        catch (Exception ex)
        {
          Fail(ex);
          return;
        }
        finally
        {
          _inDispatch = false;
        }

        // A failed dispatch returns before this point, so it neither redraws nor extends the tail.
        _lastEventUtc = DateTime.UtcNow;
        // Keeps the previous view when the event carries none.
        _lastView = mouse.View ?? _lastView;
        _lastView?.Redraw();
      }

      /// <summary>
      /// Clearing the capture stops IsMouseOver from claiming the mouse. Removing the control waits
      /// for Idle, not the handler that is still running.
      /// </summary>
      private void Fail(Exception ex)
      {
        RhinoApp.WriteLine("TestGH2CanvasInViewport input failed: " + ex.Message);
        _capturedButton = MouseButtons.None;
        _failed = true;
      }

      /// <summary>
      /// For example, an event 0.5 s ago still redraws and one 0.8 s ago does not. The failure path
      /// removes input through SetInput, whose Detach also unsubscribes this handler, while the
      /// conduit keeps drawing.
      /// </summary>
      private void IdleRedraw(object sender, EventArgs e)
      {
        if (_failed)
        {
          _failed = false;
          var doc = RhinoDoc.ActiveDoc;
          // Uses the active document, not _inputDoc.
          if (doc is not null)
            SetInput(doc, false);
          return;
        }

        if (_lastView is null) return;
        if (DateTime.UtcNow - _lastEventUtc > RedrawTail) return;
        _lastView.Redraw();
      }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // A second run while the canvas is shown turns everything off.
      if (_conduit is not null)
      {
        Shutdown(doc);
        return Result.Success;
      }

      if (!CanvasConduit.IsAvailable(out string problem))
      {
        RhinoApp.WriteLine(problem);
        return Result.Failure;
      }

      var editor = Editor.Instance;
      if (editor is null)
      {
        RhinoApp.WriteLine("The Grasshopper 2 editor is not running, there is no canvas to draw. Run Grasshopper2 first.");
        return Result.Failure;
      }

      // Runs only after both checks have passed.
      TestGH2EtoDisplayGraphicsProbeCommand.ReportLoadedBinaries();

      // The conduit is enabled before input is added. If SetInput gives up, the canvas is still
      // drawn and the panel is absent.
      _conduit = new CanvasConduit { Enabled = true };
      SetInput(doc, true);
      // Unsubscribed again in Shutdown.
      RhinoApp.Idle += OnIdle;
      RhinoApp.WriteLine("The Grasshopper 2 canvas is in the viewport. Everything is on the panel");
      RhinoApp.WriteLine("in the lower left corner, including the close glyph that takes it out again.");
      ReportInputPanel();
      if (_magentaSwitch is null)
        RhinoApp.WriteLine("  Rasterization diagnostic: unavailable, this Rhino.UI has no switch for it.");
      else if (!RasterizedInMagenta)
        RhinoApp.WriteLine("  Rasterized drawing is SKIPPED, so expect a lot of the canvas to be missing.");
      doc.Views.Redraw();
      return Result.Success;
    }

    /// <summary>Takes the canvas and its input out of the viewport again.</summary>
    private static void Shutdown(RhinoDoc doc)
    {
      // Clears the flag so that a pending close does not run a second shutdown.
      RhinoApp.Idle -= OnIdle;
      _closeRequested = false;
      // Does nothing when input was never added.
      SetInput(doc, false);
      if (_conduit is not null)
      {
        _conduit.Enabled = false;
        _conduit = null;
      }
      RhinoApp.WriteLine("The Grasshopper 2 canvas is out of the viewport.");
      // The null check covers OnIdle finding neither an input document nor an active document.
      doc?.Views.Redraw();
    }

    /// <summary>Called from inside the panel's click handler; the actual shutdown waits for Idle.</summary>
    private static void RequestClose()
    {
      _closeRequested = true;
    }

    private static void OnIdle(object sender, EventArgs e)
    {
      if (!_closeRequested) return;
      _closeRequested = false;
      // Falls back to the active document when input was never added.
      Shutdown(_inputDoc ?? RhinoDoc.ActiveDoc);
    }

    /// <summary>Adds or removes the mouse-forwarding control together with its panel.</summary>
    private static void SetInput(RhinoDoc doc, bool wanted)
    {
      // Returns when the state already matches, so repeated calls do nothing.
      if (wanted == (_input is not null)) return;

      if (wanted)
      {
        if (!CanvasInputObject.IsAvailable(out string problem))
        {
          RhinoApp.WriteLine(problem);
          return;
        }
        // The panel is added first; if the input control is refused, the panel is removed again so
        // neither stays.
        var panel = new CanvasPanel(_target);
        if (!panel.Add(doc))
        {
          RhinoApp.WriteLine("The input panel could not be added to this document.");
          return;
        }
        var input = new CanvasInputObject { BoundToActiveView = true };
        if (!doc.ViewUserInterface.Add(input))
        {
          panel.Unregister();
          RhinoApp.WriteLine("The canvas input object could not be added to this document.");
          return;
        }
        // The fields are set only after both additions succeed, so a failed attempt leaves _input
        // null.
        input.Attach();
        _panel = panel;
        _input = input;
        _inputDoc = doc;
      }
      else
      {
        // Detach runs before Unregister so the dwell delay goes back on the canvas.
        _input.Detach();
        _input.Unregister();
        _panel?.Unregister();
        _input = null;
        _panel = null;
        _inputDoc = null;
      }
    }

    private static void ReportInputPanel()
    {
      var panel = _panel;
      // With neither panel nor input nothing is printed; only input without a panel is reported.
      if (panel is null)
      {
        if (_input is not null)
          RhinoApp.WriteLine("  Input panel: MISSING, the input object is running without one.");
        return;
      }
      var view = RhinoDoc.ActiveDoc?.Views.ActiveView;
      // A rectangle under 1 in either dimension is reported as laid out to nothing.
      var bounds = panel.Bounds(view);
      RhinoApp.WriteLine(
        "  Input panel: registered {0}, {1} in {2}.",
        panel.IsRegistered ? "yes" : "NO",
        bounds.Width < 1f || bounds.Height < 1f
          ? "no rectangle - it laid out to nothing"
          : string.Format("{0:F0}x{1:F0} at {2:F0},{3:F0}", bounds.Width, bounds.Height, bounds.X, bounds.Y),
        view is null ? "no active view" : view.ActiveViewport.Name);
    }
  }
}
