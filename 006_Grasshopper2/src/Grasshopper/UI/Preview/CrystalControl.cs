/*
 * An interactive preview panel that shows a Crystal the user can rotate by dragging, over an
 * optional fading 3D grid and in an animated colour. A floating "Crystal" button opens a menu of
 * every loadable crystal, and choosing one replaces the shape. Mouse down records the press point
 * and caches the current rotation. Mouse move sets the rotation to the cached value plus the drag
 * delta, and mouse up clears the cache. Each draw computes CrystalTransform, transforms the
 * crystal into a new instance and renders it.
 */
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon.Vector;

namespace Grasshopper.UI.Preview;

public sealed class CrystalControl : FlexControl
{
  #region Static fields

  /// <summary>
  /// The same colour list is passed for both colour arguments of the icon.
  /// </summary>
  private static readonly Color[] _iconColours =
  {
    Colors.LightBlue, Colors.SteelBlue, Colors.MidnightBlue,
    Colors.SteelBlue, Colors.LightBlue, Colors.AliceBlue
  };

  private static readonly Icon.IIcon _icon =
    Icon.StandardIcons.ColourCrystal(Colors.White, _iconColours, _iconColours);

  #endregion

  #region Instance fields and initialisation

  /// <summary>
  /// Stays null if no crystal could be loaded; the transform and draw code both check for this.
  /// </summary>
  private Crystal? _crystal;

  private PointF _mouseDown;

  /// <summary>
  /// Setters push new targets with +=, and OnDraw samples the current values through Animate.
  /// </summary>
  private Animated<float> _gridUx;
  private Animated<Color> _colourUx;

  public CrystalControl()
    : this(null, Colors.Gray, true, true)
  {
  }

  public CrystalControl(string? defaultCrystal, Color colour, bool showGrid, bool showButton)
  {
    // A blank name falls back to "Geodesic". If that fails to load, each listed crystal is tried
    // in turn and the first that loads is used.
    if (string.IsNullOrWhiteSpace(defaultCrystal)) defaultCrystal = "Geodesic";
    _crystal = Crystal.TryLoadCrystal(defaultCrystal);
    if (_crystal is null)
      foreach (var name in Crystal.CrystalNames)
      {
        _crystal = Crystal.TryLoadCrystal(name);
        if (_crystal is not null) break;
      }

    AllowPan = false;
    AllowZoom = false;
    Perspective = 0.15;

    _gridUx = Animators.Finished(showGrid ? 1f : 0f, Duration.Normal, Motion.Linear);
    _colourUx = Animators.Finished(colour, Duration.Normal, Motion.Linear);

    // Registered under the key "Crystal", which ShowCrystalButton and the show/hide calls use to
    // find it.
    FloatingButtons.Add(FloatingPosition.TopRight,
      "Crystal",
      null,
      null,
      _icon,
      CrystalButtonOnClick,
      null,
      null);

    if (showButton)
      FloatingButtons.Show("Crystal");
    else
      FloatingButtons.Hide("Crystal");

    Draw += OnDraw;
    MouseUp += OnMouseUp;
    MouseDown += OnMouseDown;
    MouseMove += OnMouseMove;
    MouseLeave += OnMouseLeave;
  }

  #endregion

  #region Properties

  public bool ShowCrystalButton
  {
    get
    {
      var button = FloatingButtons["Crystal"];
      // The button counts as shown while in the Showing or Normal state.
      return button.State == FloatingState.Showing || button.State == FloatingState.Normal;
    }
    set
    {
      if (value)
        FloatingButtons.Show(new[] { "Crystal" });
      else
        FloatingButtons.Hide(new[] { "Crystal" });
    }
  }

  public bool ShowCrystalGrid
  {
    // Returns true only once Value1 has reached 1.
    get => _gridUx.Value1 >= 1f;
    set
    {
      if (value)
        _gridUx += 1f;
      else
        _gridUx += 0f;

      Invalidate();
    }
  }

  public Color CrystalColour
  {
    get => _colourUx.Value1;
    set
    {
      _colourUx += value;
      Invalidate();
    }
  }

  public double Perspective { get; set; }

  public Transform CrystalTransform
  {
    get
    {
      if (_crystal is null) return Transform.Identity;

      // Lowers the crystal by 0.4 of its box height; a box 10 tall gives a Z shift of -4. Because
      // the shift is the right-hand factor, it is applied before the rotation.
      var shift = Transform.Translation(0, 0, -0.4 * _crystal.Bounds.Diagonal.Z);
      return _rotation.ToTransform(0, 90, InnerBounds, _crystal.Bounds.Diagonal.Length, Perspective) * shift;
    }
  }

  public Crystal? Shape
  {
    get => _crystal;
    set
    {
      // A null value is ignored, and assigning the current instance again does not trigger a
      // redraw.
      if (value is null) return;
      if (ReferenceEquals(value, _crystal)) return;

      _crystal = value;
      Invalidate();
    }
  }

  #endregion

  #region Event handlers

  private Response CrystalButtonOnClick(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
  {
    var menu = new ContextMenu();

    // Null when no crystal is loaded, so no menu item will be marked as active.
    var name = _crystal?.Name;

    foreach (var option in Crystal.CrystalNames)
    {
      // Shapes already loaded come from the cache. Shapes that fail to load are left out of the
      // menu.
      var shape = Crystal.TryLoadCrystal(option);
      if (shape is null) continue;

      var isActive = shape.Name.Equals(name);
      menu.Items.Add(Cmd.CreateCheck(shape.Name, shape.Info, isActive, LoadCrystal, shape));
    }

    // An empty menu is not shown, but the click is still reported as handled.
    if (menu.Items.Count > 0)
      menu.Show(this);
    return Response.Handled;
  }

  private void LoadCrystal(object? sender, EventArgs e)
  {
    // If the command parameter is not a Crystal, the cast yields null, and the Shape setter
    // ignores null.
    if (sender is Command cmd) Shape = cmd.CommandParameter as Crystal;
  }

  #endregion

  #region Mouse control

  private RotationF _rotation = RotationF.Empty;
  /// <summary>
  /// Holds the rotation at the moment of the press. It is Unset while no drag is in progress, and
  /// OnMouseMove checks this.
  /// </summary>
  private RotationF _rotationCache = RotationF.Unset;

  private void OnMouseDown(object? sender, MouseEventArgs e)
  {
    var pt = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);

    _mouseDown = pt;
    _rotationCache = _rotation;

    Invalidate();
  }

  private void OnMouseMove(object? sender, MouseEventArgs e)
  {
    if (_rotationCache.IsValid)
    {
      var pt = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);

      // The delta is measured from the press point, not the previous move. It is added to the
      // cached start rotation, so moves do not accumulate drift.
      var delta = new RotationF(_mouseDown, pt);
      _rotation = _rotationCache + delta;
      Invalidate();
    }
  }

  private void OnMouseUp(object? sender, MouseEventArgs e)
  {
    _rotationCache = RotationF.Unset;
    Invalidate();
  }

  private void OnMouseLeave(object? sender, MouseEventArgs e)
  {
    Invalidate();
  }

  #endregion

  #region Render

  private void OnDraw(object? sender, ControlDrawEventArgs e)
  {
    e.Graphics.Control.Clear(Color.FromArgb(220, 220, 220, 255));

    var a = CrystalTransform;

    // The grid is skipped entirely once its animated alpha reaches zero.
    var gridAlpha = Animate(_gridUx);
    if (gridAlpha > 0f)
      e.Graphics.Content.DrawFading3DGrid(new Color(0f, 0f, 0f, gridAlpha), 1f, 10, 2f, a);

    if (_crystal is not null)
    {
      var c1 = Animate(_colourUx);
      var edges = CurveSemblance.CreateSimple(c1.Darken(0.3f), 2.0f, Dashes.Solid);
      var hedges = CurveSemblance.CreateSimple(c1.Darken(0.3f), 2.0f, Dashes.Medium);
      var colour = new DisplayMaterial(c1.ToGdi(), 0);

      // A transformed copy is made on every draw; the stored crystal itself is never changed.
      _crystal.Transform(a).Render(e.Graphics.Content, colour, edges, hedges);
    }

    // When the control is disabled, a line pattern is drawn over it.
    if (!Enabled)
      e.Graphics.Control.FillMotif(InnerBounds, MotifFlavour.Lines, MotifStrength.Medium, new Color(0, 0, 0, 0.25f));
  }

  #endregion
}
