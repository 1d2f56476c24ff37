/*
 * Draws one crystal as an interactive 3D preview, with an optional fading grid behind it and a
 * floating "Crystal" button that opens a menu of every crystal that loads. A mouse press records
 * the start point and a snapshot of the rotation. While that snapshot is valid, each mouse move
 * sets the rotation to the snapshot plus the rotation from the start point to the cursor, and
 * mouse up clears the snapshot. The draw handler turns the rotation, inner bounds and perspective
 * into CrystalTransform, then draws the grid and the transformed crystal using their animated
 * opacity and colour.
 */
using System;
using Eto.Forms;
using Eto.Drawing;
using Rhino.Geometry;
using Rhino.Display;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.Display;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Crystallography
{
  public sealed class CrystalControl : FlexControl
  {
    #region Statics

    /// <summary>
    /// The same colour array is used for both colour arguments of the shared button icon.
    /// </summary>
    static readonly Color[] _iconColours = new[] { Colors.LightBlue, Colors.SteelBlue, Colors.MidnightBlue, Colors.SteelBlue, Colors.LightBlue, Colors.AliceBlue };
    static readonly IIcon _icon = StandardIcons.ColourCrystal(Colors.White, _iconColours, _iconColours);

    #endregion

    Crystal _crystal;
    PointF _mouseDown;
    /// <summary>
    /// The rotation currently shown; it starts empty and changes only while a drag is in progress.
    /// </summary>
    RotationF _rotation = RotationF.Empty;
    /// <summary>
    /// This is Unset when no drag is active, and the move handler checks it for that; during a drag
    /// it holds the rotation from the moment the mouse was pressed.
    /// </summary>
    RotationF _rotationCache = RotationF.Unset;
    Animated<float> _gridUx;
    Animated<Color> _colourUx;

    public CrystalControl() : this(null, Colors.Gray, true, true) { }

    public CrystalControl(string defaultCrystal, Color colour, bool showGrid, bool showButton)
    {
      if (string.IsNullOrWhiteSpace(defaultCrystal))
        defaultCrystal = "Geodesic";

      // If the named crystal fails to load, the first name in CrystalNames that does load is used
      // instead; if none load, _crystal stays null and the transform, draw and menu code all
      // handle that.
      _crystal = Crystal.TryLoadCrystal(defaultCrystal);
      if (_crystal is null)
      {
        foreach (string crystal in Crystal.CrystalNames)
        {
          _crystal = Crystal.TryLoadCrystal(crystal);
          if (_crystal is not null)
            break;
        }
      }

      // Pan and zoom are turned off; mouse drags on this control go to the rotation handlers
      // instead.
      AllowPan = false;
      AllowZoom = false;
      Perspective = 0.15;

      // Animations
      _gridUx = Animators.Finished(showGrid ? 1f : 0f, Duration.Normal, Motion.Linear);
      _colourUx = Animators.Finished(colour, Duration.Normal, Motion.Linear);

      // Buttons
      FloatingButtons.Add(FloatingPosition.TopRight, "Crystal", null, null, _icon, CrystalButtonOnClick);

      if (showButton)
        FloatingButtons.Show("Crystal");
      else
        FloatingButtons.Hide("Crystal");

      // Handlers
      Draw += OnDraw;
      MouseUp += OnMouseUp;
      MouseDown += OnMouseDown;
      MouseMove += OnMouseMove;
      MouseLeave += OnMouseLeave;
    }

    public bool ShowCrystalButton
    {
      get
      {
        var button = FloatingButtons["Crystal"];
        // A button that is still in its Showing state already counts as visible.
        return button.State is FloatingState.Showing
                            or FloatingState.Normal;
      }
      set
      {
        if (value)
          FloatingButtons.Show("Crystal");
        else
          FloatingButtons.Hide("Crystal");
      }
    }

    public bool ShowCrystalGrid
    {
      // Reads Value1 of the grid animation, not the opacity currently drawn.
      get => _gridUx.Value1 >= 1f;
      set
      {
        // The new target is applied with += on the animated value, and Invalidate then requests a
        // redraw so the change is drawn.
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
        if (_crystal is null)
          return Transform.Identity;

        // Moves the crystal down by 40% of its bounds' Z extent before the rotation is applied;
        // for example, a Z extent of 2 gives a shift of -0.8.
        var translation = Transform.Translation(0, 0, -0.4 * _crystal.Bounds.Diagonal.Z);
        return _rotation.ToTransform(0, 90, InnerBounds, _crystal.Bounds.Diagonal.Length, Perspective) * translation;
      }
    }

    public Crystal Shape
    {
      get => _crystal;
      set
      {
        // Null and the crystal already shown are both ignored without a redraw, so a null command
        // parameter cannot clear the shape.
        if (value is null)
          return;
        else if (ReferenceEquals(value, _crystal))
          return;

        _crystal = value;
        Invalidate();
      }
    }

    Response CrystalButtonOnClick(FloatingButton floatingButton, MouseEventArgs mouseEventArgs)
    {
      // The menu is rebuilt on every click, so each crystal is loaded again and its check mark
      // reflects the current crystal.
      var menu = new ContextMenu();
      var course = _crystal?.Name;

      foreach (string crystal in Crystal.CrystalNames)
      {
        var load = Crystal.TryLoadCrystal(crystal);
        if (load is not null)
        {
          // Items are matched by name, not by instance; when no crystal is set, course is null and
          // no item is checked.
          bool check = load.Name.Equals(course);
          // Each item is inserted at index 0, so the menu lists the crystals in the reverse of
          // CrystalNames order.
          menu.Items.Add(Cmd.CreateCheck(load.Name, load.Info, check, LoadCrystal, load), 0);
        }
      }

      if (menu.Items.Count > 0)
        menu.Show(this);

      return Response.Handled;
    }

    void LoadCrystal(object sender, EventArgs e)
    {
      if (sender is Command command)
        Shape = command.CommandParameter as Crystal;
    }

    void OnMouseDown(object sender, MouseEventArgs e)
    {
      var p = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
      // Start point and rotation snapshot are stored in content coordinates, and the move handler
      // measures the drag against them.
      _mouseDown = p;
      _rotationCache = _rotation;
      Invalidate();
    }

    void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (_rotationCache.IsValid)
      {
        var p = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
        var r = new RotationF(_mouseDown, p);
        // The drag rotation is recomputed from the press point each time, not added step by step,
        // so small errors do not build up during a long drag.
        _rotation = _rotationCache + r;
        Invalidate();
      }
    }

    void OnMouseUp(object sender, MouseEventArgs e)
    {
      // End of a rotate operation
      _rotationCache = RotationF.Unset;
      Invalidate();
    }

    void OnMouseLeave(object sender, MouseEventArgs e)
    {
      Invalidate();
    }

    void OnDraw(object sender, ControlDrawEventArgs e)
    {
      e.Graphics.Control.Clear(Color.FromArgb(220, 220, 220, 255));

      var x = CrystalTransform;

      // At an opacity of exactly 0 the grid is skipped altogether.
      float alpha = Animate(_gridUx);
      if (alpha > 0f)
      {
        var colour = new Color(0, 0, 0, alpha);
        e.Graphics.Content.DrawFading3DGrid(colour, 1f, 10, 2f, x);
      }

      if (_crystal is not null)
      {
        var colour = Animate(_colourUx);
        // Both curve styles use the fill colour darkened by 0.3 and the same width; one is solid
        // and the other dashed.
        var guiseA = new GuiseCurve(colour.Darken(0.3f), 2, Dashes.Solid);
        var guiseB = new GuiseCurve(colour.Darken(0.3f), 2, Dashes.Medium);
        var material = new DisplayMaterial(colour.ToGdi(), 0.0);
        var render = _crystal.Transform(x);
        render.Render(e.Graphics.Content, material, guiseA, guiseB);
      }

      if (!Enabled)
        e.Graphics.Control.FillMotif(InnerBounds, MotifFlavour.Lines, MotifStrength.Medium, new Color(0f, 0f, 0f, 0.25f));
    }
  }
}
