/*
 * Provides mouse and keyboard editing of a colour gradient built from grips laid along a
 * horizontal rail. Grips are drawn as markers, hit-tested, selected, dragged, recoloured,
 * inserted, deleted and smoothed. The input gradient stays in OriginalGradient, while each edit
 * assigns a replacement to ModifiedGradient, which raises GradientChanged. Drags, arrow-key nudges
 * and picker recolouring are all computed from the snapshot in _gradientBeforeChange, so repeated
 * events replace earlier changes rather than stacking on them. Hit testing reads the circles
 * stored in _shapes by the last DrawInterface call, so grips must be drawn before they can be
 * found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.ColourPicker;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;
using Grasshopper.UI.Interaction;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Snap;
using Color = Eto.Drawing.Color;
using Colors = Eto.Drawing.Colors;

namespace Grasshopper.Types.Colour
{
  /// <summary>
  /// Responds to input through the AbstractResponsive overrides. It returns Capture on a grip press
  /// so the following moves and the release come here, and Release when the drag ends.
  /// </summary>
  public sealed class GripGradientInteraction : AbstractResponsive
  {
    /// <summary>
    /// Backing field for ModifiedGradient; it is assigned only through the property setter, so
    /// every replacement raises GradientChanged.
    /// </summary>
    private GripGradient _modified;
    /// <summary>
    /// Ids of the selected grips. Selection is kept by grip Id rather than by array index, and each
    /// lookup compares against the Id of a grip in whichever gradient is current.
    /// </summary>
    private readonly HashSet<Guid> _selection = new HashSet<Guid>();

    /// <summary>
    /// Animated scale for the parameter tags over selected grips. DrawGripTag reads it each frame
    /// and draws nothing while it is below 0.001; it starts finished at 0.
    /// </summary>
    private Animated<float> _tags = Animators.Finished(0.0f, Duration.Normal, Motion.EaseInOutDelayed);

    public GripGradientInteraction(GripGradient gradient)
    {
      // A null gradient is rejected here because many members read ModifiedGradient without
      // checking it.
      if (gradient == null) throw new ArgumentNullException("gradient");

      OriginalGradient = gradient;
      ModifiedGradient = gradient;
      // Both hit-test arrays start sized to the grip count and filled with unset values, so
      // NearestGrip and window selection find nothing until DrawInterface lays out the grips.
      _points = new PointF[ModifiedGradient.GripCount];
      _shapes = new CircleF[ModifiedGradient.GripCount];
      _points.SetAll(new PointF(float.NaN, float.NaN));
      _shapes.SetAll(CircleF.Unset);
    }

    /// <summary>
    /// The gradient passed in; edits never replace it, so it remains available as the unedited
    /// state.
    /// </summary>
    public GripGradient OriginalGradient { get; }

    public GripGradient ModifiedGradient
    {
      get => _modified;

      private set
      {
        // Reference comparison: assigning the same instance raises no event, while any new
        // instance raises GradientChanged even if it holds identical grips.
        if (ReferenceEquals(_modified, value)) return;

        _modified = value;
        GradientChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Raised when ModifiedGradient is replaced, and also explicitly after selection and
    /// smoothing-state changes, so it fires for display-only changes as well as edits.
    /// </summary>
    public event EventHandler<EventArgs> GradientChanged;

    #region UCE Responses

    /// <summary>
    /// Drag state: None at rest, DragPotential after a primary press on a grip, and Drag from the
    /// first move that follows.
    /// </summary>
    private Mode _mode = Mode.None;
    /// <summary>
    /// Snapshot of the gradient taken at the start of a drag, nudge sequence or picker session.
    /// Moves and recolours are recomputed from it, and while it is set DrawGripAnchors marks the
    /// old positions of moved grips.
    /// </summary>
    private GripGradient _gradientBeforeChange = null;
    /// <summary>
    /// Screen location of the mouse press; drag offsets are measured from this point in pixels.
    /// </summary>
    private PointF _drag;

    /// <summary>
    /// A primary press looks for a grip within 10 pixels. In Promote mode, an empty spot clears the
    /// selection and lets the event pass on, while a grip becomes the sole selection and the mouse
    /// is captured for a possible drag. The other selection modes only edit the selection and never
    /// start a drag.
    /// </summary>
    public override Response RespondToMouseDown(MouseEventArgs e)
    {
      // Each press begins by discarding any earlier drag state and snapshot.
      _mode = Mode.None;
      _gradientBeforeChange = null;
      _drag = e.Location;

      if (e.Buttons == MouseButtons.Primary)
      {
        Guid id = NearestGrip(e.Location, 10.0f);
        SelectionMode selectionMode = e.SelectionMode();

        if (selectionMode == SelectionMode.Promote)
        {
          if (id == Guid.Empty)
          {
            DeselectAll();
            UpdateButtons();
            // Raised even though the gradient is unchanged, so listeners refresh for the cleared
            // selection.
            GradientChanged?.Invoke(this, EventArgs.Empty);

            return Response.Ignored;
          }
          else
          {
            SelectGrip(id, SelectionMode.Promote);
            UpdateButtons();

            // MoveSelectedGrips offsets from the snapshot taken here for the whole drag.
            _mode = Mode.DragPotential;
            _tags += 1.0f;
            _gradientBeforeChange = ModifiedGradient;

            return Response.Capture;
          }
        }
        else
        {
          // Include, Exclude and Inverse presses count as handled only when the selection actually
          // changed.
          if (SelectGrip(id, selectionMode))
          {
            UpdateButtons();
            return Response.Handled;
          }
        }
      }

      return Response.Ignored;
    }

    /// <summary>
    /// The offset is the total horizontal travel since the press, converted to parameter units.
    /// Example: with Bounds.Width 200 and a domain of 0 to 1, a mouse 50 px right of the press
    /// gives 50 / 200 = 0.25 of the width, which is a parameter shift of 0.25.
    /// </summary>
    public override Response RespondToMouseMove(MouseEventArgs e)
    {
      if (_mode == Mode.DragPotential) _mode = Mode.Drag;

      if (_mode == Mode.Drag)
      {
        // If the primary button is no longer held, the drag is dropped and capture released. The
        // grips stay where the last move placed them.
        if (e.Buttons != MouseButtons.Primary)
        {
          _mode = Mode.None;
          _gradientBeforeChange = null;
          return Response.Release;
        }

        var delta = e.Location.X - _drag.X;
        var proportion = delta / Bounds.Width;
        var drag = proportion * (Parameter1 - Parameter0);

        // Snapping is requested for mouse drags and applies only when SnapSpace is set.
        MoveSelectedGrips(drag, true);
        return Response.Handled;
      }

      return Response.Ignored;
    }

    /// <summary>
    /// Ends a drag, or a press that never moved. Clearing the snapshot hides the anchor markers and
    /// makes the next arrow key take a fresh snapshot with a zero offset.
    /// </summary>
    public override Response RespondToMouseUp(MouseEventArgs e)
    {
      if (_mode == Mode.None) return Response.Ignored;

      _mode = Mode.None;

      _tags += 0.0f;

      _keyShift = 0.0;
      _gradientBeforeChange = null;

      return Response.Release;
    }

    /// <summary>
    /// Within 5 pixels of a grip, a double click selects it and opens the colour picker on its
    /// average colour. Elsewhere it appends a new grip at the clicked parameter, coloured with the
    /// colour the gradient currently shows there.
    /// </summary>
    public override Response RespondToMouseDoubleClick(MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        Guid id = NearestGrip(e.Location, 5.0f);
        if (id == Guid.Empty)
        {
          double parameter = PointToParameter(e.Location);
          Color colour = ModifiedGradient.ColourAt(parameter);
          var newGrip = new GradientGrip(parameter, colour);

          GradientGrip[] grips = ModifiedGradient.ToGripArray();
          grips = grips.Insert(grips.Length, newGrip);
          ModifiedGradient = new GripGradient(ModifiedGradient.Progression, ModifiedGradient.Space, grips);
        }
        else
        {
          SelectGrip(id, e.SelectionMode());
          var gradient = ModifiedGradient;
          // The grip is looked up by Id; if that gives null, the picker is not opened.
          var grip = gradient?[id];

          if (grip == null) return Response.Handled;

          // The picker callback recolours from this snapshot, so each picker change replaces the
          // previous one instead of stacking.
          _gradientBeforeChange = gradient;
          ColourPickerControl.Show(grip.Average, layout: PickerLayout.Maximum, handler: ColourChanged);
        }
        return Response.Handled;
      }

      return Response.Ignored;
    }

    /// <summary>
    /// Called by the colour picker when its colour changes; it applies the picker's current colour
    /// to each selected grip of the snapshot. It does nothing once a later press, key or smoothing
    /// start has cleared the snapshot.
    /// </summary>
    private void ColourChanged(ColourPicker picker)
    {
      var gradient = _gradientBeforeChange;
      if (gradient == null) return;

      var grips = gradient.ToGripArray();
      for (int i = 0; i < grips.Length; i++)
      {
        if (_selection.Contains(grips[i].Id)) grips[i] = grips[i].WithColour(picker.CurrentColour);
      }

      ModifiedGradient = new GripGradient(_gradientBeforeChange.Progression, _gradientBeforeChange.Space, grips);
      GradientChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Tests each drawn grip circle against the selection box. A crossing window takes any grip the
    /// box touches, and a normal window takes only grips wholly inside it. Promote clears the
    /// selection first, so it acts like Include on an empty set. Grips that were not drawn in the
    /// last frame have unset shapes and are skipped.
    /// </summary>
    public override Response RespondToWindowSelect(WindowSelectionEventArgs e)
    {
      var mode = e.SelectionMode();
      if (mode == SelectionMode.Promote) DeselectAll();

      var window = e.Window.Box;
      for (int i = 0; i < _shapes.Length; i++)
      {
        if (_shapes[i].IsUnset) continue;

        bool crosses;
        if (e.Window.IsCrossing) crosses = CircleF.Relation(_shapes[i], window) != ShapeRelation.Disjoint;
        else crosses = CircleF.Relation(_shapes[i], window) == ShapeRelation.AInsideB;

        if (!crosses) continue;

        // _shapes indices follow the grip order of the gradient they were laid out from, so index
        // i maps back to a grip Id here.
        var id = ModifiedGradient[i].Id;

        switch (mode)
        {
          case SelectionMode.Promote:
          case SelectionMode.Include:
            _selection.Add(id);
            break;
          case SelectionMode.Exclude:
            _selection.Remove(id);
            break;
          case SelectionMode.Inverse:
            if (_selection.Contains(id)) _selection.Remove(id);
            else _selection.Add(id);
            break;
        }
      }

      UpdateButtons();

      return Response.Handled;
    }

    /// <summary>
    /// Delete or Backspace removes each selected grip, G switches to Gaussian progression, and Left
    /// or Right nudge the selected grips by 0.01 parameter units per press.
    /// </summary>
    public override Response RespondToKeyDown(KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Keys.Delete:
        case Keys.Backspace:
          var grips = new List<GradientGrip>();
          for (int i = 0; i < ModifiedGradient.GripCount; i++)
          {
            if (!_selection.Contains(ModifiedGradient[i].Id)) grips.Add(ModifiedGradient[i]);
          }
          _selection.Clear();
          _gradientBeforeChange = null;

          // Deleting never leaves the gradient empty: removing every grip leaves one grey grip at
          // the domain midpoint, for example 0.5 for a domain from 0 to 1.
          if (grips.Count == 0) grips.Add(new GradientGrip(0.5 * ModifiedGradient.Domain.Item1 + 0.5 * ModifiedGradient.Domain.Item2, Colors.Gray));

          ModifiedGradient = new GripGradient(ModifiedGradient.Progression, ModifiedGradient.Space, grips.ToArray());
          GradientChanged?.Invoke(this, EventArgs.Empty);
          return Response.Handled;
        #region Interpolation
        case Keys.G:
          _gradientBeforeChange = null;
          ModifiedGradient = ModifiedGradient.WithInterpolation(Progression.Gaussian);
          GradientChanged?.Invoke(this, EventArgs.Empty);
          return Response.Handled;
        #endregion
        case Keys.Left:
          // The first arrow press of a sequence takes the snapshot and zeroes the offset. Later
          // presses grow _keyShift, so three Right presses place the grips 0.03 from their
          // snapshot positions. Key nudges are not snapped.
          if (_gradientBeforeChange == null) { _gradientBeforeChange = ModifiedGradient; _keyShift = 0.0; }
          _keyShift -= 0.01;
          MoveSelectedGrips(_keyShift, false);
          return Response.Handled;
        case Keys.Right:
          if (_gradientBeforeChange == null) { _gradientBeforeChange = ModifiedGradient; _keyShift = 0.0; }
          _keyShift += 0.01;
          MoveSelectedGrips(_keyShift, false);
          return Response.Handled;
      }

      return Response.Ignored;
    }

    /// <summary>
    /// Rebuilds the gradient from the snapshot, moving each selected grip by dx and, when snap is
    /// true and a SnapSpace exists, snapping it. Requires _gradientBeforeChange to be set. dx is
    /// the total offset from the snapshot, not a single step.
    /// </summary>
    private void MoveSelectedGrips(double dx, bool snap)
    {
      var grips = _gradientBeforeChange.ToGripArray();
      var space = snap ? SnapSpace : null;

      for (int i = 0; i < grips.Length; i++)
      {
        var grip = grips[i];
        if (!_selection.Contains(grip.Id)) continue;

        double parameter = grip.Parameter + dx;
        
        // Snap overwrites parameter with the snapped value; the other outputs are discarded.
        if (space != null) space.Snap(parameter, 0.0, out parameter, out _, out _);

        grips[i] = grip.WithParameter(parameter);
      }

      ModifiedGradient = new GripGradient(_gradientBeforeChange.Progression, _gradientBeforeChange.Space, grips);
    }

    #endregion

    #region Floating button icons
    /// <summary>
    /// Draws a 48-unit icon made of a faint grid every 8 units, two dots at (12,36) and (36,12),
    /// and several ranked curve groups between them. The callers pass the current Progression cast
    /// to int to ShowOnly, which ties these rank numbers to Progression values.
    /// </summary>
    private static VectorIcon CreateInterpolationIcon()
    {
      var builder = new Builder(48);
      using (builder.WithEdge(new Color(1.0f, 1.0f, 1.0f, 0.2f), 1.0f))
      {
        for (int i = 8; i < 48; i += 8)
        {
          builder.Line(0.0, i, 48.0, i);
          builder.Line(i, 0.0, i, 48.0);
        }
      }
      using (builder.WithFill(Colors.White))
      {
        builder.Circle(12.0, 36.0, 3.0);
        builder.Circle(36.0, 12.0, 3.0);
      }

      using (builder.WithEdge(Colors.White, 2.0f))
      {
        using (builder.WithRank(2)) builder.Polyline(12.0, 36.0, 36.0, 36.0, 36.0, 12.0);
        using (builder.WithRank(1)) builder.Polyline(new PointF(12.0f, 36.0f), new PointF(24.0f, 36.0f), new PointF(24.0f, 12.0f), new PointF(36.0f, 12.0f));
        using (builder.WithRank(10)) builder.Line(12.0, 36.0, 36.0, 12.0);

        using (builder.WithRank(11))
        {
          var co = new PointF(28.8f, 36.0f);
          var ci = new PointF(19.2f, 12.0f);

          builder.Bezier(new PointF(12.0f, 36.0f), co, ci, new PointF(36.0f, 12.0f));
        }

        using (builder.WithRank(20))
        {
          var co = new PointF(36.0f, 48.0f);
          var ci = new PointF(20.0f, 18.0f);

          builder.Bezier(new PointF(12.0f, 36.0f), co, ci, new PointF(36.0f, 12.0f));
        }

        using (builder.WithRank(21))
        {
          var co = new PointF(36.0f, 48.0f);
          var ci = new PointF(20.0f, 18.0f);

          builder.Bezier(new PointF(12.0f, 36.0f), co, ci, new PointF(36.0f, 12.0f));
          builder.Arc(new ArcF(16.0f, 16.0f, 8.0f, 0.0f, 270.0f));
          builder.Polyline(new PointF(26.0f, 16.0f), new PointF(24.0f, 10.0f), new PointF(22.0f, 16.0f), new PointF(26.0f, 16.0f));
        }

        using (builder.WithRank(30))
        {
          builder.Bezier(new BezierF(12.0f, 12.0f, 7.0f, 12.0f, 5.0f, 22.0f, 0.0f, 29.0f));
          builder.Bezier(new BezierF(12.0f, 12.0f, 20.0f, 12.0f, 20.0f, 36.0f, 36.0f, 36.0f));

          builder.Bezier(new BezierF(36.0f, 12.0f, 28.0f, 12.0f, 28.0f, 36.0f, 12.0f, 36.0f));
          builder.Bezier(new BezierF(36.0f, 12.0f, 41.0f, 12.0f, 43.0f, 22.0f, 48.0f, 29.0f));

          builder.Line(12.0f, 36.0f, 0.0f, 36.0f);
          builder.Line(36.0f, 36.0f, 48.0f, 36.0f);
        }
      }

      return new VectorIcon(builder);
    }
    /// <summary>
    /// Length in seconds of one smoothing run. It is used both for the strength animation and for
    /// the countdown icon.
    /// </summary>
    private const int SmoothDuration = 10;

    /// <summary>
    /// Maps a colour space to its standard icon, padded by 4. A space not listed in the switch
    /// passes a null icon to PaddedIcon.
    /// </summary>
    private static IIcon CreateColourSpaceIcon(Space space)
    {
      IIcon DefaultIcon()
      {
        switch (space)
        {
          case Space.Rgb: return StandardIcons.ColourModelRgb();
          case Space.RgbLinear: return StandardIcons.ColourModelRgbLinear();
          case Space.Cmy: return StandardIcons.ColourModelCmy();
          case Space.Hsv: return StandardIcons.ColourModelHsv();
          case Space.Hsl: return StandardIcons.ColourModelHsl();
          case Space.Hsp: return StandardIcons.ColourModelHsp();
          case Space.Xyz: return StandardIcons.ColourModelXyz();
          case Space.Lab: return StandardIcons.ColourModelLab();
          case Space.Yxy: return StandardIcons.ColourModelYxy();
          default: return null;
        }
      }
      return StandardIcons.PaddedIcon(DefaultIcon(), 4);
    }

    /// <summary>
    /// The Smooth button's resting icon, restored when a run finishes or the button is released.
    /// </summary>
    private static VectorIcon CreateStaticSmoothIcon()
    {
      var builder = new Builder(48);
      using (builder.WithEdge(Colors.White, 2.0f))
      {
        builder.Circle(26, 26, 3);
        builder.Line(33 , 26, 35, 26);
        builder.Line(26, 33, 26, 37);
        builder.Line(22, 22, 12.5, 12.5);
        builder.Polyline(35, 28, 41, 26, 35, 24);
        builder.Polyline(24, 37, 26, 43, 28, 37);
        builder.Polyline(14, 11, 8, 8, 11, 14);
      }
      return new VectorIcon(builder);
    }

    /// <summary>
    /// Adds three top-right buttons. Interpolation and Colour Space open menus on a left click,
    /// while Smooth uses separate down and up handlers so it acts only while held. UpdateButtons
    /// then hides Smooth unless grips are selected.
    /// </summary>
    public void CreateFloatingButtons(IFlexControl control)
    {
      var interpolateIcon = CreateInterpolationIcon();
      interpolateIcon.ShowOnly((int) ModifiedGradient.Progression);
      var interpolationButton = control.FloatingButtons.Add(FloatingPosition.TopRight, "Interpolation", "Select the colour interpolation scheme.", icon: interpolateIcon, leftMouse: InterpolationButtonHandler);

      var spaceIcon = CreateColourSpaceIcon(ModifiedGradient.Space);
      var colourSpaceButton = control.FloatingButtons.Add(FloatingPosition.TopRight, "Colour Space", "Select the colour space this gradient exists in.", icon: spaceIcon, leftMouse: ColourSpaceButtonHandler);

      var smoothIcon = CreateStaticSmoothIcon();
      var smoothButton = control.FloatingButtons.Add(FloatingPosition.TopRight, "Smooth", "Smooth selected grips by holding this button.",
                                                     icon: smoothIcon, leftDown: StartSmoothCallback, leftUp: EndSmoothCallback);

      UpdateButtons();
    }

    /// <summary>
    /// Closes the buttons by the same names that creation and the menu handlers use to find them.
    /// </summary>
    public void RemoveFloatingButtons(IFlexControl control)
    {
      control.FloatingButtons.Close("Interpolation");
      control.FloatingButtons.Close("Colour Space");
      control.FloatingButtons.Close("Smooth");
    }

    /// <summary>
    /// Builds a check menu with one entry per progression and ticks the current one. Each entry
    /// carries its Progression as the command parameter that InterpolationMenuHandler reads.
    /// </summary>
    private Response InterpolationButtonHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      string nameImmediate = "Immediate";
      string nameNearest = "Nearest";
      string nameLinear = "Linear";
      string nameSmooth = "Smooth";
      string nameCubic = "Cubic";
      string nameCyclic = "Cyclic";
      string nameGaussian = "Gaussian";

      string descImmediate = "Colour depends solely on the first grip to the left.";
      string descNearest = "Colour depends solely on the nearest grip in either direction.";
      string descLinear = "Colour is a linear interpolation of both adjacent grips.";
      string descSmooth = "Colour is a smooth interpolation of both adjacent grips.";
      string descCubic = "Colour is a cubic polynomial through all grips.";
      string descCyclic = "Colour is a repeating cubic polynomial through all grips.";
      string descGaussian = "Colour is a gaussian weighted average of all grips.";

      var cmdImmediate = (Command)Cmd.CreateCheck(nameImmediate, descImmediate, ModifiedGradient.Progression == Progression.Immediate, InterpolationMenuHandler, Progression.Immediate);
      var cmdNearest = (Command)Cmd.CreateCheck(nameNearest, descNearest, ModifiedGradient.Progression == Progression.Nearest, InterpolationMenuHandler, Progression.Nearest);
      var cmdLinear = (Command)Cmd.CreateCheck(nameLinear, descLinear, ModifiedGradient.Progression == Progression.Linear, InterpolationMenuHandler, Progression.Linear);
      var cmdSmooth = (Command)Cmd.CreateCheck(nameSmooth, descSmooth, ModifiedGradient.Progression == Progression.Smooth, InterpolationMenuHandler, Progression.Smooth);
      var cmdCubic = (Command)Cmd.CreateCheck(nameCubic, descCubic, ModifiedGradient.Progression == Progression.Cubic, InterpolationMenuHandler, Progression.Cubic);
      var cmdCyclic = (Command)Cmd.CreateCheck(nameCyclic, descCyclic, ModifiedGradient.Progression == Progression.Cyclic, InterpolationMenuHandler, Progression.Cyclic);
      var cmdGaussian = (Command)Cmd.CreateCheck(nameGaussian, descGaussian, ModifiedGradient.Progression == Progression.Gaussian, InterpolationMenuHandler, Progression.Gaussian);
      
      var m = new ContextMenu()
      {
        Items =
        {
          { cmdImmediate },
          { cmdNearest },
          { cmdLinear },
          { cmdSmooth },
          { cmdCubic },
          { cmdCyclic },
          { cmdGaussian },
        }
      };

      m.Show(floatingButton.Control as Control);
      return Response.Handled;
    }

    /// <summary>
    /// Applies the chosen progression and refreshes the interpolation icon. The event is also
    /// raised explicitly after the icon update.
    /// </summary>
    private void InterpolationMenuHandler(object sender, EventArgs e)
    {
      var cmd = sender as Command;
      if (cmd?.CommandParameter is Progression)
      {
        var p = (Progression) cmd.CommandParameter;

        ModifiedGradient = ModifiedGradient.WithInterpolation(p);
        
        var btn = Control?.FloatingButtons.FindByName("Interpolation");
        if (btn != null &&
            btn.Icon is VectorIcon icon)
          icon.ShowOnly((int) ModifiedGradient.Progression);

        GradientChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Follows the same pattern as the interpolation menu, with each entry carrying its Space value
    /// for ColourSpaceMenuHandler.
    /// </summary>
    private Response ColourSpaceButtonHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      string nameRgb = "RGB (standard)";
      string nameRgbLinear = "RGB (linear)";
      string nameHsv = "HSV";
      string nameHsl = "HSL";
      string nameHsp = "H*SP";
      string nameXyz = "XYZ";
      string nameLab = "L*A*B*";
      string nameYxy = "Chromaticity";

      string descRgb = "Standard red-green-blue space with gamma correction.";
      string descRgbLinear = "Linear red-green-blue space without gamma correction.";
      string descHsv = "Hue-saturation-value space.";
      string descHsl = "Hue-saturation-lightness space.";
      string descHsp = "Hue-saturation-luminance space with adjusted hue angle.";
      string descXyz = "CIE 1931 XYZ space based on imaginary primaries.";
      string descLab = "CIE 1976 L*A*B* space based on red-green and blue-yellow opponents.";
      string descYxy = "CIE chromaticity space based on the Yxy space.";

      var cmdRgb = (Command)Cmd.CreateCheck(nameRgb, descRgb, ModifiedGradient.Space == Space.Rgb, ColourSpaceMenuHandler, Space.Rgb);
      var cmdRgbLinear = (Command)Cmd.CreateCheck(nameRgbLinear, descRgbLinear, ModifiedGradient.Space == Space.RgbLinear, ColourSpaceMenuHandler, Space.RgbLinear);
      var cmdHsv = (Command)Cmd.CreateCheck(nameHsv, descHsv, ModifiedGradient.Space == Space.Hsv, ColourSpaceMenuHandler, Space.Hsv);
      var cmdHsl = (Command)Cmd.CreateCheck(nameHsl, descHsl, ModifiedGradient.Space == Space.Hsl, ColourSpaceMenuHandler, Space.Hsl);
      var cmdHsp = (Command)Cmd.CreateCheck(nameHsp, descHsp, ModifiedGradient.Space == Space.Hsp, ColourSpaceMenuHandler, Space.Hsp);
      var cmdXyz = (Command)Cmd.CreateCheck(nameXyz, descXyz, ModifiedGradient.Space == Space.Xyz, ColourSpaceMenuHandler, Space.Xyz);
      var cmdLab = (Command)Cmd.CreateCheck(nameLab, descLab, ModifiedGradient.Space == Space.Lab, ColourSpaceMenuHandler, Space.Lab);
      var cmdYxy = (Command)Cmd.CreateCheck(nameYxy, descYxy, ModifiedGradient.Space == Space.Yxy, ColourSpaceMenuHandler, Space.Yxy);

      var m = new ContextMenu()
      {
        Items =
        {
          { cmdRgb },
          { cmdRgbLinear },
          { cmdHsv },
          { cmdHsl },
          { cmdHsp },
          { cmdXyz },
          { cmdLab },
          { cmdYxy }
        }
      };

      m.Show(floatingButton.Control as Control);
      return Response.Handled;
    }

    /// <summary>
    /// Replaces the gradient with one in the chosen space and swaps the button icon for that
    /// space's icon.
    /// </summary>
    private void ColourSpaceMenuHandler(object sender, EventArgs e)
    {
      if (((sender as Command)?.CommandParameter is Space))
      {
        var space = (Space) ((Command) sender).CommandParameter;

        ModifiedGradient = ModifiedGradient.WithSpace(space);

        var btn = Control?.FloatingButtons.FindByName("Colour Space");
        if (btn != null) btn.Icon = CreateColourSpaceIcon(space);

        GradientChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Pressing Smooth clears the snapshot, so anchor markers disappear and the next arrow key
    /// starts afresh. It then starts a strength animation rising from 0.01 to 0.99 over
    /// SmoothDuration seconds, which DrawGradient advances and applies each frame.
    /// </summary>
    private Response StartSmoothCallback(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      _gradientBeforeChange = null;
      _smooth = Animated<double>.CreateUnfinished(0.01, 0.99, new TimeSpan(0, 0, SmoothDuration), Motion.EaseInOut, Interpolators.Interpolate);
      floatingButton.Icon = StandardIcons.AnimatedCountDown((Kel)Colors.White, new TimeSpan(0, 0, SmoothDuration));

      GradientChanged?.Invoke(this, EventArgs.Empty);
      return Response.Capture;
    }

    /// <summary>
    /// Releasing the button stops smoothing wherever the grips have reached and restores the static
    /// icon.
    /// </summary>
    private Response EndSmoothCallback(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      _smooth = null;
      floatingButton.Icon = CreateStaticSmoothIcon();

      GradientChanged?.Invoke(this, EventArgs.Empty);
      return Response.Release;
    }

    /// <summary>
    /// The Smooth button is visible only while at least one grip is selected.
    /// </summary>
    private void UpdateButtons()
    {
      if (_selection.Count > 0)
        Control?.FloatingButtons.Show("Smooth");
      else
        Control?.FloatingButtons.Hide("Smooth");
    }

    /// <summary>
    /// Pulls each selected interior grip toward the midpoint of its array neighbours, blended by
    /// strength. Example: with neighbours at 0.2 and 0.6, a grip at 0.5 and strength 0.25, the
    /// midpoint is 0.4 and the result is 0.25 × 0.4 + 0.75 × 0.5 = 0.475. The first and last grips
    /// never move. Because the array is updated in place, a grip sees the already moved value of
    /// its left neighbour, and each frame's step builds on the previous one.
    /// </summary>
    private void PerformSmoothStep(double strength)
    {
      var gradient = ModifiedGradient;
      if (gradient == null) return;

      if (_selection.Count == 0) return;

      var grips = gradient.ToGripArray();
      for (int i = 1; i < grips.Length - 1; i++)
      {
        if (_selection.Contains(grips[i].Id))
        {
          double a = grips[i - 1].Parameter;
          double b = grips[i + 1].Parameter;
          double n = 0.5 * a + 0.5 * b;

          n = strength * n + (1.0 - strength) * grips[i].Parameter;

          grips[i] = grips[i].WithParameter(n);
        }
      }

      ModifiedGradient = new GripGradient(gradient.Progression, gradient.Space, grips);
    }

    #endregion

      #region Interaction

    public bool SnapToGrid { get; set; }

    /// <summary>
    /// Snap target for mouse drags; null disables snapping.
    /// </summary>
    public SnapSpace SnapSpace { get; set; }

    /// <summary>
    /// Screen positions and hit circles per grip index, rebuilt on each DrawInterface call. A
    /// circle stays unset for a grip outside the drawn range.
    /// </summary>
    private PointF[] _points;
    private CircleF[] _shapes;
    /// <summary>
    /// Accumulated arrow-key offset from the snapshot.
    /// </summary>
    private double _keyShift;
    /// <summary>
    /// The running smoothing animation, or null when no run is in progress.
    /// </summary>
    private Animated<double> _smooth;

    /// <summary>
    /// Finds a grip under or near the point using the circles from the last draw. Selected grips
    /// are searched first, then unselected ones, each from the last index down, and a point inside
    /// a circle returns that grip at once. Otherwise the closest disc within radius wins. Because
    /// distance carries over between passes, an unselected grip wins only if it is strictly closer.
    /// Returns Guid.Empty when nothing qualifies.
    /// </summary>
    private Guid NearestGrip(PointF point, float radius)
    {
      if (_shapes.Length == 0) return Guid.Empty;

      float distance = float.MaxValue;
      var best = Guid.Empty;

      if (_selection.Count > 0)
      {
        for (int i = _shapes.Length - 1; i >= 0; i--)
        {
          var grip = ModifiedGradient[i];
          if (_shapes[i].IsUnset || !_selection.Contains(grip.Id)) continue;

          if (_shapes[i].Contains(point)) return grip.Id;

          float newDistance = _shapes[i].DistanceToDisc(point);
          if (newDistance <= radius && newDistance < distance)
          {
            distance = newDistance;
            best = grip.Id;
          }
        }
      }

      // The second pass is skipped when every grip is selected.
      if (_selection.Count < ModifiedGradient.GripCount)
      {
        for (int i = _shapes.Length - 1; i >= 0; i--)
        {
          var grip = ModifiedGradient[i];
          if (_shapes[i].IsUnset || _selection.Contains(grip.Id)) continue;

          if (_shapes[i].Contains(point)) return grip.Id;

          float newDistance = _shapes[i].DistanceToDisc(point);
          if (newDistance <= radius && newDistance < distance)
          {
            distance = newDistance;
            best = grip.Id;
          }
        }
      }

      return best;
    }

    // returns true if selection has changed
    private bool SelectGrip(Guid id, SelectionMode mode)
    {
      // An empty id matters only for Promote, where it clears the selection. Other modes leave the
      // selection alone and report no change.
      if (id == Guid.Empty) return mode == SelectionMode.Promote && DeselectAll();

      switch (mode)
      {
        case SelectionMode.Include: return _selection.Add(id);
        case SelectionMode.Exclude: return _selection.Remove(id);
        // Inverse always reports a change, since it either adds or removes the id.
        case SelectionMode.Inverse:
          if (_selection.Contains(id)) _selection.Remove(id); else _selection.Add(id);
          return true;
        case SelectionMode.Promote:
          // Promoting an already selected grip keeps the whole selection, so a multi-selection can
          // be dragged by any of its members.
          if (_selection.Contains(id)) return false;

          _selection.Clear();
          _selection.Add(id);
          return true;
        default: return false;
      }
    }

    // returns true if selection has changed
    private bool DeselectAll()
    {
      if (_selection.Count == 0) return false;

      _selection.Clear();
      return true;
    }
    #endregion

    #region Domain/bounds

    /// <summary>
    /// Parameter range shown across Bounds: Parameter0 maps to the left edge and Parameter1 to the
    /// right.
    /// </summary>
    public double Parameter0 { get; set; }
    public double Parameter1 { get; set; }
    public RectangleF Bounds { get; set; }

    /// <summary>
    /// Linear map from a parameter to a point on the rail's vertical middle. Example: with a domain
    /// of 0 to 2, Bounds.X 100 and width 200, parameter 0.5 gives t = 0.25 and x = 150.
    /// </summary>
    private PointF ParameterToPoint(double parameter)
    {
      parameter = (parameter - Parameter0) / (Parameter1 - Parameter0);

      return Bounds.PointAt((float) parameter, 0.5f);
    }

    /// <summary>
    /// Inverse of ParameterToPoint, using X only: with the same numbers, x = 150 gives t = 0.25 and
    /// parameter 0.5.
    /// </summary>
    private double PointToParameter(PointF point)
    {
      float t = (point.X - Bounds.X) / Bounds.Width;

      return Parameter0 + t * (Parameter1 - Parameter0);
    }

    #endregion

    #region Draw
    /// <summary>
    /// Draws the dashed rail, then lays out grip positions and draws the grips clipped to Bounds. A
    /// domain narrower than 1e-64, including a reversed one, throws. Bounds under one pixel in
    /// either direction draw nothing and leave the previous hit shapes in place.
    /// </summary>
    public void DrawInterface(Context context)
    {
      if (Parameter1 - Parameter0 < 1e-64) throw new InvalidOperationException("Gradient UI is squished into too small a parameter domain.");
      if (Bounds.Width < 1.0f || Bounds.Height < 1.0f) return;

      DrawRail(context);

      var gradient = ModifiedGradient;
      if (gradient != null)
      {
        context.Graphics.SetClip(Bounds);

        // Layout must run before drawing, because the draw methods fill _shapes, which hit testing
        // later reads.
        SetupGripPoints(gradient);
        DrawAllGrips(context, gradient);

        context.Graphics.ResetClip();
      }
    }

    private void DrawRail(Context context)
    {
      var ptl = new PointF(Bounds.Left, Bounds.MiddleY);
      var ptr = new PointF(Bounds.Right, ptl.Y);

      // A dashed black line at 30% opacity through the middle of Bounds.
      var pen = new Pen(new Color(Colors.Black, 0.3f), 1.0f);
      pen.SetDash(2.0f, 2.0f);
      context.Graphics.DrawLine(pen, ptl, ptr);

      pen.Dispose();
    }

    private void SetupGripPoints(GripGradient gradient)
    {
      _points = new PointF[gradient.GripCount];
      _shapes = new CircleF[gradient.GripCount];
      _points.SetAll(new PointF(float.NaN, float.NaN));
      _shapes.SetAll(CircleF.Unset);

      for (int i = 0; i < gradient.GripCount; i++)
      {
        _points[i] = ParameterToPoint(gradient[i].Parameter);
      }
    }

    /// <summary>
    /// A 10-pixel margin beyond each side of Bounds lets grips near the edges still be laid out and
    /// hit-tested. Selected grips are drawn after unselected ones so they sit on top, and anchors
    /// are drawn last.
    /// </summary>
    private void DrawAllGrips(Context context, GripGradient gradient)
    {
      float x0 = Bounds.Left - 10.0f;
      float x1 = Bounds.Right + 10.0f;

      DrawUnselectedGrips(context, gradient, x0, x1);
      DrawSelectedGrips(context, gradient, x0, x1);
      DrawGripAnchors(context, gradient, x0, x1);
    }

    private void DrawUnselectedGrips(Context context, GripGradient gradient, float x0, float x1)
    {
      for (int i = 0; i < _points.Length; i++)
      {
        var grip = gradient[i];
        if (_selection.Contains(grip.Id)) continue;

        var pt = _points[i];
        float x = pt.X;

        // Grips left of the margin are skipped. The first grip right of it ends the loop, which
        // treats all later grips as also lying beyond the margin.
        if (x < x0) continue;
        if (x > x1) break;

        // Continuous grips are radius-4 circles filled with their average colour; discontinuous
        // ones are diamonds with a hit radius of 5.
        if (grip.IsContinuous)
        {
          _shapes[i] = new CircleF(pt, 4.0f);
          DrawContinuousGrip(context, _shapes[i], grip.Average.ToEto());
        }
        else
        {
          _shapes[i] = new CircleF(pt, 5.0f);
          DrawDiscontinuousGrip(context, pt);
        }
      }
    }

    private void DrawSelectedGrips(Context context, GripGradient gradient, float x0, float x1)
    {
      for (int i = 0; i < _points.Length; i++)
      {
        var grip = gradient[i];
        if (!_selection.Contains(grip.Id)) continue;

        var pt = _points[i];
        float x = pt.X;

        if (x < x0) continue;
        if (x > x1) break;

        // Selected grips get larger hit circles of 8 and 10. Continuous ones also get a tag
        // showing the parameter to three decimals, for example 0.25 shown as 0.250.
        if (grip.IsContinuous)
        {
          _shapes[i] = new CircleF(pt, 8.0f);
          DrawGripTag(context, _shapes[i].PointAt(270.0f), string.Format("{0:0.000}", grip.Parameter));
          DrawContinuousSelectedGrip(context, _shapes[i], grip.In.ToEto());
        }
        else
        {
          _shapes[i] = new CircleF(pt, 10.0f);
          // The In colour fills the east half of the diamond and the Out colour the west half.
          DrawDiscontinuousSelectedGrip(context, pt, grip.In.ToEto(), grip.Out.ToEto());
        }
      }
    }

    /// <summary>
    /// For each selected grip whose parameter differs from the snapshot, draws a 2-pixel dot at its
    /// old position, in a contrast of the current colour there. Grips that the current gradient no
    /// longer finds by Id are skipped.
    /// </summary>
    private void DrawGripAnchors(Context context, GripGradient gradient, float x0, float x1)
    {
      if (_gradientBeforeChange != null)
      {
        for (int i = 0; i < _gradientBeforeChange.GripCount; i++)
        {
          var before = _gradientBeforeChange[i];
          if (!_selection.Contains(before.Id)) continue;

          var after = gradient[before.Id];
          if (after == null) continue;

          if (after.Parameter.Equals(before.Parameter)) continue;

          var point = ParameterToPoint(before.Parameter);
          if (point.X < x0) continue;
          if (point.X > x1) break;

          var shape = new CircleF(point, 2.0f);
          var colour = gradient.ColourAt(before.Parameter);

          context.Graphics.FillCircle(colour.Contrast(0.8f), shape);
        }
      }
    }

    /// <summary>
    /// A contrasting disc with the colour disc one pixel smaller on top, giving a 1-pixel rim.
    /// </summary>
    private void DrawContinuousGrip(Context context, CircleF shape, Color colour)
    {
      context.Graphics.FillCircle(colour.Contrast(0.8f), shape);

      var inner = new CircleF(shape.Centre, shape.Radius - 1.0f);
      context.Graphics.FillCircle(colour, inner);
    }

    private void DrawDiscontinuousGrip(Context context, PointF point)
    {
      context.Graphics.FillDiamond(Colors.Black, point, 5.0f);
      context.Graphics.FillDiamond(Colors.LightGrey, point, 3.5f);
    }

    /// <summary>
    /// A black disc, then a white ring from 1 to 3 pixels inside it, then the grip colour in the
    /// centre.
    /// </summary>
    private void DrawContinuousSelectedGrip(Context context, CircleF shape, Color colour)
    {
      context.Graphics.FillCircle(Colors.Black, shape);

      var outer = new CircleF(shape.Centre, shape.Radius - 1.0f);
      context.Graphics.FillCircle(Colors.White, outer);

      var inner = new CircleF(shape.Centre, shape.Radius - 3.0f);
      context.Graphics.FillCircle(colour, inner);
    }

    private void DrawDiscontinuousSelectedGrip(Context context, PointF point, Color colour0, Color colour1)
    {
      context.Graphics.FillDiamond(Colors.Black, point, 10.0f);
      context.Graphics.FillDiamond(Colors.White, point, 8.5f);

      context.Graphics.FillPartialDiamond(colour0, DiamondPortion.East, point, 6.5f);
      context.Graphics.FillPartialDiamond(colour1, DiamondPortion.West, point, 6.5f);
    }

    /// <summary>
    /// Draws a balloon label scaled by the _tags animation. The clip is removed while drawing so
    /// the label can extend past Bounds, and it is restored afterwards unless it was empty.
    /// </summary>
    private void DrawGripTag(Context context, PointF point, string text)
    {
      float scale = context.Animate(_tags);
      if (scale < 0.001) return;

      var font = Fonts.Sans(8.0f * scale);
      var size = context.Graphics.MeasureString(font, text);

      float round = 1.5f * scale;
      float pad = 2.0f * scale;
      float tail = 4.0f * scale;

      var colour = new Shade(Colors.White);
      var shape = new BalloonF(point, size + new SizeF(scale * 4.0f, 0.0f), round, pad, tail);

      var clip = context.Graphics.ClipBounds;
      context.Graphics.ResetClip();

      context.Graphics.DrawShape(shape, colour);
      context.Graphics.DrawCenteredText(shape.Apex.Center, font, colour.Text, text);

      if (!clip.IsEmpty) context.Graphics.SetClip(clip);
    }

    /// <summary>
    /// Advances a running smoothing animation each frame and applies one step at the current
    /// strength. Once the animation finishes, the static icon returns and the run ends without a
    /// final step. The gradient is then drawn across Bounds for the current domain.
    /// </summary>
    public void DrawGradient(Context context)
    {
      if (_smooth != null)
      {
        var strength = context.Animate(_smooth);
        if (_smooth.State == State.Finished)
        {
          Control?.FloatingButtons.ModifyIcon("Smooth", CreateStaticSmoothIcon());
          _smooth = null;
        }
        else
        {
          PerformSmoothStep(strength);
        }
      }

      ModifiedGradient.Draw(context.Graphics, Bounds, Parameter0, Parameter1);
    }

    /// <summary>
    /// States of a primary-button press, held in _mode.
    /// </summary>
    private enum Mode
    {
      None,
      DragPotential,
      Drag,
    }
    #endregion
  }
}
