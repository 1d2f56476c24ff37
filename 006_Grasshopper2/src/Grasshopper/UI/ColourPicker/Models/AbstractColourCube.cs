using System;
using Rhino.Geometry;

using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Geometry.SpatialTree;
using Grasshopper.Imaging;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Icon;
using System.Diagnostics.CodeAnalysis;

namespace Grasshopper.UI.ColourPicker.Models
{
  /// <summary>
  /// Abstracts a UI element that renders colour elements as a 3D colour cube.
  /// </summary>
  public abstract class AbstractColourCube : IColourSpace
  {
    /// <summary>
    /// Maps a certain point on the colour cube to a certain colour.
    /// </summary>
    /// <param name="point">Location on a 3D cube within [0, 1] bounds in all dimensions.</param>
    /// <returns>A colour mapped to a certain X and Z locations within the Y slice.</returns>
    protected abstract Colour ToColour(Point4d point);

    /// <summary>
    /// Maps a certain colour to a 3D coordinate in the colour cube.
    /// </summary>
    /// <param name="colour">Model colour.</param>
    /// <returns>A 3D coordinate in colour cube.</returns>
    protected abstract Point4d ToPoint(Colour colour);

    /// <inheritdoc cref="IColourSpace.Icon"/>
    public abstract IIcon Icon { get; }

    /// <summary>
    /// The format with which to display number value differences. The format shoud take
    /// into account that basis values will have different magnitude across models. If
    /// unsure what the format should be, provide an empty string.
    /// </summary>
    public abstract string Format { get; }

    /// <summary>
    /// Filters all colours in CIELab using the specified colour mask.
    /// </summary>
    /// <remarks>
    /// Relevant for stock colours only.
    /// </remarks>
    public abstract NamedPalette Filter { get; set; }

    /// <summary>
    /// Retrieves the values for current channels stored in the colour model.
    /// </summary>
    /// <param name="channel1">Returns the value of the first channel.</param>
    /// <param name="channel2">Returns the value of the second channel.</param>
    /// <param name="channel3">Returns the value of the third channel.</param>
    public abstract void GetChannels(out UiNumber channel1,
                                     out UiNumber channel2,
                                     out UiNumber channel3);

    /// <summary>
    /// Changes the members which are going to be used as channels in the colour model.
    /// The channels can be re-arranged randomly. If a particular channel is not being
    /// displayed, specify <see langword="null"/> for that channel.
    /// </summary>
    /// <param name="channel1">A non-<see langword="null"/> name of the first channel.</param>
    /// <param name="channel2">A non-<see langword="null"/> name of the second channel.</param>
    /// <param name="channel3">A non-<see langword="null"/> name of the third channel.</param>
    public abstract void SetChannels(UiNumber channel1,
                                     UiNumber channel2,
                                     UiNumber channel3);

    /// <summary>
    /// Provide access to a texture that is displayed on the cube face. This method
    /// is called during drawing operations so the user does not need to guarantee
    /// that the returned texture MUST contain a valid graphics object. It is the
    /// responsibility of the user to generate the right texture for the specified
    /// <see cref="Slice"/>.
    /// </summary>
    /// <returns>A multi-resolution texture.</returns>
    protected abstract IMultiResolutionTexture GetTexture();

    /// <inheritdoc cref="IColourSpace.Coordinate"/>
    public Point4d Coordinate { get; private set; }

    /// <inheritdoc cref="IColourSpace.Nomen"/>
    public Nomen Nomen { get; }

    /// <inheritdoc cref="IColourSpace.Colour"/>
    public Colour Colour { get; private set; }

    /// <inheritdoc cref="IColourSpace.Cube"/>
    public Eto.Drawing.BoxFAxo Cube { get; private set; }

    /// <inheritdoc cref="IColourSpace.Slice"/>
    public Eto.Drawing.RectangleF Slice { get; private set; }

    /// <inheritdoc cref="IColourSpace.Pivot"/>
    public Eto.Drawing.PointF Pivot => this.Slice.PointAt(0f + (float)this.Coordinate.X,
                                                          1f - (float)this.Coordinate.Z);

    /// <inheritdoc cref="IColourSpace.Zoom"/>
    public float Zoom { get; private set; }

    /// <inheritdoc/>
    protected AbstractColourCube(Nomen nomen, Point4d point, Colour colour)
    {
      // All four coordinates are clamped to [0, 1], the range that ToColour and Pivot expect.
      point.X = point.X.Clip(0d, 1d);
      point.Y = point.Y.Clip(0d, 1d);
      point.Z = point.Z.Clip(0d, 1d);
      point.W = point.W.Clip(0d, 1d);

      this.Coordinate = point;
      this.Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
      this.Colour = colour ?? throw new ArgumentNullException(nameof(colour));
    }

    /// <summary>
    /// Assigns new state of the colour model due to some interaction by the user. This
    /// method does not raise any events when assigning the state.
    /// </summary>
    /// <param name="point">A new 3D sampling point of the colour cube.</param>
    /// <param name="colour">New colour of the model.</param>
    protected void AssignCubeState(Point4d point, Colour colour)
    {
      this.Coordinate = point;
      this.Colour = colour;
    }

    /// <summary>
    /// Specify a new colour to use for the colour model.
    /// </summary>
    public void SetColour(Colour colour)
    {
      var coordinate = this.ToPoint(colour);
      // The new colour is stored only when it maps to a different coordinate. A colour that maps
      // to the current coordinate leaves Colour unchanged.
      if (!coordinate.Equals(this.Coordinate))
        this.AssignCubeState(coordinate, colour);
    }

    /// <summary>
    /// A snapshot taken at mouse-down. Every move is measured against this snapshot rather than the
    /// previous move, so a drag never accumulates drift.
    /// </summary>
    private class MouseRecord
    {
      /// <summary>
      /// Cube where the mouse-down was logged.
      /// </summary>
      public Eto.Drawing.BoxFAxo Cube { get; set; }

      /// <summary>
      /// Coordinate where the mouse-down was logged.
      /// </summary>
      public Point4d Coordinate { get; set; }

      /// <summary>
      /// Location where the mouse-down happened.
      /// </summary>
      public Eto.Drawing.PointF Down { get; set; }

      /// <summary>
      /// Flag set to <see langword="true"/> when the user has pressed mouse down within the pivot.
      /// </summary>
      public bool DragPivot { get; set; }

      /// <summary>
      /// Flag set to <see langword="true"/> when the user has pressed mouse down within the slice.
      /// </summary>
      public bool DragSlice { get; set; }
    }

    object IColourSpace.RespondToMouseDown(Eto.Drawing.PointF mouse,
                                           Eto.Forms.MouseButtons buttons)
    {
      // Cube stays empty until Draw has run at least once, so no hit test is possible before the
      // first paint.
      var cube = this.Cube;
      if (cube.IsEmpty)
        return null;

      // Determine which parts of the colour model are being manipulated.
      float distanceSquared = this.Pivot.Distance(mouse);
      // The pivot is tested first, so it wins over the slice when both are within reach. Each hit
      // test passes if the distance is within the tolerance either as measured or once scaled by
      // Zoom.
      if (distanceSquared <= 8f || distanceSquared * this.Zoom <= 8f)
        return new MouseRecord
        {
          Cube = cube,
          Down = mouse,
          Coordinate = this.Coordinate,
          DragPivot = true,
          DragSlice = false
        };

      // Just in case user slipped slightly away from the pivot, check the slice as well.
      float scaledDistance = (float)this.Slice.DistanceTo(mouse);
      // The slice is the fallback target and has a tighter tolerance of 3 units.
      if (scaledDistance <= 3f | scaledDistance * this.Zoom <= 3f)
        return new MouseRecord
        {
          Cube = cube,
          Down = mouse,
          Coordinate = this.Coordinate,
          DragPivot = false,
          DragSlice = true
        };

      // Not a valid descriptor
      return null;
    }

    void IColourSpace.RespondToMouseMove(object mouseRecord,
                                         Eto.Drawing.PointF mouse,
                                         Eto.Forms.MouseButtons buttons,
                                         Eto.Forms.Keys keys)
    {
      if (mouseRecord is MouseRecord drag)
      {
        // If the user is dragging the pivot around, evaluate using coordinate cube.
        if (drag.DragPivot)
        {
          // Both deltas are in screen units, measured from the mouse-down point.
          double dRx = mouse.X - drag.Down.X; // distance along X coordinate axis - moved in screen XY
          double dRy = mouse.Y - drag.Down.Y; // distance slong Y coordinate axis - moved in screen XY

          // When the Shift key is pressed, snap to either X
          // or Y axis based on which axis contains the greater movement.
          if (keys == Eto.Forms.Keys.Shift)
          {
            // Snapping happens only when Shift is pressed on its own; Shift combined with any
            // other modifier does not snap.
            if (Math.Abs(dRx) > Math.Abs(dRy))
              dRy = 0;
            else
              dRx = 0;
          }

          // Scale movement in X and Y axes according to the size of the edge of
          // the colour cube (these are all scaled units and not device pixels). The
          // colour cube size should be the same for X and Y.
          dRx /= drag.Cube[0].Distance(drag.Cube[1]);
          // The sign is flipped because screen Y grows downward while Z grows upward. With a 200
          // unit edge, moving the mouse 50 units up adds 0.25 to Z.
          dRy /= -drag.Cube[0].Distance(drag.Cube[4]);

          // Slide the pivot around within the coordinate cube according to the movement
          // of the mouse by the user. Different zoom levels impose a different step length
          // onto the pivot (since it is bound to [0, 1] coordinates).
          var coordinate = drag.Coordinate;
          // The drag deltas are added to the coordinate saved at mouse-down, not to the current
          // coordinate.
          coordinate.X += dRx;
          coordinate.Z += dRy;
          coordinate.X = coordinate.X.Clip(0d, 1d);
          coordinate.Z = coordinate.Z.Clip(0d, 1d);

          // Re-assign the colour model colour and trigger appropriate events.
          if (coordinate != this.Coordinate)
            this.AssignCubeState(coordinate, this.ToColour(coordinate));
        }

        // If the user is dragging the slice around, evaluate along the Y axis
        // and synchronise coordinates along X and Z axes.
        if (drag.DragSlice)
        {
          // The only left to do is to find the distance between two locations along
          // the Y axis. We do this by creating a line between two continuous points
          // in the coordinate cube, finding the closest point of the line to the
          // passed in mouse location, remapping that point to [0, 1] coordinate
          // space, and comparing this point with the pivot override point.
          var line = new Line(drag.Cube[0].X, drag.Cube[0].Y, 0.0,
                              drag.Cube[3].X, drag.Cube[3].Y, 0.0);

          // Both the mouse-down point and the current mouse point are projected onto the screen
          // image of the edge from cube[0] to cube[3]. Because that line spans exactly the cube
          // edge, a difference in its parameter is a difference in Y on the [0, 1] scale.
          double value = line.ClosestParameter(new Locus(drag.Down.X, drag.Down.Y, 0.0));
          double delta = line.ClosestParameter(new Locus(mouse.X, mouse.Y, 0.0)) - value;

          // Slide the pivot around within the coordinate cube according to the movement
          // of the mouse by the user. Different zoom levels impose a different step length
          // onto the pivot (since it is bound to [0, 1] coordinates).
          var coordinate = drag.Coordinate;
          // A drag along the slice changes only Y; X, Z and W keep their mouse-down values.
          coordinate.Y += delta;
          coordinate.Y = coordinate.Y.Clip(0d, 1d);

          // Re-assign the colour model colour and trigger appropriate events.
          if (coordinate != this.Coordinate)
            this.AssignCubeState(coordinate, this.ToColour(coordinate));
        }
      }
    }

    void IColourSpace.RespondToMouseUp(object motionData,
                                       Eto.Drawing.PointF mouse,
                                       Eto.Forms.MouseButtons buttons,
                                       Eto.Forms.Keys keys)
    {
    }

    [SuppressMessage("Style", "IDE0090:Use 'new(...)'", Justification = "Repeated types.")]
    private static Eto.Drawing.PointF[] CreateCubeDropShadow(Eto.Drawing.BoxFAxo cube)
    {
      // Width of the drop shadow should be 72% of the cube.
      float size = cube[1].X - cube[0].X;
      // The shadow proportions are fixed fractions of the cube's screen width. For a width of 180:
      // dx = 130, dy = 30, Dx = 160, Dy = 60.
      float dx = size * 0.72222221f;
      float dy = size * 0.16666667f;

      float Dx = size * 0.88888889f;
      float Dy = size * 0.33333334f;

      return new Eto.Drawing.PointF[]
      {
        cube[0],
        cube[0] + new Eto.Drawing.SizeF(dx, - dy),
        cube[0] + new Eto.Drawing.SizeF(Dx, - Dy),
        cube[7],
        cube[4],
      };
    }

    [SuppressMessage("Style", "IDE0090:Use 'new(...)'", Justification = "Repeated types.")]
    private static Eto.Drawing.PointF[] CreateSliceDropShadow(Eto.Drawing.BoxFAxo cube,
                                                              Eto.Drawing.RectangleF slice,
                                                              Eto.Drawing.PointF[] cubeShadow)
    {
      // A slice resting within one unit of the cube bottom casts no shadow, and the caller treats
      // null as nothing to draw.
      if (slice.Bottom >= cube[0].Y - 1.0f)
        return null;

      // The granular data might look a bit weird here, but it has to do with how
      // the specific intersections below are calculated. Feel free to increase
      // the precision to doubles everywhere just to be sure.
      if (slice.Bottom <= cubeShadow[1].Y)
      {
        // slice is inside the drop shadow zone, draw triangular region
        return new Eto.Drawing.PointF[]
        {
          slice.BottomLeft,
          slice.BottomLeft + new Eto.Drawing.SizeF((cube[1].X - cube[0].X) * 0.5555556f, 0.0f),
          slice.TopLeft,
        };
      }
      else
      {
        // m is where the first edge of the cube shadow crosses the slice bottom. M is where a
        // vertical line through m meets a 9/5 sloped line that starts at the slice's top-left
        // corner.
        var m = Intersect(cubeShadow[0], cubeShadow[1], slice.BottomLeft, slice.BottomRight);
        var M = Intersect(m, m + new Eto.Drawing.SizeF(0f, 10.0f), slice.TopLeft, slice.TopLeft + new Eto.Drawing.SizeF(5.0f, 9.0f));

        return new Eto.Drawing.PointF[]
        {
          slice.BottomLeft,
          m,
          M,
          slice.TopLeft,
        };
      }
    }

    private static Eto.Drawing.PointF Intersect(Eto.Drawing.PointF a0, Eto.Drawing.PointF a1, Eto.Drawing.PointF b0, Eto.Drawing.PointF b1)
    {
      var A = new Line(a0.To3d(), a1.To3d());
      var B = new Line(b0.To3d(), b1.To3d());

      Rhino.Geometry.Intersect.Intersection.LineLine
      (
        A,
        B,
        out double aParameter,
        out double bParameter
      );

      // The result is the midpoint of the closest points on the two lines, so a result is still
      // produced when the lines do not exactly meet.
      var valueA = A.PointAt(aParameter);
      var valueB = B.PointAt(bParameter);
      return (0.5 * valueA + 0.5 * valueB).ToPointF();
    }

    /// <summary>
    /// Re-computes the extents of the colour cube and renders it on the screen.
    /// </summary>
    /// <param name="context">Graphics output.</param>
    /// <param name="bounds">Page bounds within which to draw the cube.</param>
    /// <param name="visuals">
    /// Additional information on component visuals. Individual components of the cube
    /// will use only the properties that they are intrinsically interested in.
    /// </param>
    public void Draw(Eto.Drawing.Context context,
                     Eto.Drawing.RectangleF bounds,
                     ColourModelVisuals visuals)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));
      if (visuals == null)
        throw new ArgumentNullException(nameof(visuals));

      // Zoom is kept so later hit tests can scale their tolerances to the zoom in force at the
      // last paint.
      this.Zoom = context.Zoom;

      // Re-bound the cube and the slice within the passed in screen space.
      this.Cube = new Eto.Drawing.BoxFAxo(bounds, scale: 0.25f);
      // Cube and Slice are rebuilt on every paint, and mouse handling always uses the geometry
      // from the most recent Draw.
      this.Slice = this.Cube.YSliceAt((float)this.Coordinate.Y);

      // Render individual components of the wireframe
      this.DrawBackFaces(context, visuals);
      this.DrawDropShadow(context, visuals);
      this.DrawEdgeShadows(context, visuals);
      this.DrawBackEdges(context, visuals);
      this.DrawSlice(context, visuals);
      this.DrawSliceGrid(context, visuals);
      this.DrawSliceEdgeShadows(context, visuals);
      this.DrawSliceDropShadow(context, visuals);
      this.DrawSliceSilhouette(context, visuals);
      this.DrawForeEdges(context, visuals);
      this.DrawCubeSilhouette(context, visuals);
      this.DrawPivotAxes(context, visuals);
      this.DrawPivotAxes(context, visuals);
      this.DrawPivot(context, visuals);
    }

    private void DrawBackFaces(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.PrimaryEdges)
        return;

      context.Graphics.FillPolygon(visuals.BackColour, new[]
      {
        this.Cube[0],
        this.Cube[1],
        this.Cube[2],
        this.Cube[6],
        this.Cube[7],
        this.Cube[4],
      });
    }

    private void DrawDropShadow(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.DirectIllumination)
        return;

      var shadow = CreateCubeDropShadow(this.Cube);
      var mindex = this.Cube[0];
      var maxdex = this.Cube[2];
      // Moving maxdex onto the same height as cube[0] makes the shadow gradient run purely
      // horizontally along the cube's base.
      maxdex.Y = mindex.Y;

      using (var brush = new Eto.Drawing.LinearGradientBrush(
        new Eto.Drawing.Color(0.04f, 0.04f, 0.45f, visuals.ShadowStrengthDark),
        new Eto.Drawing.Color(0.04f, 0.04f, 0.45f, visuals.ShadowStrengthLight),
        mindex,
        maxdex)
      { Wrap = Eto.Drawing.GradientWrapMode.Pad})
      {
        context.Graphics.FillPolygon(brush, shadow);
      }
    }

    private void DrawSliceDropShadow(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.DirectIllumination)
        return;

      // Create cube drop shadow first.
      var cubeDropShadow = CreateCubeDropShadow(this.Cube);

      // Now we can create the slice drop shadow with cube as aid.
      var sliceDropShadow = CreateSliceDropShadow(this.Cube, this.Slice, cubeDropShadow);
      if (sliceDropShadow == null || sliceDropShadow.Length < 2)
        return;

      var mindex = this.Cube[0];
      var maxdex = this.Cube[2];
      maxdex.Y = mindex.Y;

      using (var brush = new Eto.Drawing.LinearGradientBrush(
        new Eto.Drawing.Color(0.04f, 0.04f, 0.45f, visuals.ShadowStrengthDark),
        new Eto.Drawing.Color(0.04f, 0.04f, 0.45f, visuals.ShadowStrengthLight),
        mindex,
        maxdex)
      { Wrap = Eto.Drawing.GradientWrapMode.Pad})
      {
        context.Graphics.FillPolygon(brush, sliceDropShadow);
      }
    }

    private void DrawEdgeShadows(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.IndirectIllumination)
        return;

      // The edge shadow has the following dimensions:
      var d  = 0.1f  * (this.Cube[1].X - this.Cube[0].X);
      // The diagonal shadows use 0.75 of the straight shadow width, so the fore-edge shadows
      // extend about as far as the back-edge ones.
      var dx = d * 0.75f;

      // Back edges causing shadows from direct illumination.
      DrawEdgeShadow(context.Graphics, this.Cube[3], this.Cube[0], new Eto.Drawing.SizeF(0.0f, -d));
      DrawEdgeShadow(context.Graphics, this.Cube[3], this.Cube[0], new Eto.Drawing.SizeF( d, 0.0f));

      // Fore edges causing shadows from relative illumination.
      DrawEdgeShadow(context.Graphics, this.Cube[3], this.Cube[2], new Eto.Drawing.SizeF(-dx, dx));
      DrawEdgeShadow(context.Graphics, this.Cube[3], this.Cube[2], new Eto.Drawing.SizeF(0.0f, -d));

      DrawEdgeShadow(context.Graphics, this.Cube[3], this.Cube[7], new Eto.Drawing.SizeF( d, 0.0f));
      DrawEdgeShadow(context.Graphics, this.Cube[3], this.Cube[7], new Eto.Drawing.SizeF(-dx, dx));
    }

    private void DrawBackEdges(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.SecondaryEdges)
        return;

      using (var pen = new Eto.Drawing.Pen(visuals.SecondaryEdgeColour, 1.0f))
      {
        pen.DashStyle = new Eto.Drawing.DashStyle(3f, new[] { 2.0f, 2.0f });

        context.Graphics.DrawLine(pen, this.Cube[3], this.Cube[2]);
        context.Graphics.DrawLine(pen, this.Cube[3], this.Cube[7]);
        context.Graphics.DrawLine(pen, this.Cube[3], this.Cube[0]);
      }
    }

    private void DrawSlice(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.Texture)
        return;

      // Slice components will be rendered with alpha enabled only if transparency is needed.
      float alpha = 1.0f;
      if (visuals.Transparency)
      {
        // The slice's opacity comes from the W coordinate. Values above 0.995 snap to fully opaque
        // and values below 0.01 snap to fully transparent.
        alpha = (float)this.Coordinate.W;

        // Let opaque objects draw fast since we're blending either way.
        if (alpha > 0.995f)
          alpha = 1.0f;

        // Absolutely transparent object will not be rendered (NOP)
        if (alpha < 0.01f)
          alpha = 0.0f;

        // Dirty check and small repaint just to see the alpha in action.
        if (alpha < 1.0f)
          context.Graphics.FillRectangle(new Eto.Drawing.Color(1f, 1f, 1f, 0.20f), this.Slice);
      }

      var imt = this.GetTexture();

      // If texture's quality is less than 'Pretty', it is recommended to re-draw
      // when the opportunity arises.
      if (imt.Quality != MultiResolutionQuality.Pretty)
        visuals.RedrawRequired = true;

      var bmp = imt.Texture;
      context.Graphics.DrawImageWithPadding(bmp, alpha, this.Slice, imt.Padding);
    }

    private void DrawSliceGrid(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.PrimaryGrid)
        return;

      // Don't draw grid if there's no texture
      if (!visuals.Texture)
        return;

      // Primary grid consists only of dividers for quarter cuts.
      using (var pen = new Eto.Drawing.Pen(visuals.PrimaryGridColour, 1.0f))
      {
        // i = 1, 2, 3 gives the divider positions 0.25, 0.5 and 0.75.
        for (int i = 1; i < 4; i++)
        {
          float x = 0.25f * i;

          var l0 = this.Slice.PointAt(0.0f, x);
          var l1 = this.Slice.PointAt(1.0f, x);

          var l2 = this.Slice.PointAt(x, 0.0f);
          var l3 = this.Slice.PointAt(x, 1.0f);

          context.Graphics.DrawLine(pen, l0, l1);
          context.Graphics.DrawLine(pen, l2, l3);
        }
      }

      if (visuals.SecondaryGrid)
      {
        // Secondary grid consists only of dividers for eighth cuts.
        using (var pen = new Eto.Drawing.Pen(visuals.SecondaryGridColour, 1.0f))
        {
          // Odd i gives 0.125, 0.375, 0.625 and 0.875, so the eighth lines never repeat the
          // quarter lines.
          for (int i = 1; i < 8; i += 2)
          {
            float x = 0.125f * i;

            var l0 = this.Slice.PointAt(0.0f, x);
            var l1 = this.Slice.PointAt(1.0f, x);

            var l2 = this.Slice.PointAt(x, 0.0f);
            var l3 = this.Slice.PointAt(x, 1.0f);

            context.Graphics.DrawLine(pen, l0, l1);
            context.Graphics.DrawLine(pen, l2, l3);
          }
        }
      }
    }

    private void DrawSliceEdgeShadows(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.IndirectIllumination)
        return;

      // Don't draw shadows if there's no texture
      if (!visuals.Texture)
        return;

      // The edge shadow has the following dimensions:
      var d = 0.15f * (this.Cube[1].X - this.Cube[0].X) * 0.75f;

      // When slice is rendered, bottom and left edge will shadow cell colours.
      DrawEdgeShadow(context.Graphics, this.Slice.BottomLeft, this.Slice.BottomRight, new Eto.Drawing.SizeF(-d, d));
      DrawEdgeShadow(context.Graphics, this.Slice.BottomLeft, this.Slice.TopLeft, new Eto.Drawing.SizeF(-d, d));
    }

    private void DrawSliceSilhouette(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.PrimaryEdges)
        return;

      // Don't draw silhouette if there's no texture
      if (!visuals.Texture)
        return;

      // Slice component consists only of a rectangle, nothing else.
      context.Graphics.DrawRectangle(visuals.PrimaryEdgeColour, this.Slice);
    }

    private void DrawForeEdges(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.SecondaryEdges)
        return;

      using (var pen = new Eto.Drawing.Pen(visuals.SecondaryEdgeColour, 1.0f))
      {
        context.Graphics.DrawLine(pen, this.Cube[1], this.Cube[5]);
        context.Graphics.DrawLine(pen, this.Cube[4], this.Cube[5]);
        context.Graphics.DrawLine(pen, this.Cube[6], this.Cube[5]);
      }
    }

    private void DrawCubeSilhouette(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.PrimaryEdges)
        return;

      using (var pen = new Eto.Drawing.Pen(visuals.PrimaryEdgeColour, 1.0f))
      {
        context.Graphics.DrawPolygon(pen, new[]
        {
          this.Cube[0],
          this.Cube[1],
          this.Cube[2],
          this.Cube[6],
          this.Cube[7],
          this.Cube[4],
          this.Cube[0],
        });
      }
    }

    private void DrawPivotAxes(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.PivotAxes)
        return;

      float left   = this.Slice.Left;
      float right  = this.Slice.Right;
      float top    = this.Slice.Top;
      float bottom = this.Slice.Bottom;
      float X      = this.Pivot.X;
      float Y      = this.Pivot.Y;

      using (var pen = new Eto.Drawing.Pen(visuals.PrimaryEdgeColour, 1.0f))
      {
        pen.SetDash(2.0f, 2.0f);
        // Each axis is drawn only while the pivot lies strictly inside the slice; a pivot on an
        // edge draws no axis line for that edge.
        if (Y > top  && Y < bottom) context.Graphics.DrawLine(pen, left,  Y, right, Y);
        if (X > left && X < right)  context.Graphics.DrawLine(pen, X, top, X, bottom);
      }
    }

    private void DrawPivot(Eto.Drawing.Context context, ColourModelVisuals visuals)
    {
      if (!visuals.Pivot)
        return;

      // Since we're drawing the pivot, might as well turn the colour alpha off.
      var color = this.Colour.ToEto().ToUiColour(ignoreAlpha: true);
      context.Graphics.DrawColourPivot(color, this.Pivot);
    }

    private static void DrawEdgeShadow(Eto.Drawing.Graphics graphics,
                                       Eto.Drawing.PointF edgeStart, Eto.Drawing.PointF edgeEnd,
                                       Eto.Drawing.SizeF shadow)
    {
      var quad = new Eto.Drawing.PointF[]
      {
        edgeStart,
        edgeStart + shadow,
        edgeEnd + shadow,
        edgeEnd,
      };

      // The gradient runs from the edge start to its closest point on the far side of the quad,
      // which makes the fade perpendicular to the shadow band.
      var A = new Locus(quad[0].X, quad[0].Y, 0.0);
      var B = new Locus(quad[1].X, quad[1].Y, 0.0);
      var C = new Locus(quad[2].X, quad[2].Y, 0.0);
      var l = new LinearSegment(B, C);
      var D = l.ClosestPoint(A);

      var brush = new Eto.Drawing.LinearGradientBrush(
        new Eto.Drawing.Color(red: 0, green: 0, blue: 0, alpha: 0.08f),
        new Eto.Drawing.Color(red: 0, green: 0, blue: 0, alpha: 0.00f),
        new Eto.Drawing.PointF((float)A.X, (float)A.Y),
        new Eto.Drawing.PointF((float)D.X, (float)D.Y)
      )
      {
        // Repeat wrapping is used; for points past D the shading starts over from the dark end.
        Wrap = Eto.Drawing.GradientWrapMode.Repeat
      };

      graphics.FillPolygon(brush, quad);
      brush.Dispose();
    }
  }
}
