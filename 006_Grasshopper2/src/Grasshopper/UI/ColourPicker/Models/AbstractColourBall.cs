/*
 * Lets the user pick a colour by moving a point over a shaded sphere, or by turning the sphere to
 * see other sides of it. Derived classes map colours to a Point4d and back with ToPoint and
 * ToColour, and supply the sphere texture and the channel values; X and Y place the point on the
 * sphere, Z is the value given to the SphereRotation, and W sets the texture's transparency. Draw
 * must run before the mouse handlers do anything, because it records Zoom and lays out Disc,
 * Sphere and Pivot from the given bounds and the current Rotation. A mouse press stores the
 * current state in a MouseRecord. Each later move either drags the point or turns the sphere,
 * working from that stored state, and writes the result through AssignSphereState. One
 * edge-shading bitmap is built on first use and shared by every instance.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Imaging;
using Grasshopper.Imaging.Shaders;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Icon;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Colors = Eto.Drawing.Colors;

namespace Grasshopper.UI.ColourPicker.Models
{
    /// <summary>
    /// Provides an abstract implementation for colour picking within a sphere.
    /// If you wish to implement a new colour model for the picker, derive
    /// something off this class.
    /// </summary>
    public abstract class AbstractColourBall : IColourSpace
    {
        #region IColourSpace properties

        /// <inheritdoc />
        public abstract string Format { get; }

        /// <inheritdoc />
        public abstract IIcon Icon { get; }

        #endregion


        #region protected methods

        /// <summary>
        /// Convert a colour as point in colour space
        /// </summary>
        protected abstract Point4d ToPoint(Colour colour);

        /// <summary>
        /// Convert a point in colour space to a colour
        /// </summary>
        protected abstract Colour ToColour(Point4d point);

        /// <summary>
        /// Supplies the picture painted onto the disc; DrawTexture asks for another redraw while
        /// the texture's quality is below Pretty.
        /// </summary>
        protected abstract IMultiResolutionTexture GetTexture();

        /// <summary>
        /// Initialises a colour space with a specific colour and rotation.
        /// </summary>
        /// <param name="nomen">A sequence of characters identifying this colour space.</param>
        /// <param name="point">Position the point is placed at.</param>
        /// <param name="colour">Colour at the point.</param>
        /// <param name="rotation">Preferred rotation mode. Use null for default.</param>
        protected AbstractColourBall(Nomen nomen, Point4d point, Colour colour, SphereRotation rotation = null)
        {
            // Sanitise all values between [0 and 1].
            point.X = point.X.Clip(0, 1);
            point.Y = point.Y.Clip(0, 1);
            point.Z = point.Z.Clip(0, 1);
            // Point4d is a value type, so these clips change only the local copy, which is then
            // stored as Coordinate.
            point.W = point.W.Clip(0, 1);

            // The null check runs before any property is set, so a failed construction leaves no
            // partial state.
            Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
            Colour = colour;
            Coordinate = point;

            if (rotation == null)
            {
                // Create the standard unit sphere.
                var sphere = new Sphere(Plane.WorldXY, 1);

                // Compute the transformation that algebraically rotates
                // the sphere such that the desired colour is the North pole.
                var pivot = PivotLocation(sphere, point) - Point3d.Origin;
                // Turns the pivot's direction onto +Z. For example, X = 0 and Y = 0.5 give u = 0
                // and v = 0, so the pivot is (1,0,0) and the rotation carries the world X axis
                // onto Z.
                var transform = Transform.Rotation(pivot, Vector3d.ZAxis, Point3d.Origin);
                sphere.Transform(transform);

                // Set projection rotation mode to equator on this location.
                rotation = new SphereRotation(sphere.EquatorialPlane, point.Z);
            }

            if (!point.Z.Equals(rotation.Perpendicular)) // Equality test between rounded numbers.
            {
                // Ensure that perpendicularity is sensible inside this rotation mode.
                rotation = new SphereRotation(rotation.Plane, point.Z);
            }

            // A rotation passed in by the caller also goes through the perpendicular check above,
            // so Rotation.Perpendicular always matches Coordinate.Z once the constructor ends.
            Rotation = rotation;
        }

        /// <summary>
        /// Assigns the sphere's state when moving within the colour space.
        /// </summary>
        /// <param name="point">Position the point is placed at.</param>
        /// <param name="colour">Colour at the point.</param>
        /// <param name="rotation">Preferred rotation mode.</param>
        protected void AssignSphereState(Point4d point, Colour colour, SphereRotation rotation)
        {
            // Only the model state changes here; Disc, Sphere and Pivot keep their old values
            // until the next Draw lays them out again.
            Colour   = colour;
            Coordinate  = point;
            Rotation = rotation;

            // This reads the Rotation property set just above, so the check covers the rotation
            // that was passed in.
            if (!point.Z.Equals(Rotation.Perpendicular)) // Equality test between rounded numbers.
            {
                // Ensure that perpendicularity is sensible inside this rotation mode.
                Rotation = new SphereRotation(Rotation.Plane, point.Z);
            }
        }

        #endregion


        #region public properties

        public Nomen Nomen { get; }

        public Colour Colour { get; private set; }

        public Point4d Coordinate { get; private set; }

        public SphereRotation Rotation { get; private set; }

        /// <summary>
        /// Screen-space circle inscribed in the bounds of the last Draw; its radius stays zero
        /// until then, and RespondToMouseDown ignores input while it is zero.
        /// </summary>
        public CircleF Disc { get; private set; }

        /// <summary>
        /// Built by Rotation from Disc at each layout, so it follows both the size of the control
        /// and the current turn.
        /// </summary>
        public Sphere Sphere { get; private set; }

        /// <summary>
        /// The Coordinate's point on Sphere, flattened to screen space by dropping its Z.
        /// </summary>
        public PointF Pivot { get; private set; }

        /// <summary>
        /// True when the pivot's 3D point has Z above -0.01, with that small margin letting a point
        /// exactly on the silhouette still count as visible.
        /// </summary>
        public bool PivotVisible { get; private set; }

        /// <summary>
        /// Copied from the drawing context at each Draw and used to scale the hit tolerances for
        /// the pivot and the disc.
        /// </summary>
        public float Zoom { get; private set; }

        #endregion


        #region IColourSpace logic

        /// <summary>
        /// State taken at mouse down. Moves are computed against it rather than against the live
        /// state, so each move event replaces the last result instead of adding to it.
        /// </summary>
        private class MouseRecord
        {
            public bool      Pivot       { get; set; }
            public PointF     Down        { get; set; }
            public Sphere    Sphere      { get; set; }
            public Point4d   Coordinate  { get; set; }
            public SphereRotation Rotation    { get; set; }
        }


        /// <summary>
        /// The object returned here is handed back to RespondToMouseMove; null means the press hit
        /// neither the pivot nor the disc.
        /// </summary>
        object IColourSpace.RespondToMouseDown(PointF mouse, MouseButtons buttons)
        {
            if (Disc.Radius <= 0 || Zoom <= 0)
            {
                return null;
            }

            // The pivot is tested before the disc, so a press that lies on both starts a pivot
            // drag.
            if (IsOnPivot(mouse))
            {
                return new MouseRecord
                {
                   Pivot      = true,
                   Down       = mouse,
                   Sphere     = Sphere,
                   Rotation   = Rotation,
                   Coordinate = Coordinate
                };
            }

            if (IsOnDisc(mouse))
            {
                return new MouseRecord
                {
                   Pivot      = false,
                   Down       = mouse,
                   Sphere     = Sphere,
                   Rotation   = Rotation,
                   Coordinate = Coordinate
                };
            }

            return null;
        }

        /// <summary>
        /// Pivot drags change only X and Y; Z and W come from the Coordinate stored at mouse down.
        /// </summary>
        void IColourSpace.RespondToMouseMove(object mouseRecord, PointF mouse, MouseButtons buttons, Keys keys)
        {
            if (!(mouseRecord is MouseRecord drag)) return;

            if (drag.Pivot)
            {
                // Calculate the pivot moved by elevating the ray from its original location...
                var ray = new Line(mouse.X, mouse.Y, drag.Sphere.Radius, mouse.X, mouse.Y, -drag.Sphere.Radius);

                // ..and calculating its intersection with the sphere.
                var intersection = Intersection.LineSphere(ray, drag.Sphere, out Point3d small, out var large);

                // Use the upper position.
                var point = large;
                // Of the two hits, the one with the higher Z is kept, since that is the one on the
                // side drawn facing the viewer.
                if (intersection == LineSphereIntersection.Multiple &&
                   (small.Z > large.Z))
                {
                    point = small;
                }

                // Find spherical coordinates
                drag.Sphere.ClosestParameter(point, out var u, out var v);

                // Since the sphere is a unit sphere, u,v perfectly mirrors our ABC colour space.
                // Simply need to convert the spherical range of [0, two pi] and [-half pi, half pi] into the relative [0, 1].
                var currentPoint = drag.Coordinate;
                // These lines undo PivotLocation. For example, u = π and v = π/4 give X = 0.5 and
                // Y = 0.75. X wraps because longitude is periodic, while Y is clipped at the
                // poles.
                currentPoint.X = Maths.Wrap(u / (2.0 * Math.PI), 0, 1);
                currentPoint.Y = (v / Math.PI + 0.5).Clip(0, 1);

                // Constrain to axis if required (we're concerned with 2D).
                if (keys == Keys.Shift)
                {
                    // Both deltas are measured from the position at mouse down, so holding Shift
                    // locks movement to whichever axis has moved furthest since the press. For
                    // example, a start of (0.2, 0.5) and a current point of (0.35, 0.55) give dX =
                    // 0.15 and dY = 0.05, so Y goes back to 0.5. The test is exact equality with
                    // Keys.Shift, so Shift combined with another modifier does not lock.
                    var dX = Math.Abs(currentPoint.X - drag.Coordinate.X);
                    var dY = Math.Abs(currentPoint.Y - drag.Coordinate.Y);
                    if (dX > dY)
                    {
                        currentPoint.Y = drag.Coordinate.Y; // Repeat the same Y coordinate as before.
                    }
                    else
                    {
                        currentPoint.X = drag.Coordinate.X; // Repeat the same X coordinate as before.
                    }
                }

                // Assign only if there was a significant change in position.
                if (!currentPoint.Equals(Coordinate)) // Equality test between rounded numbers.
                {
                    // Calculate the current target, preserving current rotation state.
                    AssignSphereState(currentPoint, ToColour(currentPoint), Rotation);
                }
            }
            else // Otherwise rotate the sphere.
            {
                // The turn is applied to the rotation stored at mouse down, using the press point
                // and the current mouse position. Colour and Coordinate stay the same, and
                // AssignSphereState resets the perpendicular to Coordinate.Z if it differs.
                var changed = drag.Rotation.Rotate(Disc, drag.Down, mouse);
                AssignSphereState(Coordinate, Colour, changed);
            }
        }

        void IColourSpace.RespondToMouseUp(object motionData, PointF mouse, MouseButtons buttons, Keys keys)
        {
            // Nothing to do.
        }

        /// <summary>
        /// Returns false only when the distance is over 8 both raw and multiplied by Zoom. For
        /// example, with Zoom 0.5 a distance of 12 becomes 6 and is a hit. A pivot on the hidden
        /// side counts only when the click lies outside the disc, so clicks on the disc over a
        /// hidden pivot turn the sphere instead.
        /// </summary>
        private bool IsOnPivot(PointF point)
        {
            var distance = Pivot.Distance(point);
            if (distance > 8.0f && distance * Zoom > 8.0f) return false;

            return PivotVisible || !Disc.Contains(point);
        }

        private bool IsOnDisc(PointF point)
        {
            // Uses the same raw-or-zoomed test as IsOnPivot, with a tolerance of 6.
            var distance = Disc.DistanceToDisc(point);
            return distance <= 6.0 || distance * Zoom <= 6.0;
        }

        #endregion


        #region public methods

        /// <summary>
        /// Sets the colour shown in this helper.
        /// </summary>
        public void SetColour(Colour colour)
        {
            // If the new point equals the current Coordinate, nothing is assigned, not even the
            // colour. Otherwise the plane of the current rotation is kept and only its
            // perpendicular is updated to the new Z.
            var point = ToPoint(colour);
            if (!point.Equals(Coordinate))
            {
                var rotation = new SphereRotation(Rotation.Plane, point.Z);
                AssignSphereState(point, colour, rotation);
            }
        }

        #endregion


        public abstract void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3);

        public abstract void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3);

        public abstract NamedPalette Filter {get; set; }


        #region drawing methods

        /// <summary>
        /// Static, so all colour balls share one lock and one cached bitmap.
        /// </summary>
        private static readonly object _edgeTextureLock = new object();

        private static Bitmap _edgeTexture;

        private static Point3d PivotLocation(Sphere sphere, Point4d coordinate)
        {
            // X from 0 to 1 becomes longitude 0 to 2π, and Y from 0 to 1 becomes latitude -π/2 to
            // π/2. Y = 0 is the south pole, Y = 1 the north pole, and Y = 0.5 the equator.
            var u = coordinate.X * (2.0 * Math.PI);
            var v = (coordinate.Y - 0.5) * Math.PI;
            return sphere.PointAt(u, v);
        }


        private void LayoutSphereAndPivot(RectangleF bounds)
        {
            Disc = CircleF.InscribedCircle(bounds);
            // Sphere is built from Disc, so Disc must be set first.
            Sphere = Rotation.Sphere(Disc);

            var pivot = PivotLocation(Sphere, Coordinate);
            Pivot = pivot.ToPointF();
            PivotVisible = pivot.Z > -0.01;
        }


        /// <summary>
        /// Draws the colour sphere inside the given bounds.
        /// </summary>
        /// <param name="context">Drawing context.</param>
        /// <param name="bounds">A rectangle outlining the intended
        /// drawing space for this picker.</param>
        /// <param name="visuals">A set of flags marking the appearance.</param>
        public void Draw(Context context, RectangleF bounds, ColourModelVisuals visuals)
        {
            // Zoom and layout must come first, because every Draw step and the next hit tests read
            // Disc, Sphere, Pivot and Zoom.
            Zoom = context.Zoom;
            LayoutSphereAndPivot(bounds);
            // A hidden pivot is drawn before the sphere layers so that they paint over it; a
            // visible pivot is drawn last, on top of them.
            if (!PivotVisible) DrawPivot(context, visuals);
            DrawTexture(context, visuals);
            DrawEdgeShading(context, visuals);
            DrawEquator(context, visuals);
            DrawGrid(context, visuals);
            DrawAxis(context, visuals);
            DrawSilhouette(context, visuals);
            if (PivotVisible) DrawPivot(context, visuals);
        }

        private void DrawTexture(Context context, ColourModelVisuals visuals)
        {
            if (!visuals.Texture) return;

            var transparency = 1.0f;
            if (visuals.Transparency)
            {
                transparency = (float)Coordinate.W;

                // Snaps W near either end. For example, W = 0.996 draws fully opaque and W = 0.005
                // fully clear, while W = 0.5 draws at half strength over the faint white backdrop.
                if (transparency > 0.995f) transparency = 1.0f;
                if (transparency < 0.01f) transparency = 0.0f;

                if (transparency < 1.0f)
                {
                    var transColour = new Color(1.0f, 1.0f, 1.0f, 0.2f);
                    context.Graphics.FillCircle(transColour, Disc);
                }
            }

            var texture = GetTexture();
            if (texture.Quality != MultiResolutionQuality.Pretty)
            {
                // Sets a flag on the visuals object so the caller can draw again once a better
                // texture is ready.
                visuals.RedrawRequired = true;
            }

            var bmp = texture.Texture;
            context.Graphics.DrawImageWithPadding(bmp, transparency, Disc, texture.Padding);
            context.Graphics.AddNoise(NoiseFlavour.MonochromeNonLinear, 0.05f, Disc);
        }

        private void DrawEdgeShading(Context context, ColourModelVisuals visuals)
        {
            if (!visuals.DirectIllumination) return;
            var bmp = EdgeTexture();

            var brush = new TextureBrush(bmp, 0.2f);
            var radius = Disc.Radius;
            // Stretches the 256-pixel bitmap across the disc's diameter. For example, a radius of
            // 100 gives s = 200 / 256 = 0.78125, and the translation moves it to the top-left
            // corner of the disc's bounding square.
            var s = 2.0f * radius / bmp.Width;
            var scale = Eto.Drawing.Matrix.FromScale(s, s);
            var translate = Eto.Drawing.Matrix.FromTranslation(Disc.Centre.X - radius, Disc.Centre.Y - radius);
            brush.Transform = Eto.Drawing.Matrix.Multiply(scale, translate);
            context.Graphics.FillEllipse(brush, Disc);
            brush.Dispose();
        }

        private void DrawSilhouette(Context context, ColourModelVisuals visuals)
        {
            if (!visuals.PrimaryEdges) return;
            var pen = new Pen(Colors.Black, 2.0f);
            context.Graphics.DrawCircle(pen, Disc);
            pen.Dispose();
        }

        private void DrawEquator(Context context, ColourModelVisuals visuals)
        {
            if (!visuals.PrimaryEdges) return;
            // The hidden pen stays null unless HiddenEdges is set; otherwise it is a dashed pen at
            // a quarter of the edge colour's opacity.
            var pen = new Pen(visuals.PrimaryEdgeColour, 1.0f);
            Pen hiddenPen = null;

            if (visuals.HiddenEdges)
            {
                hiddenPen = new Pen(new Color(visuals.PrimaryEdgeColour, 0.25f))
                {
                    DashStyle = new DashStyle(0, 3.0f, 3.0f)
                };
            }

            var circle = LatitudeCircle(Sphere, 0.0);
            context.Graphics.Draw3DCircle(circle, pen, hiddenPen);
            pen.Dispose();
            hiddenPen?.Dispose();
        }

        private void DrawGrid(Context context, ColourModelVisuals visuals)
        {
            if (!visuals.PrimaryGrid) return;

            // Each longitude circle is a full great circle, so four circles 45° apart draw eight
            // meridians.
            var primaryLatitudes = new[]
            {
               LatitudeCircle(Sphere, 60.0), LatitudeCircle(Sphere, 30.0),
               LatitudeCircle(Sphere, -30.0), LatitudeCircle(Sphere, -60.0)
            };

            var primaryLongitudes = new[]
            {
               LongitudeCircle(Sphere, 0), LongitudeCircle(Sphere, 45.0),
               LongitudeCircle(Sphere, 90.0), LongitudeCircle(Sphere, 135.0)
            };

            Circle[] secondaryLatitudes = null;
            if (visuals.SecondaryGrid)
            {
                // The secondary latitudes and longitudes fall halfway between the primary ones.
                // They are only built when SecondaryGrid is set, and the same flag guards their
                // use below.
                secondaryLatitudes = new[]
                {
                   LatitudeCircle(Sphere, 75.0),
                   LatitudeCircle(Sphere, 45.0),
                   LatitudeCircle(Sphere, 15.0),
                   LatitudeCircle(Sphere, -15.0),
                   LatitudeCircle(Sphere, -45.0),
                   LatitudeCircle(Sphere, -75.0)
                };
            }

            Circle[] secondaryLongitudes = null;
            if (visuals.SecondaryGrid)
            {
                secondaryLongitudes = new[]
                {
                   LongitudeCircle(Sphere, 22.5), LongitudeCircle(Sphere, 67.5),
                   LongitudeCircle(Sphere, 112.5), LongitudeCircle(Sphere, 157.5)
                };
            }

            var primaryPen = new Pen(visuals.PrimaryGridColour, 1.0f);

            foreach (var c in primaryLatitudes)
            {
                context.Graphics.Draw3DCircle(c, primaryPen);
            }

            foreach (var c in primaryLongitudes)
            {
                context.Graphics.Draw3DCircle(c, primaryPen);
            }

            primaryPen.Dispose();

            if (visuals.SecondaryGrid)
            {
                var secondaryPen = new Pen(visuals.SecondaryGridColour, 1.0f);
                foreach (var latitude in secondaryLatitudes)
                {
                    context.Graphics.Draw3DCircle(latitude, secondaryPen);
                }

                foreach (var c in secondaryLongitudes)
                {
                    context.Graphics.Draw3DCircle(c, secondaryPen);
                }

                secondaryPen.Dispose();
            }
        }

        private void DrawAxis(Context context, ColourModelVisuals visuals)
        {
            if (!visuals.PrimaryEdges) return;

            var axisPen = new Pen(visuals.PrimaryEdgeColour, 2.0f);
            var axis = new Line(Sphere.SouthPole, Sphere.NorthPole);
            // The axis is extended 5% past each pole so it sticks out of the silhouette.
            var extended = new Line(axis.PointAt(-0.05), axis.PointAt(1.05));
            ClipLineWithSphere(Sphere, extended, out var visible1, out var visible2, out var hidden);

            using (Brush brush = new SolidBrush(visuals.PrimaryEdgeColour))
            {
                const float size = 3.0f;
                // A pole dot is drawn only when that pole is at or above the centre's Z, meaning
                // it is on the side drawn facing the viewer.
                if (Sphere.NorthPole.Z >= Sphere.Center.Z)
                {
                    context.Graphics.FillCircle(brush, new CircleF(Sphere.NorthPole.ToPointF(), size));
                }

                if (Sphere.SouthPole.Z >= Sphere.Center.Z)
                {
                    context.Graphics.FillCircle(brush, new CircleF(Sphere.SouthPole.ToPointF(), size));
                }
            }

            if (visible1 != null)
            {
                var path = new GraphicsPath();
                path.AddLine(visible1[0], visible1[1]);
                context.Graphics.DrawPath(axisPen, path);
                path.Dispose();
            }

            if (visible2 != null)
            {
                var path = new GraphicsPath();
                path.AddLine(visible2[0], visible2[1]);
                context.Graphics.DrawPath(axisPen, path);
                path.Dispose();
            }

            axisPen.Dispose();
        }

        private void DrawPivot(Context context, ColourModelVisuals visuals)
        {
            if (!visuals.Pivot) return;
            var clip = Colour.ToEto().ToUiColour(true);
            // The size 8 here equals the 8-unit hit distance used in IsOnPivot.
            context.Graphics.DrawColourPivot(clip, Pivot, 8);
        }

        private static Circle LatitudeCircle(Sphere sphere, double latitude)
        {
            // Converts degrees to a ring on the sphere. For example, 30° gives a radius of 0.866 ×
            // R, raised 0.5 × R along the pole axis.
            var coefficient = latitude * Math.PI / 180.0;
            var radius = Math.Cos(coefficient) * sphere.Radius;
            var height = Math.Sin(coefficient) * sphere.Radius;

            var plane = sphere.EquatorialPlane;
            plane.Origin += plane.ZAxis * height;

            return new Circle(plane, radius);
        }

        private static Circle LongitudeCircle(Sphere sphere, double longitude)
        {
            var coefficient = longitude * Math.PI / 180.0;
            var plane = new Plane(sphere.EquatorialPlane);
            // The new plane's Y axis is the pole axis, so rotating about it swings the meridian
            // around the poles by the given longitude.
            plane = new Plane(plane.Origin, plane.XAxis, plane.ZAxis);
            plane.Rotate(coefficient, plane.YAxis);

            return new Circle(plane, sphere.Radius);
        }

        private static Circle SliceCircle(Sphere sphere, Plane plane, double offset)
        {
            // Moves the plane along its own normal by the offset before cutting the sphere with
            // it.
            plane.Origin = plane.PointAt(0.0, 0, offset);
            Intersection.PlaneSphere(plane, sphere, out var circle);
            return circle;
        }

        private static void ClipLineWithSphere(Sphere sphere, 
            Line line, out PointF[] visible1,
            out PointF[] visible2, out PointF[] hidden)
        {
            visible1 = null;
            visible2 = null;
            hidden =  null;

            Intersection.LineSphere(line, sphere, out Point3d p1, out Point3d p2);

            // All the clipping works in the flattened screen plane; c1 and c2 are the silhouette
            // points where the projected line, through the centre, meets the outline.
            var vec = line.Direction;
            vec.Z = 0.0;
            vec.Unitize();

            var center = sphere.Center;
            center.Z = 0;

            var l1 = new Point3d(line.FromX, line.FromY, 0.0);
            var c1 = sphere.Center - vec * sphere.Radius;
            var i1 = new Point3d(p1.X, p1.Y, 0);
            var i2 = new Point3d(p2.X, p2.Y, 0);
            var c2 = sphere.Center + vec * sphere.Radius;
            var l2 = new Point3d(line.ToX, line.ToY, 0.0);

            var dL1 = center.DistanceTo(l1);
            var dC1 = center.DistanceTo(c1);
            var dC2 = center.DistanceTo(c2);
            var dL2 = center.DistanceTo(l2);

            var hide1 = i1;
            var hide2 = i2;

            // For each end of the line: if the sphere hit is at or above the centre's Z, the line
            // is drawn from its end to the hit. Otherwise, if the end lies outside the outline,
            // the line is drawn only up to the outline. If neither holds, that end lies inside the
            // disc and is fully hidden.
            if (p1.Z >= sphere.Center.Z)
            {
                visible1 = new[] { l1.ToPointF(), i1.ToPointF() };
            }
            else if (dL1 > dC1)
            {
                visible1 = new[] { l1.ToPointF(), c1.ToPointF() };
                hide1 = c1;
            }
            else
            {
                hide1 = l1;
            }

            if (p2.Z >= sphere.Center.Z)
            {
                visible2 = new[] { i2.ToPointF(), l2.ToPointF() };
            }
            else if (dL2 > dC2)
            {
                visible2 = new[] { c2.ToPointF(), l2.ToPointF() };
                hide2 = c2;
            }
            else
            {
                hide2 = l2;
            }

            hidden = new[] { hide1.ToPointF(), hide2.ToPointF() };
        }

        private static Bitmap EdgeTexture()
        {
            if (_edgeTexture is null)
            {
                lock (_edgeTextureLock)
                {
                    if (_edgeTexture is null)
                    {
                        // Built once, under a double-checked lock. The RGB channels are all zero
                        // (black), and the alpha channel comes from AlphaShader.
                        var texture = NumberMap.CreateFromDelegate(256, 256, AlphaShader);
                        var darkness = new NumberMap(texture.Width, texture.Height, 0.0);
                        var map = new ColourMap(darkness, darkness, darkness, texture);

                        _edgeTexture = map.ToBitmap(PixelFormat.Format32bppRgba);
                    }
                }
            }

            return _edgeTexture;
        }

        private static double AlphaShader(int x, int y, double u, double v)
        {
            // Polar coordinates.
            var xx = 2.0 * (u - 0.5);
            var yy = 2.0 * (v - 0.5);
            var rr = xx * xx + yy * yy;

            // Maps u and v to [-1, 1] and uses rr, the squared radius. Outside the unit circle the
            // alpha is 1; inside it is rr to the fifth power. For example, at half radius rr =
            // 0.25 gives about 0.001, and at 0.9 radius rr = 0.81 gives about 0.35, so the
            // darkening shows mainly near the edge.
            if (rr >= 1.0) return 1.0;
            if (rr <= 0.0) return 0.0;
            return (float)Math.Pow(rr, 5.0);
        }

        #endregion

    }
}
