/*
 * Lets a user edit a GripGradient inside a flex control: it draws a dashed rail, the gradient and
 * its grips, and supports hit-testing, selecting, dragging, key-nudging, inserting, recolouring
 * and deleting grips, plus floating buttons for interpolation, colour space and a timed smoothing.
 * OriginalGradient is kept as given, and each edit builds a new GripGradient and assigns it to
 * ModifiedGradient, whose setter raises GradientChanged when the reference changes. The nested
 * GradientResponsive receives mouse and key events and calls back into the owner's private
 * hit-test and selection helpers. Hit-testing reads _shapes, which DrawInterface rebuilds on every
 * paint, so a grip can only be picked after it has been drawn. Selection is stored as grip Ids
 * rather than indices, so it still applies after the gradient is replaced, as long as grips keep
 * their Ids.
 */
#region Usings

using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Snap;
#endregion

namespace Grasshopper2.Types.Colour
{
  public sealed class GripGradientInteraction : IResponsive
  {
    #region Fields

    public GripGradient OriginalGradient { get; }

    private GripGradient _modified;

    /// <summary>
    /// Length of a smoothing run in seconds, used both as the countdown icon's TimeSpan and as the
    /// divisor that turns elapsed time into a 0 to 1 progress in DrawGradient.
    /// </summary>
    private const int SmoothDuration = 10;
    /// <summary>
    /// DateTime.MinValue means no smoothing is running; StartSmoothCallback sets it to the press
    /// time, and EndSmoothCallback or the timeout in DrawGradient set it back.
    /// </summary>
    private DateTime _smoothStart = DateTime.MinValue;
    /// <summary>
    /// Ids of the selected grips, shared by drawing, hit-testing, smoothing, moving, recolouring
    /// and deleting.
    /// </summary>
    private readonly HashSet<Guid> _selection = new HashSet<Guid>();
    /// <summary>
    /// Screen position of each grip, indexed like the gradient's grips; NaN until SetupGripPoints
    /// fills it during a paint.
    /// </summary>
    private PointF[] _points;
    /// <summary>
    /// Hit circle of each grip by index; entries stay Unset for grips that were not drawn, and
    /// NearestGrip and window selection skip those.
    /// </summary>
    private CircleF[] _shapes;
    #endregion

    #region Constructors

    public GripGradientInteraction(GripGradient gradient)
    {
      if (gradient == null) throw new ArgumentNullException("gradient");
      this.OriginalGradient = gradient;
      // The setter raises GradientChanged, but no handler can be attached yet while the
      // constructor is still running.
      this.ModifiedGradient = gradient;
      this.Responder = new GradientResponsive(this);

      // Sized to the grip count and filled with unset values, so any hit-test before the first
      // paint finds nothing.
      this._points = new PointF[this.ModifiedGradient.GripCount];
      this._shapes = new CircleF[this.ModifiedGradient.GripCount];
      this._points.SetAll(new PointF(float.NaN, float.NaN));
      this._shapes.SetAll(CircleF.Unset);
    }
    #endregion

    #region Responsive Interface

    public Responses Responder
    {
      get;
    }

    public IFlexControl Control
    {
      get;
      set;
    }

    public event EventHandler<EventArgs> GradientChanged;

    public GripGradient ModifiedGradient
    {
      get => this._modified;

      private set
      {
        // Only the reference is compared: assigning a new gradient with identical content still
        // raises GradientChanged, and assigning the same object raises nothing.
        if (ReferenceEquals(this._modified, value)) return;
        this._modified = value;
        this.GradientChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public Response RespondToWindowSelect(WindowSelectionEventArgs e)
    {
      // Promote clears the selection first, so the window's result replaces it; the other modes
      // edit the existing selection grip by grip.
      var mode = e.SelectionMode();
      if (mode == Extensions.SelectionMode.Promote) this.DeselectAll();
      var box = e.Window.Box;

      for (var i = 0; i < this._shapes.Length; ++i)
      {
        if (this._shapes[i].IsUnset) continue;
        // A crossing window takes any grip whose circle touches the box, while a normal window
        // takes only circles that lie wholly inside it.
        var relation = e.Window.IsCrossing
          ? (CircleF.Relation(this._shapes[i], box) != ShapeRelation.Disjoint)
          : (CircleF.Relation(this._shapes[i], box) == ShapeRelation.AInsideB);
        if (!relation) continue;

        var id = this.ModifiedGradient[i].Id;
        switch (mode)
        {
          case Extensions.SelectionMode.Promote:
          case Extensions.SelectionMode.Include:
            this._selection.Add(id);
            break;
          case Extensions.SelectionMode.Exclude:
            this._selection.Remove(id);
            break;
          case Extensions.SelectionMode.Inverse:
            if (this._selection.Contains(id))
              this._selection.Remove(id);
            else
              this._selection.Add(id);
            break;
        }
      }
      // The Smooth button is shown only while at least one grip is selected.
      this.UpdateButtons();
      return Response.Handled;
    }
    #endregion

    #region Floating Button Interface

    /// <summary>
    /// Draws every interpolation glyph into one icon, each under its own rank, over a faint grid
    /// and two white end dots; callers then call ShowOnly with the Progression value cast to int,
    /// so the ranks are matched against Progression's integer values.
    /// </summary>
    private static VectorIcon CreateInterpolationIcon()
    {
      var builder = new Builder(48);
      using (builder.WithEdge(new Color(1.0f, 1.0f, 1.0f, 0.2f), 1.0f))
      {
        // Grid lines at 8, 16, 24, 32 and 40 in both directions, five each, over the 48-unit
        // canvas.
        for (var i = 8; i < 48; i += 8)
        {
          builder.Line(0, i, 48, i);
          builder.Line(i, 0, i, 48);
        }
      }
      using (builder.WithFill(Colors.White))
      {
        // The two end points, (12,36) and (36,12), that every ranked curve below joins.
        builder.Circle(12, 36, 3);
        builder.Circle(36, 12, 3);
      }
      using (builder.WithEdge(Colors.White, 2.0f))
      {
        using (builder.WithRank(2)) builder.Polyline(12, 36, 36, 36, 36, 12);
        using (builder.WithRank(1)) builder.Polyline(new PointF(12.0f, 36.0f), new PointF(24.0f, 36.0f), new PointF(24.0f, 12.0f), new PointF(36.0f, 12.0f));
        using (builder.WithRank(10)) builder.Line(12, 36, 36, 12);
        // Control points sit 70 percent along the horizontal span from each end: 0.7 * 24 + 12 =
        // 28.8 and 36 - 0.7 * 24 = 19.2, which gives an S-shaped ease between the dots.
        using (builder.WithRank(11)) builder.Bezier(new PointF(12.0f, 36.0f), new PointF(0.7f * (36.0f - 12.0f) + 12.0f, 36.0f), new PointF(0.7f * (12.0f - 36.0f) + 36.0f, 12.0f), new PointF(36.0f, 12.0f));
        using (builder.WithRank(20)) builder.Bezier(new PointF(12.0f, 36.0f), new PointF(36.0f, 48.0f), new PointF(20.0f, 18.0f), new PointF(36.0f, 12.0f));
        using (builder.WithRank(21))
        {
          builder.Bezier(new PointF(12.0f, 36.0f), new PointF(36.0f, 48.0f), new PointF(20.0f, 18.0f), new PointF(36.0f, 12.0f));
          builder.Arc(new ArcF(16, 16, 8, 0, 270));
          builder.Polyline(new PointF(26.0f, 16.0f), new PointF(24.0f, 10.0f), new PointF(22.0f, 16.0f), new PointF(26.0f, 16.0f));
        }
        using (builder.WithRank(30))
        {
          builder.Bezier(new BezierF(12.0f, 12.0f, 12.0f - 5.0f, 12.0f, 12.0f - 7.0f, 12.0f + 10.0f, 12.0f - 12.0f, 12.0f + 17.0f));
          builder.Bezier(new BezierF(12.0f, 12.0f, 12.0f + 8.0f, 12.0f, 12.0f + 8.0f, 36.0f, 12.0f + 24.0f, 36.0f));
          builder.Bezier(new BezierF(36.0f, 12.0f, 36.0f - 8.0f, 12.0f, 36.0f - 8.0f, 36.0f, 36.0f - 24.0f, 36.0f));
          builder.Bezier(new BezierF(36.0f, 12.0f, 36.0f + 5.0f, 12.0f, 36.0f + 7.0f, 12.0f + 10.0f, 36.0f + 12.0f, 12.0f + 17.0f));
          builder.Line(12, 36, 0, 36);
          builder.Line(36, 36, 48, 36);
        }
      }

      return new VectorIcon(builder);
    }
    /// <summary>
    /// Maps a colour space to a standard icon with 4 units of padding; Cmy and Cmyk share one icon,
    /// and any other value gets a padded null icon.
    /// </summary>
    private static Grasshopper2.UI.Icon.IIcon CreateColourSpaceIcon(Space space)
    {
      switch (space)
      {
        case Space.Rgb: return StandardIcons.PaddedIcon(StandardIcons.ColourModelRgb(), 4);
        case Space.RgbLinear: return StandardIcons.PaddedIcon(StandardIcons.ColourModelRgbLinear(), 4);
        case Space.Cmy:
        case Space.Cmyk: return StandardIcons.PaddedIcon(StandardIcons.ColourModelCmy(), 4);
        case Space.Hsv: return StandardIcons.PaddedIcon(StandardIcons.ColourModelHsv(), 4);
        case Space.Hsl: return StandardIcons.PaddedIcon(StandardIcons.ColourModelHsl(), 4);
        case Space.Hsp: return StandardIcons.PaddedIcon(StandardIcons.ColourModelHsp(), 4);
        case Space.Xyz: return StandardIcons.PaddedIcon(StandardIcons.ColourModelXyz(), 4);
        case Space.Lab: return StandardIcons.PaddedIcon(StandardIcons.ColourModelLab(), 4);
        case Space.Yxy: return StandardIcons.PaddedIcon(StandardIcons.ColourModelYxy(), 4);
        default: return StandardIcons.PaddedIcon(null, 4);
      }
    }

    /// <summary>
    /// The idle Smooth icon, shown when no countdown is running and restored on release or timeout.
    /// </summary>
    private static VectorIcon CreateStaticSmoothIcon()
    {
      var builder = new Builder(48);
      using (builder.WithEdge(Colors.White, 2.0f))
      {
        builder.Circle(26, 26, 3);
        builder.Line(33, 26, 35, 26);
        builder.Line(26, 33, 26, 37);
        builder.Line(22, 22, 12.5, 12.5);
        builder.Polyline(35, 28, 41, 26, 35, 24);
        builder.Polyline(24, 37, 26, 43, 28, 37);
        builder.Polyline(14, 11, 8, 8, 11, 14);
      }
      return new VectorIcon(builder);
    }
    /// <summary>
    /// The button names given here are looked up again by FindByName, Show, Hide, ModifyIcon and
    /// Close elsewhere in this class, so they must stay identical.
    /// </summary>
    public void CreateFloatingButtons(IFlexControl control)
    {
      var interpolationIcon = CreateInterpolationIcon();
      // Shows only the glyph whose rank equals the current progression.
      interpolationIcon.ShowOnly((int)this.ModifiedGradient.Progression);
      control.FloatingButtons.Add(FloatingPosition.TopRight, "Interpolation", "Select the colour interpolation scheme.", null, interpolationIcon, this.InterpolationButtonHandler);

      var colourSpaceIcon = CreateColourSpaceIcon((Space)this.ModifiedGradient.Space);
      control.FloatingButtons.Add(FloatingPosition.TopRight, "Colour Space", "Select the colour space this gradient exists in.", null, colourSpaceIcon, this.ColourSpaceButtonHandler);

      var smoothIcon = CreateStaticSmoothIcon();
      // Smooth is wired to mouse down and mouse up rather than a click, so smoothing runs only
      // while the button is held.
      control.FloatingButtons.Add(FloatingPosition.TopRight, "Smooth", "Smooth selected grips by holding this button.", null, smoothIcon, mouseDown: this.StartSmoothCallback, mouseUp: this.EndSmoothCallback);

      // Sets the Smooth button's visibility from the current selection through this.Control.
      this.UpdateButtons();
    }

    public void RemoveFloatingButtons(IFlexControl control)
    {
      control.FloatingButtons.Close("Interpolation");
      control.FloatingButtons.Close("Colour Space");
      control.FloatingButtons.Close("Smooth");
    }

    /// <summary>
    /// Opens a checked menu with the current progression ticked; each item passes its Progression
    /// as the command parameter to InterpolationMenuHandler.
    /// </summary>
    private Response InterpolationButtonHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      const string nameI = "Immediate";
      const string nameN = "Nearest";
      const string nameL = "Linear";
      const string nameS = "Smooth";
      const string nameC = "Cubic";
      const string nameX = "Cyclic";
      const string nameG = "Gaussian";
      const string descI = "Colour depends solely on the first grip to the left.";
      const string descN = "Colour depends solely on the nearest grip in either direction.";
      const string descL = "Colour is a linear interpolation of both adjacent grips.";
      const string descS = "Colour is a smooth interpolation of both adjacent grips.";
      const string descC = "Colour is a cubic polynomial through all grips.";
      const string descX = "Colour is a repeating cubic polynomial through all grips.";
      const string descG = "Colour is a gaussian weighted average of all grips.";

      var imm = (this.ModifiedGradient.Progression == Progression.Immediate);
      var nea = (this.ModifiedGradient.Progression == Progression.Nearest);
      var lin = (this.ModifiedGradient.Progression == Progression.Linear);
      var smo = (this.ModifiedGradient.Progression == Progression.Smooth);
      var cub = (this.ModifiedGradient.Progression == Progression.Cubic);
      var cyc = (this.ModifiedGradient.Progression == Progression.Cyclic);
      var gau = (this.ModifiedGradient.Progression == Progression.Gaussian);

      var menu = new ContextMenu
      {
        Items =
        {
          { Cmd.CreateCheck(nameI, descI, imm, this.InterpolationMenuHandler, Progression.Immediate) },
          { Cmd.CreateCheck(nameN, descN, nea, this.InterpolationMenuHandler, Progression.Nearest) },
          { Cmd.CreateCheck(nameL, descL, lin, this.InterpolationMenuHandler, Progression.Linear) },
          { Cmd.CreateCheck(nameS, descS, smo, this.InterpolationMenuHandler, Progression.Smooth) },
          { Cmd.CreateCheck(nameC, descC, cub, this.InterpolationMenuHandler, Progression.Cubic) },
          { Cmd.CreateCheck(nameX, descX, cyc, this.InterpolationMenuHandler, Progression.Cyclic) },
          { Cmd.CreateCheck(nameG, descG, gau, this.InterpolationMenuHandler, Progression.Gaussian) },
        }
      };
      menu.Show(floatingButton.Control as Control);
      return Response.Handled;
    }
    private void InterpolationMenuHandler(object sender, EventArgs e)
    {
      // Acts only when the sender is a Command carrying a Progression; anything else is ignored.
      if (sender is Command c && c.CommandParameter is Progression)
      {
        var value = (Progression)c.CommandParameter;
        this.ModifiedGradient = this.ModifiedGradient.WithInterpolation(value);

        var button = this.Control?.FloatingButtons.FindByName("Interpolation");
        // The property pattern goes ahead only when the button exists and its icon is a
        // VectorIcon, then shows the glyph for the new progression.
        if (button is {Icon: VectorIcon {} icon})
          icon.ShowOnly((int)this.ModifiedGradient.Progression);

        // Raised here regardless of whether the setter above has already raised it.
        this.GradientChanged?.Invoke(this, EventArgs.Empty);
      }
    }
    /// <summary>
    /// Lists the eight Space3 values; the CMY and CMYK spaces that CreateColourSpaceIcon handles
    /// are not offered here.
    /// </summary>
    private Response ColourSpaceButtonHandler(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      const string nameR = "RGB (standard)";
      const string nameL = "RGB (linear)";
      const string nameV = "HSV";
      const string nameD = "HSL";
      const string nameP = "H*SP";
      const string nameY = "XYZ";
      const string nameA = "L*A*B*";
      const string nameC = "Chromaticity";
      const string descR = "Standard red-green-blue space with gamma correction.";
      const string descL = "Linear red-green-blue space without gamma correction.";
      const string descV = "Hue-saturation-value space.";
      const string descD = "Hue-saturation-lightness space.";
      const string descP = "Hue-saturation-luminance space with adjusted hue angle.";
      const string descY = "CIE 1931 XYZ space based on imaginary primaries.";
      const string descA = "CIE 1976 L*A*B* space based on red-green and blue-yellow opponents.";
      const string descC = "CIE chromaticity space based on the Yxy space.";

      // One flag per menu item, so that only the item for the gradient's current space is shown
      // checked.
      var rgb = (this.ModifiedGradient.Space == Space3.Rgb);
      var rgl = (this.ModifiedGradient.Space == Space3.RgbLinear);
      var hsv = (this.ModifiedGradient.Space == Space3.Hsv);
      var hsl = (this.ModifiedGradient.Space == Space3.Hsl);
      var hsp = (this.ModifiedGradient.Space == Space3.Hsp);
      var xyz = (this.ModifiedGradient.Space == Space3.Xyz);
      var lab = (this.ModifiedGradient.Space == Space3.Lab);
      var yxy = (this.ModifiedGradient.Space == Space3.Yxy);

      var menu = new ContextMenu
      {
        Items =
        {
          { Cmd.CreateCheck(nameR, descR, rgb, this.ColourSpaceMenuHandler, Space3.Rgb) },
          { Cmd.CreateCheck(nameL, descL, rgl, this.ColourSpaceMenuHandler, Space3.RgbLinear) },
          { Cmd.CreateCheck(nameV, descV, hsv, this.ColourSpaceMenuHandler, Space3.Hsv) },
          { Cmd.CreateCheck(nameD, descD, hsl, this.ColourSpaceMenuHandler, Space3.Hsl) },
          { Cmd.CreateCheck(nameP, descP, hsp, this.ColourSpaceMenuHandler, Space3.Hsp) },
          { Cmd.CreateCheck(nameY, descY, xyz, this.ColourSpaceMenuHandler, Space3.Xyz) },
          { Cmd.CreateCheck(nameA, descA, lab, this.ColourSpaceMenuHandler, Space3.Lab) },
          { Cmd.CreateCheck(nameC, descC, yxy, this.ColourSpaceMenuHandler, Space3.Yxy) }
        }
      };
      menu.Show(floatingButton.Control as Control);
      return Response.Handled;
    }
    private void ColourSpaceMenuHandler(object sender, EventArgs e)
    {
      // The pattern match handles a non-Command sender and a parameter of another type by doing
      // nothing.
      if ((sender as Command)?.CommandParameter is Space3 value)
      {
        this.ModifiedGradient = this.ModifiedGradient.WithSpace(value);

        var button = this.Control?.FloatingButtons.FindByName("Colour Space");
        // The cast converts by underlying value, so each Space3 member picks the Space icon with
        // the same number.
        if (button != null) button.Icon = CreateColourSpaceIcon((Grasshopper2.Types.Colour.Space)value);

        this.GradientChanged?.Invoke(this, EventArgs.Empty);
      }
    }
    /// <summary>
    /// Starts the smoothing clock that DrawGradient reads, swaps in a countdown icon lasting
    /// SmoothDuration seconds, and returns Capture so the button keeps the mouse until release.
    /// </summary>
    private Response StartSmoothCallback(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      this._smoothStart = DateTime.UtcNow;
      floatingButton.Icon = StandardIcons.AnimatedCountDown(Colors.White, new TimeSpan(0, 0, SmoothDuration));
      this.GradientChanged?.Invoke(this, EventArgs.Empty);
      return Response.Capture;
    }
    /// <summary>
    /// Stops smoothing at once, even before the countdown ends, restores the idle icon and releases
    /// the mouse.
    /// </summary>
    private Response EndSmoothCallback(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      this._smoothStart = DateTime.MinValue;
      floatingButton.Icon = CreateStaticSmoothIcon();
      this.GradientChanged?.Invoke(this, EventArgs.Empty);
      return Response.Release;
    }

    /// <summary>
    /// With no Control assigned the null-conditional calls do nothing, so the visibility is set
    /// only once a control is attached.
    /// </summary>
    private void UpdateButtons()
    {
      if (this._selection.Count > 0)
        this.Control?.FloatingButtons.Show("Smooth");
      else
        this.Control?.FloatingButtons.Hide("Smooth");
    }

    /// <summary>
    /// Moves each selected interior grip toward the midpoint of its neighbours by the given
    /// fraction: neighbours at 0.2 and 0.6 give a midpoint of 0.4, and a grip at 0.5 with strength
    /// 0.5 ends at 0.45. The first and last grips in array order never move. The array is updated
    /// in place, so a selected grip whose left neighbour was also selected uses that neighbour's
    /// new parameter.
    /// </summary>
    private void PerformSmoothStep(double strength)
    {
      var grad = this.ModifiedGradient;
      if (grad == null) return;
      if (this._selection.Count == 0) return;
      var grips = grad.ToGripArray();

      for (var i = 1; i < grips.Length - 1; ++i)
      {
        if (this._selection.Contains(grips[i].Id))
        {
          var t0 = grips[i - 1].Parameter;
          var t1 = grips[i + 1].Parameter;
          var ta = 0.5 * t0 + 0.5 * t1;
          ta = strength * ta + (1.0 - strength) * grips[i].Parameter;
          grips[i] = grips[i].WithParameter(ta);
        }
      }

      // Each step assigns a new gradient, so GradientChanged is raised on every step.
      this.ModifiedGradient = new GripGradient(grad.Progression, grad.Space, grips);
    }
    #endregion

    #region Hit Testing and Selecting

    public bool SnapToGrid { get; set; }
    public SnapSpace SnapSpace { get; set; }

    /// <summary>
    /// Returns the Id of the grip under or near the point, or Guid.Empty if there is none. Selected
    /// grips are searched first; if the point lies inside any circle, that grip is returned at
    /// once. Otherwise the nearest disc within the radius wins, and because best_distance carries
    /// over into the second pass, an unselected grip must be strictly closer to beat a selected
    /// one. Both loops run from the last index down, matching the drawing order in which later and
    /// selected grips are painted on top.
    /// </summary>
    private Guid NearestGrip(PointF point, float radius)
    {
      if (this._shapes.Length == 0) return Guid.Empty;

      var best_distance = float.MaxValue;
      var best = Guid.Empty;

      if (this._selection.Count > 0)
      {
        for (var i = this._shapes.Length - 1; i >= 0; --i)
        {
          var grip = this.ModifiedGradient[i];
          if (this._shapes[i].IsUnset) continue;
          if (!this._selection.Contains(grip.Id)) continue;

          if (this._shapes[i].Contains(point)) return grip.Id;
          var d = this._shapes[i].DistanceToDisc(point);
          if ((d <= radius) && (d < best_distance))
          {
            best_distance = d;
            best = grip.Id;
          }
        }
      }

      // The unselected pass is skipped when every grip is selected.
      if (this._selection.Count < this.ModifiedGradient.GripCount)
      {
        for (var i = this._shapes.Length - 1; i >= 0; --i)
        {
          var grip = this.ModifiedGradient[i];
          if (this._shapes[i].IsUnset) continue;
          if (this._selection.Contains(grip.Id)) continue;

          if (this._shapes[i].Contains(point)) return grip.Id;
          var d = this._shapes[i].DistanceToDisc(point);
          if ((d <= radius) && (d < best_distance))
          {
            best_distance = d;
            best = grip.Id;
          }
        }
      }

      return best;
    }

    /// <summary>
    /// Returns whether the selection changed, which MouseDown uses to choose between Handled and
    /// Ignored. An empty Id only matters for Promote, where it clears everything. Promote on a grip
    /// that is already selected leaves a multi-selection intact and returns false, so the whole
    /// group can then be dragged. Inverse always reports a change.
    /// </summary>
    private bool SelectGrip(Guid id, SelectionMode mode)
    {
      if (id == Guid.Empty) return (mode == SelectionMode.Promote) && this.DeselectAll();

      switch (mode)
      {
        case SelectionMode.Include: return this._selection.Add(id);
        case SelectionMode.Exclude: return this._selection.Remove(id);
        case SelectionMode.Inverse:
          if (this._selection.Contains(id))
            this._selection.Remove(id);
          else
            this._selection.Add(id);
          return true;
        case SelectionMode.Promote:
          if (this._selection.Contains(id)) return false;
          this._selection.Clear();
          this._selection.Add(id);
          return true;
      }

      return false;
    }
    private bool DeselectAll()
    {
      if (this._selection.Count == 0) return false;
      this._selection.Clear();
      return true;
    }
    #endregion

    #region Drawing

    /// <summary>
    /// The parameter range shown across the width of Bounds; ParameterToPoint and PointToParameter
    /// map between the two.
    /// </summary>
    public double Parameter0 { get; set; }
    public double Parameter1 { get; set; }

    public RectangleF Bounds { get; set; }

    /// <summary>
    /// A linear map: with Parameter0 0, Parameter1 2, and Bounds at X 100 with Width 200, parameter
    /// 0.5 gives a fraction of 0.25 and lands at x 150 on the rail's middle line. PointToParameter
    /// reverses this, so x 150 gives 0.25, then 0.5.
    /// </summary>
    private PointF ParameterToPoint(double parameter)
    {
      parameter = (parameter - this.Parameter0) / (this.Parameter1 - this.Parameter0);
      return this.Bounds.PointAt((float)parameter, 0.5f);
    }
    private double PointToParameter(PointF point)
    {
      var f = (point.X - this.Bounds.X) / this.Bounds.Width;
      return this.Parameter0 + f * (this.Parameter1 - this.Parameter0);
    }

    /// <summary>
    /// Throws when Parameter1 is not above Parameter0 by more than 1e-64, and draws nothing when
    /// Bounds is under one pixel wide or high; in that case _shapes keep their values from the
    /// previous paint. Otherwise it draws the rail, recomputes the grip points, and draws the grips
    /// inside a clip.
    /// </summary>
    public void DrawInterface(Context context)
    {
      if (this.Parameter1 - this.Parameter0 < 1e-64)
        throw new InvalidOperationException("Gradient UI is squished into too small a parameter domain.");
      if (this.Bounds.Width < 1.0f || this.Bounds.Height < 1.0f) return;

      this.DrawRail(context);
      var grad = this.ModifiedGradient;
      if (grad != null)
      {
        // Clips to Bounds so that grips drawn in the outer margin are cut at the edge; the clip is
        // reset afterwards for whatever draws next.
        context.Graphics.SetClip(this.Bounds);
        this.SetupGripPoints(grad);
        this.DrawAllGrips(context, grad);
        context.Graphics.ResetClip();
      }
    }
    private void DrawRail(Context context)
    {
      var origin = new PointF(this.Bounds.Left, this.Bounds.MiddleY);
      var right = new PointF(this.Bounds.Right, origin.Y);

      using (var p = new Pen(new Color(Colors.Black, 0.3f), 1.0f))
      {
        p.SetDash(2.0f, 2.0f);
        context.Graphics.DrawLine(p, origin, right);
      }
    }
    /// <summary>
    /// Rebuilds both arrays on every paint from the gradient being drawn, so their length follows
    /// the current grip count; shapes start Unset and only grips that are actually drawn get one.
    /// </summary>
    private void SetupGripPoints(GripGradient gradient)
    {
      this._points = new PointF[gradient.GripCount];
      this._shapes = new CircleF[gradient.GripCount];
      this._points.SetAll(new PointF(float.NaN, float.NaN));
      this._shapes.SetAll(CircleF.Unset);
      for (var i = 0; i < gradient.GripCount; ++i)
        this._points[i] = this.ParameterToPoint(gradient[i].Parameter);
    }
    /// <summary>
    /// The 10-pixel margin lets grips slightly outside Bounds still be drawn and hit. Unselected
    /// grips are drawn first, then selected ones on top, then the anchors.
    /// </summary>
    private void DrawAllGrips(Context context, GripGradient gradient)
    {
      const float gap = 10.0f;
      var x0 = this.Bounds.Left - gap;
      var x1 = this.Bounds.Right + gap;

      this.DrawUnselectedGrips(context, gradient, x0, x1);
      this.DrawSelectedGrips(context, gradient, x0, x1);
      this.DrawGripAnchors(context, gradient, x0, x1);
    }
    private void DrawUnselectedGrips(Context context, GripGradient gradient, float x0, float x1)
    {
      for (var i = 0; i < this._points.Length; ++i)
      {
        var grip = gradient[i];
        if (this._selection.Contains(grip.Id)) continue;

        var point = this._points[i];
        var x = point.X;
        // Grips left of the margin are skipped, and the loop stops at the first grip right of it,
        // so later indices are neither drawn nor given shapes; this matches the screen only when
        // grips are in ascending parameter order.
        if (x < x0) continue;
        if (x > x1) break;

        // Continuous grips are circles of radius 4 filled with the average colour; discontinuous
        // ones are grey diamonds with a hit circle of radius 5.
        if (grip.IsContinuous)
        {
          this._shapes[i] = new CircleF(point, 4.0f);
          this.DrawContinuousGrip(context, this._shapes[i], grip.Average.ToEto());
        }
        else
        {
          this._shapes[i] = new CircleF(point, 5.0f);
          this.DrawDiscontinuousGrip(context, point);
        }
      }
    }
    private void DrawSelectedGrips(Context context, GripGradient gradient, float x0, float x1)
    {
      for (var i = 0; i < this._points.Length; ++i)
      {
        var grip = gradient[i];
        if (!this._selection.Contains(grip.Id)) continue;

        var point = this._points[i];
        var x = point.X;
        if (x < x0) continue;
        if (x > x1) break;

        if (grip.IsContinuous)
        {
          // Selected grips get larger hit circles, 8 for continuous and 10 for discontinuous, and
          // continuous ones also get a tag showing the parameter to three decimals.
          this._shapes[i] = new CircleF(point, 8.0f);
          this.DrawGripTag(context, this._shapes[i].PointAt(270), $"{grip.Parameter:0.000}");
          this.DrawContinuousSelectedGrip(context, this._shapes[i], grip.In.ToEto());
        }
        else
        {
          this._shapes[i] = new CircleF(point, 10.0f);
          // The selected diamond shows the In colour on its east half and the Out colour on its
          // west half.
          this.DrawDiscontinuousSelectedGrip(context, point, grip.In.ToEto(), grip.Out.ToEto());
        }
      }
    }

    /// <summary>
    /// Marks where each selected grip sat before the current drag, nudge or picker edit, with a
    /// small dot coloured from the current gradient at that spot. Grips are matched to the snapshot
    /// by Id; a null lookup means the grip is no longer in the gradient, and a grip whose parameter
    /// has not changed gets no dot.
    /// </summary>
    private void DrawGripAnchors(Context context, GripGradient gradient, float x0, float x1)
    {
      var responder = (GradientResponsive)this.Responder;

      if (responder._gradientBeforeChange != null)
      {
        for (var i = 0; i < responder._gradientBeforeChange.GripCount; ++i)
        {
          var grip = responder._gradientBeforeChange[i];
          if (!this._selection.Contains(grip.Id)) continue;
          var grep = gradient[grip.Id];
          if (grep == null) continue;

          if (!grep.Parameter.Equals(grip.Parameter))
          {
            var point = this.ParameterToPoint(grip.Parameter);
            if (point.X < x0) continue;
            if (point.X > x1) break;

            var shape = new CircleF(point, 2.0f);
            var color = gradient.ColourAt(grip.Parameter);
            context.Graphics.FillCircle(color.Contrast(0.8f), shape);
          }
        }
      }
    }

    /// <summary>
    /// A 1-pixel rim in the contrasted colour, with the grip colour inside.
    /// </summary>
    private void DrawContinuousGrip(Context context, CircleF shape, Color colour)
    {
      context.Graphics.FillCircle(colour.Contrast(0.8f), shape);
      context.Graphics.FillCircle(colour, new CircleF(shape.Centre, shape.Radius - 1.0f));
    }
    private void DrawDiscontinuousGrip(Context context, PointF point)
    {
      context.Graphics.FillDiamond(Colors.Black, point, 5.0f);
      context.Graphics.FillDiamond(Colors.LightGrey, point, 3.5f);
    }

    private void DrawContinuousSelectedGrip(Context context, CircleF shape, Color colour)
    {
      context.Graphics.FillCircle(Colors.Black, shape);
      context.Graphics.FillCircle(Colors.White, new CircleF(shape.Centre, shape.Radius - 1.0f));
      context.Graphics.FillCircle(colour, new CircleF(shape.Centre, shape.Radius - 3.0f));
    }
    private void DrawDiscontinuousSelectedGrip(Context context, PointF point, Color colour0, Color colour1)
    {
      context.Graphics.FillDiamond(Colors.Black, point, 10.0f);
      context.Graphics.FillDiamond(Colors.White, point, 8.5f);
      context.Graphics.FillPartialDiamond(colour0, DiamondPortion.East, point, 6.5f);
      context.Graphics.FillPartialDiamond(colour1, DiamondPortion.West, point, 6.5f);
    }

    /// <summary>
    /// The tag is scaled by the animated _tags value and skipped below 0.001. The clip is removed
    /// while the balloon and text are drawn, so the tag can extend past Bounds, and then the
    /// previous clip is restored if it was not empty.
    /// </summary>
    private void DrawGripTag(Context context, PointF point, string text)
    {
      var responder = (GradientResponsive)this.Responder;
      var scale = context.Animate(responder._tags);
      if (scale < 0.001) return;

      var font = StandardFonts.Sans(FontSize.Small).Resize(StandardFonts.Size(FontSize.Small) * scale);
      var s = context.Graphics.MeasureString(font, text);
      var th = 1.5f * scale;
      var ah = 2.0f * scale;
      var av = 4.0f * scale;
      var shade = new Shade(Colors.White);
      var shape = new BalloonF(point, s + new SizeF(scale * 4.0f, 0.0f), th, ah, av);

      var clip = context.Graphics.ClipBounds;
      context.Graphics.ResetClip();
      context.Graphics.DrawShape(shape, shade);
      context.Graphics.DrawCenteredText(shape.Apex.Center, font, shade.Text, text);
      if (!clip.IsEmpty) context.Graphics.SetClip(clip);
    }

    /// <summary>
    /// While smoothing, t is the elapsed fraction of SmoothDuration, so 5 s gives 0.5. Each frame
    /// applies one more smoothing step with strength 0.01 + 0.98 times the eased t and then
    /// invalidates, which requests the next frame. Steps build on each other, so the total amount
    /// depends on how many frames are drawn. When t reaches 1, the idle icon comes back and
    /// smoothing stops.
    /// </summary>
    public void DrawGradient(Context context)
    {
      if (this._smoothStart != DateTime.MinValue)
      {
        var t = (DateTime.UtcNow - this._smoothStart).TotalSeconds / SmoothDuration;
        if (t >= 1.0)
        {
          this.Control?.FloatingButtons.ModifyIcon("Smooth", CreateStaticSmoothIcon());
          this._smoothStart = DateTime.MinValue;
        }
        else
        {
          var s = 0.01 + 0.98 * MotionEquations.Blend(Motion.EaseInOut, t);
          this.PerformSmoothStep(s);
          context.Invalidate();
        }
      }

      this.ModifiedGradient.Draw(context.Graphics, this.Bounds, this.Parameter0, this.Parameter1);
    }
    #endregion

    #region Gradient Event Handling
    /// <summary>
    /// Handles input in content coordinates for the owning interaction, reading and writing its
    /// private selection, gradient and helpers.
    /// </summary>
    private sealed class GradientResponsive : Responses
    {
      /// <summary>
      /// A press on a grip in Promote mode sets DragPotential, the first drag event turns it into
      /// Drag, and MouseUp or losing the primary button returns it to None.
      /// </summary>
      private enum Mode
      {
        None,
        DragPotential,
        Drag
      }

      private readonly GripGradientInteraction Owner;
      private Mode _mode;
      /// <summary>
      /// Snapshot taken at the start of a drag, a key nudge or a picker edit; moves and recolours
      /// are computed from it, and DrawGripAnchors reads it to place the start dots.
      /// </summary>
      public GripGradient _gradientBeforeChange;
      /// <summary>
      /// Press location; drag offsets are measured from here, not from the previous event.
      /// </summary>
      private PointF _drag;
      /// <summary>
      /// Running total of arrow-key nudges, applied to the snapshot as one offset.
      /// </summary>
      private double _keyShift;
      /// <summary>
      /// Scale of the parameter tags: MouseDown adds 1.0f and MouseUp adds 0.0f through Animated's
      /// + operator, and DrawGripTag reads the animated value as its scale.
      /// </summary>
      public Animated<float> _tags = Animators.Finished(0.0f, Duration.Normal, Motion.EaseInOutDelayed);
      public GradientResponsive(GripGradientInteraction owner) : base(CoordinateSystem.Content)
      {
        this.Owner = owner;
      }
      public override Response MouseDown(ResponseMouseArgs e)
      {
        // Every press clears the mode and the snapshot, so an open colour picker stops applying
        // changes unless this press takes a new snapshot.
        this._mode = Mode.None;
        this._gradientBeforeChange = null;
        this._drag = e.ContentLocation;

        if (e.Buttons == MouseButtons.Primary)
        {
          var id = this.Owner.NearestGrip(e.ContentLocation, 10.0f);
          // In Promote mode, an empty hit clears the selection and returns Ignored; a hit on a
          // grip selects it, captures the mouse for a possible drag and snapshots the gradient.
          if (e.SelectionMode() == SelectionMode.Promote)
          {
            if (id == Guid.Empty)
            {
              this.Owner.DeselectAll();
              this.Owner.UpdateButtons();
              this.Owner.GradientChanged?.Invoke(this, EventArgs.Empty);
              return Response.Ignored;
            }

            this.Owner.SelectGrip(id, SelectionMode.Promote);
            this.Owner.UpdateButtons();
            this._mode = Mode.DragPotential;
            this._tags += 1.0f;

            this._gradientBeforeChange = this.Owner.ModifiedGradient;
            return Response.Capture;
          }

          // Other modes change the selection without starting a drag, and report Handled only when
          // the selection actually changed.
          if (this.Owner.SelectGrip(id, e.SelectionMode()))
          {
            this.Owner.UpdateButtons();
            return Response.Handled;
          }
        }

        return Response.Ignored;
      }
      public override Response MouseDrag(ResponseMouseArgs e)
      {
        if (this._mode == Mode.DragPotential) this._mode = Mode.Drag;
        if (this._mode == Mode.Drag)
        {
          // A drag that continues without the primary button ends the drag and drops the snapshot.
          if (e.Buttons != MouseButtons.Primary)
          {
            this._mode = Mode.None;
            this._gradientBeforeChange = null;
            return Response.Release;
          }

          // Pixel offset from the press point converted to parameter units: 50 px on a 200 px
          // width with a domain of 2 gives 0.5.
          double dx = (e.ContentLocation.X - this._drag.X) / this.Owner.Bounds.Width;
          dx *= this.Owner.Parameter1 - this.Owner.Parameter0;
          this.MoveSelectedGrips(dx, true);
          return Response.Handled;
        }

        return Response.Ignored;
      }
      public override Response MouseUp(ResponseMouseArgs e)
      {
        // A release that did not follow a drag press is ignored; otherwise the tags fade, the key
        // offset and the snapshot are cleared, and the mouse is released.
        if (this._mode == Mode.None) return Response.Ignored;
        this._mode = Mode.None;
        this._tags += 0.0f;
        this._keyShift = 0.0;
        this._gradientBeforeChange = null;
        return Response.Release;
      }
      public override Response MouseDoubleClick(ResponseMouseArgs e)
      {
        if (e.Buttons == MouseButtons.Primary)
        {
          // Uses a tighter 5-pixel radius than the 10 used on press.
          var id = this.Owner.NearestGrip(e.ContentLocation, 5.0f);
          if (id == Guid.Empty)
          {
            // An empty spot gets a new grip at that parameter, coloured with the colour the
            // gradient already has there, and added to the end of the grip array.
            var param = this.Owner.PointToParameter(e.ContentLocation);
            var color = this.Owner.ModifiedGradient.ColourAt(param);
            var grip = new GradientGrip(param, color);

            var grips = this.Owner.ModifiedGradient.ToGripArray();
            grips = grips.Insert(grips.Length, grip);
            this.Owner.ModifiedGradient = new GripGradient(this.Owner.ModifiedGradient.Progression, this.Owner.ModifiedGradient.Space, grips);
          }
          else
          {
            // On a grip, the selection is updated, the gradient is snapshotted and a colour picker
            // opens with the grip's average colour; later picker changes arrive in ColourChanged.
            this.Owner.SelectGrip(id, e.SelectionMode());
            var grad = this.Owner.ModifiedGradient;
            var grip = grad?[id];
            if (grip == null) return Response.Handled;
            this._gradientBeforeChange = grad;

            ColourPickerControl.Show(grip.Average, PickerLayout.Maximum, null, null, this.ColourChanged);
          }
          return Response.Handled;
        }

        return Response.Ignored;
      }
      /// <summary>
      /// Each picker update recolours the grips that are selected at that moment, starting from the
      /// snapshot; once a press has cleared the snapshot, further updates do nothing.
      /// </summary>
      private void ColourChanged(ColourPicker picker)
      {
        var grad = this._gradientBeforeChange;
        if (grad == null) return;
        var grips = grad.ToGripArray();

        for (var i = 0; i < grips.Length; ++i)
        {
          if (this.Owner._selection.Contains(grips[i].Id))
            grips[i] = grips[i].WithColour(picker.CurrentColour);
        }

        this.Owner.ModifiedGradient = new GripGradient(this._gradientBeforeChange.Progression, this._gradientBeforeChange.Space, grips);

        this.Owner.GradientChanged?.Invoke(this, EventArgs.Empty);
      }
      public override Response KeyDown(KeyEventArgs e)
      {
        switch (e.Key)
        {
          case Keys.Delete:
          case Keys.Backspace:
          {
            // Keeps only unselected grips and clears the selection; if nothing is left, a single
            // grey grip is placed at the middle of IntrinsicDomain, so a domain of (0, 1) gets one
            // grip at 0.5 and the gradient never ends up empty.
            var unselected = new List<GradientGrip>();
            for (var i = 0; i < this.Owner.ModifiedGradient.GripCount; ++i)
            {
              if (!this.Owner._selection.Contains(this.Owner.ModifiedGradient[i].Id))
                unselected.Add(this.Owner.ModifiedGradient[i]);
            }
            this.Owner._selection.Clear();

            if (unselected.Count == 0) unselected.Add(new GradientGrip(0.5 * this.Owner.ModifiedGradient.IntrinsicDomain.Item1 +  0.5 * this.Owner.ModifiedGradient.IntrinsicDomain.Item2, Colors.Gray));
            this.Owner.ModifiedGradient = new GripGradient(this.Owner.ModifiedGradient.Progression, this.Owner.ModifiedGradient.Space, unselected.ToArray());
            this.Owner.GradientChanged?.Invoke(this, EventArgs.Empty);
            return Response.Handled;
          }
          // Switches to Gaussian interpolation.
          case Keys.G:
            this.Owner.ModifiedGradient = this.Owner.ModifiedGradient.WithInterpolation(Progression.Gaussian);
            this.Owner.GradientChanged?.Invoke(this, EventArgs.Empty);
            return Response.Handled;
          // Mirrors the Right arrow with a negative running offset.
          case Keys.Left:
            if (this._mode == Mode.None) { this._gradientBeforeChange = this.Owner.ModifiedGradient; this._keyShift = 0.0; }
            this._keyShift -= 0.01;
            this.MoveSelectedGrips(this._keyShift, false);
            return Response.Handled;
          case Keys.Right:
            // While a grip is held, _keyShift is a running total that MoveSelectedGrips applies
            // to the captured gradient. Three presses give an offset of 0.03, not three separate
            // 0.01 moves. MouseUp sets it back to zero; without a press each key moves from the
            // current gradient.
            if (this._mode == Mode.None) { this._gradientBeforeChange = this.Owner.ModifiedGradient; this._keyShift = 0.0; }
            this._keyShift += 0.01;
            this.MoveSelectedGrips(this._keyShift, false);
            return Response.Handled;
          default: return Response.Ignored;
        }
      }

      /// <summary>
      /// Offsets are always applied to _gradientBeforeChange, not to the current gradient. A drag's
      /// dx is therefore the total distance from the press point, and repeated calls do not build
      /// up.
      /// </summary>
      private void MoveSelectedGrips(double dx, bool snap)
      {
        // Snapping is used only for mouse drags; key nudges pass false and move by exact steps.
        // The snap takes the parameter as x with y set to 0, and only the snapped x is kept.
        var grips = this._gradientBeforeChange.ToGripArray();
        var snapping = snap ? this.Owner.SnapSpace : null;

        for (var i = 0; i < grips.Length; ++i)
        {
          var grip = grips[i];
          if (this.Owner._selection.Contains(grip.Id))
          {
            var param = grip.Parameter + dx;
            if (snapping != null)
            {
              var y = 0.0;
              snapping.Snap(param, 0.0, out param, out y, out var ystring);
            }
            grips[i] = grip.WithParameter(param);
          }
        }

        // The new gradient keeps the snapshot's progression and space.
        this.Owner.ModifiedGradient = new GripGradient(this._gradientBeforeChange.Progression, this._gradientBeforeChange.Space, grips);
      }
    }
    #endregion
  }
}
