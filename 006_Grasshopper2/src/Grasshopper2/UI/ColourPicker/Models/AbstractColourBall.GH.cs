/*
 * A colour-picker model that maps a colour to a four-component coordinate in the 0–1 range, shows
 * it as a point on a sphere the user can rotate, and draws that sphere as a shaded disc with grid
 * lines, equator, polar axis and a pivot marker. Derived classes supply the conversion between
 * colours and coordinates, the surface texture and the channel handling. Draw must run before
 * mouse input can work, because Disc, Sphere, Pivot and Zoom are only set while laying out, and
 * mouse down returns null while the disc radius or zoom is zero. Mouse down stores a snapshot that
 * later moves measure against. Dragging the pivot changes the colour; dragging anywhere else on
 * the disc changes the rotation.
 */
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.UI.ColourPicker.Models
{
    public abstract class AbstractColourBall : IColourSpace
    {
        /// <summary>
        /// Guards the one-time creation of the edge-shading bitmap shared by every instance.
        /// </summary>
        private static readonly object _edgeTextureLock = new();
        private static Bitmap? _edgeTexture;

        /// <summary>
        /// The sphere rotation is always made to agree with the coordinate's Z, whether it is built
        /// here or passed in.
        /// </summary>
        protected AbstractColourBall(Nomen nomen, Point4d point, Colour colour, SphereRotation? rotation = null)
        {
            // Clipping here means derived classes never see values outside 0–1. For example, (1.2,
            // -0.3, 0.5, 1) becomes (1, 0, 0.5, 1).
            point.X = point.X.Clip(0.0, 1.0);
            point.Y = point.Y.Clip(0.0, 1.0);
            point.Z = point.Z.Clip(0.0, 1.0);
            point.W = point.W.Clip(0.0, 1.0);

            Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
            Colour = colour;
            Coordinate = point;

            if (rotation is null)
            {
                // With no rotation given, a unit sphere is turned so that the point for this
                // coordinate faces +Z, which is the visible side. For example, X = 0 and Y = 0.5
                // give (1,0,0), and the rotation carries +X onto +Z.
                var basis = new Sphere(Plane.WorldXY, 1.0);
                var axis = Transform.Rotation(PivotLocation(basis, point) - Point3d.Origin, Vector3d.ZAxis, Point3d.Origin);

                basis.Transform(axis);

                rotation = new SphereRotation(basis.EquatorialPlane, point.Z);
            }

            // The caller's rotation plane is kept, but its perpendicular value must match the
            // coordinate's Z.
            if (!point.Z.Equals(rotation.Perpendicular))
            {
                rotation = new SphereRotation(rotation.Plane, point.Z);
            }

            Rotation = rotation;
        }

        public Nomen Nomen { get; }
        /// <summary>
        /// Disc, Sphere, Pivot, PivotVisible and Zoom below are only assigned by Draw and its
        /// layout step, so they hold the previous frame's values until the next draw.
        /// </summary>
        public Colour Colour { get; private set; }
        public Point4d Coordinate { get; private set; }
        public SphereRotation Rotation { get; private set; }

        public CircleF Disc { get; private set; }
        public Sphere Sphere { get; private set; }
        public PointF Pivot { get; private set; }
        public bool PivotVisible { get; private set; }

        public float Zoom { get; private set; }

        #region Protected Methods

        protected abstract Point4d ToPoint(Colour colour);
        protected abstract Colour ToColour(Point4d point);

        /// <summary>
        /// Set sphere state, used internally when updating the colour, coordinate and rotation.
        /// </summary>
        protected void AssignSphereState(Point4d point, Colour colour, SphereRotation rotation)
        {
            Colour = colour;
            Coordinate = point;
            Rotation = rotation;

            if (!point.Z.Equals(Rotation.Perpendicular))
            {
                Rotation = new SphereRotation(Rotation.Plane, point.Z);
            }
        }

        #endregion

        #region Interactions

        /// <summary>
        /// The pivot is tested before the disc, so a click that hits both starts a pivot drag. The
        /// returned record is the only state a drag carries, and later moves compare against it.
        /// </summary>
        object? IColourSpace.RespondToMouseDown(PointF mouse, MouseButtons buttons)
        {
            if (Disc.Radius <= 0.0f || Zoom <= 0.0f) return null;

            if (IsOnPivot(mouse))
            {
                return new MouseRecord
                {
                    Pivot = true,
                    Down = mouse,
                    Sphere = Sphere,
                    Rotation = Rotation,
                    Coordinate = Coordinate
                };
            }

            if (IsOnDisc(mouse))
            {
                return new MouseRecord
                {
                    Pivot = false,
                    Down = mouse,
                    Sphere = Sphere,
                    Rotation = Rotation,
                    Coordinate = Coordinate
                };
            }

            return null;
        }

        void IColourSpace.RespondToMouseMove(object? mouseRecord, PointF mouse, MouseButtons buttons, Keys keys)
        {
            // A record that is missing or of another type makes the move do nothing.
            if (mouseRecord is not MouseRecord state) return;

            if (state.Pivot)
            {
                // A line through the mouse position, parallel to Z and running from +radius to
                // -radius, is intersected with the sphere captured at mouse down to find the
                // surface point under the cursor.
                var line = new Line((double)mouse.X, mouse.Y, state.Sphere.Radius, (double)mouse.X, (double)mouse.Y, -state.Sphere.Radius);

                var intersection = Intersection.LineSphere(line, state.Sphere, out var near, out var far);

                // Of the two hits, the one with the larger Z is used because it lies on the side
                // facing the viewer.
                var point = far;

                if (intersection == LineSphereIntersection.Multiple && near.Z > far.Z)
                {
                    point = near;
                }

                _ = state.Sphere.ClosestParameter(point, out double u, out double v);

                var coordinate = state.Coordinate;

                // This reverses PivotLocation. Longitude u divided by 2π is wrapped into 0–1, and
                // latitude v is mapped by v/π + 0.5. For example, v = π/4 gives 0.75.
                coordinate.X = Maths.Wrap(u * 0.5 / Math.PI, 0.0, 1.0);
                coordinate.Y = (v / Math.PI + 0.5).Clip(0.0, 1.0);

                // Only Shift on its own, compared by exact equality, constrains the drag. The axis
                // that moved less since mouse down is reset to its value at mouse down.
                if (keys == Keys.Shift)
                {
                    if (Math.Abs(coordinate.X - state.Coordinate.X) > Math.Abs(coordinate.Y - state.Coordinate.Y))
                    {
                        coordinate.Y = state.Coordinate.Y;
                    }
                    else
                    {
                        coordinate.X = state.Coordinate.X;
                    }
                }

                // The colour is recomputed only when the coordinate actually changed. The current
                // rotation is kept, not the snapshot.
                if (!coordinate.Equals(Coordinate))
                {
                    AssignSphereState(coordinate, ToColour(coordinate), Rotation);
                }
            }
            else
            {
                // The rotation is always worked out from the snapshot rotation and the mouse-down
                // point, not added up move by move. Dragging back to the starting point therefore
                // restores the original view.
                var rotation = state.Rotation.Rotate(Disc, state.Down, mouse);

                AssignSphereState(Coordinate, Colour, rotation);
            }
        }

        void IColourSpace.RespondToMouseUp(object? motionData, PointF mouse, MouseButtons buttons, Keys keys)
        {
        }

        #endregion

        #region Drawing

        public abstract string Format { get; }
        public abstract IIcon Icon { get; }

        public abstract void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3);
        public abstract void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3);

        public abstract NamedPalette Filter { get; set; }

        protected abstract IMultiResolutionTexture GetTexture();

        /// <summary>
        /// A point counts as a hit when it is within 8 units either in raw distance or after
        /// scaling by Zoom. When the pivot is behind the sphere, only points outside the disc
        /// count, so clicks on the disc rotate it instead.
        /// </summary>
        private bool IsOnPivot(PointF point)
        {
            float distance = Pivot.Distance(point);

            if (distance > 8.0f && distance * Zoom > 8.0f) return false;

            if (!PivotVisible) return !Disc.Contains(point);

            return true;
        }

        /// <summary>
        /// Uses a tolerance of 6, tested both unscaled and scaled by Zoom, in the same way as the
        /// pivot test.
        /// </summary>
        private bool IsOnDisc(PointF point)
        {
            var distance = Disc.DistanceToDisc(point);

            return distance <= 6.0 || distance * Zoom <= 6.0;
        }

        /// <summary>
        /// Update the colour and move the pivot to the matching coordinate.
        /// </summary>
        public void SetColour(Colour colour)
        {
            var coordinate = ToPoint(colour);

            if (!coordinate.Equals(Coordinate))
            {
                var rotation = new SphereRotation(Rotation.Plane, coordinate.Z);

                AssignSphereState(coordinate, colour, rotation);
            }
        }

        private static Point3d PivotLocation(Sphere sphere, Point4d coordinate)
        {
            // X covers a full turn of longitude and Y covers latitude from -π/2 to π/2. For
            // example, X = 0.25 and Y = 0.75 give u = π/2 and v = π/4.
            var u = 6.283185307179586 * coordinate.X;
            var v = 3.141592653589793 * (coordinate.Y - 0.5);

            return sphere.PointAt(u, v);
        }

        private void LayoutSphereAndPivot(RectangleF bounds)
        {
            // The largest circle that fits the bounds is used as the on-screen disc, and the 3D
            // sphere is placed over it by the current rotation.
            Disc = CircleF.InscribedCircle(bounds);
            Sphere = Rotation.Sphere(Disc);

            var mean = PivotLocation(Sphere, Coordinate);

            // Dropping Z projects the pivot onto the screen. The -0.01 tolerance keeps points
            // lying on the silhouette counted as visible.
            Pivot = mean.ToPointF();
            PivotVisible = mean.Z > -0.01;
        }

        public void Draw(Context context, RectangleF bounds, ColourModelVisuals visuals)
        {
            // Zoom is stored for the hit tests that run between draws.
            Zoom = context.Zoom;

            LayoutSphereAndPivot(bounds);

            // A hidden pivot is drawn first so the sphere paints over it. A visible pivot is drawn
            // last so it sits on top.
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

            float opacity = 1.0f;

            if (visuals.Transparency)
            {
                // Opacity comes from W and is snapped at both ends. For example, 0.998 becomes 1
                // and 0.005 becomes 0. A faint white underlay is drawn whenever the result is
                // below 1.
                opacity = (float)Coordinate.W;

                if (opacity > 0.995f)
                {
                    opacity = 1.0f;
                }
                if (opacity < 0.01f)
                {
                    opacity = 0.0f;
                }

                if (opacity < 1.0f)
                {
                    context.Graphics.FillCircle(new Color(1.0f, 1.0f, 1.0f, 0.2f), Disc);
                }
            }

            var multires = GetTexture();

            // A texture that is not yet at full quality asks for another redraw, so a better
            // version can replace it later.
            if (multires.Quality != MultiResolutionQuality.Pretty)
            {
                visuals.RedrawRequired = true;
            }

            var texture = multires.Texture;

            context.Graphics.DrawImageWithPadding(texture, opacity, Disc, multires.Padding);
            context.Graphics.AddNoise(NoiseFlavour.MonochromeNonLinear, 0.05f, Disc);
        }

        private void DrawEdgeShading(Context context, ColourModelVisuals visuals)
        {
            if (!visuals.DirectIllumination) return;

            // The shared edge bitmap is stretched over the disc's bounding square. For example,
            // with radius 100 and a width of 256, the scale is 200/256 = 0.78125, and the offset
            // moves its corner to the square's top-left.
            var image = EdgeTexture();
            var brush = new TextureBrush(image, 0.2f);

            float r = Disc.Radius;
            float w = 2.0f * r / image.Width;

            var scale = Matrix.FromScale(w, w);
            var translate = Matrix.FromTranslation(Disc.Centre.X - r, Disc.Centre.Y - r);

            brush.Transform = Matrix.Multiply(scale, translate);

            context.Graphics.FillEllipse(brush, (RectangleF)Disc);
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

            var visiblePen = new Pen(visuals.PrimaryEdgeColour, 1.0f);
            Pen? hiddenPen = null;

            // Without hidden edges the hidden pen stays null, so only the front half of the
            // equator is drawn.
            if (visuals.HiddenEdges)
            {
                hiddenPen = new Pen(new Color(visuals.PrimaryEdgeColour, 0.25f), 1.0f)
                {
                    DashStyle = new DashStyle(0.0f, 3.0f, 3.0f),
                };
            }

            var circle = LatitudeCircle(Sphere, 0.0);

            context.Graphics.Draw3DCircle(circle, visiblePen, hiddenPen);
            visiblePen.Dispose();
            if (hiddenPen is not null) hiddenPen.Dispose();
        }

        private void DrawGrid(Context context, ColourModelVisuals visuals)
        {
            if (!visuals.PrimaryGrid) return;

            // The primary grid uses latitudes every 30° and meridians every 45°. Four meridians
            // from 0° to 135° are enough because each full circle covers both a meridian and the
            // one opposite it.
            var circle1 = new[]
            {
                LatitudeCircle(Sphere, 60.0),
                LatitudeCircle(Sphere, 30.0),
                LatitudeCircle(Sphere, -30.0),
                LatitudeCircle(Sphere, -60.0),
            };

            var circle2 = new[]
            {
                LongitudeCircle(Sphere, 0.0),
                LongitudeCircle(Sphere, 45.0),
                LongitudeCircle(Sphere, 90.0),
                LongitudeCircle(Sphere, 135.0),
            };

            Circle[]? circle3 = null;

            // The secondary grid fills in halfway between the primary lines: latitudes at 15° past
            // each primary line and meridians at 22.5° past each one.
            if (visuals.SecondaryGrid)
            {
                circle3 = new[]
                {
                    LatitudeCircle(Sphere, 75.0),
                    LatitudeCircle(Sphere, 45.0),
                    LatitudeCircle(Sphere, 15.0),
                    LatitudeCircle(Sphere, -15.0),
                    LatitudeCircle(Sphere, -45.0),
                    LatitudeCircle(Sphere, -75.0),
                };
            }

            Circle[]? circle4 = null;

            if (visuals.SecondaryGrid)
            {
                circle4 = new[]
                {
                    LongitudeCircle(Sphere, 22.5),
                    LongitudeCircle(Sphere, 67.5),
                    LongitudeCircle(Sphere, 112.5),
                    LongitudeCircle(Sphere, 157.5),
                };
            }

            var pen1 = new Pen(visuals.PrimaryGridColour, 1.0f);

            foreach (var circle in circle1)
            {
                // The same pen is given for the front and back halves, so grid lines look the same
                // on both sides.
                context.Graphics.Draw3DCircle(circle, pen1, pen1);
            }

            foreach (var circle in circle2)
            {
                context.Graphics.Draw3DCircle(circle, pen1, pen1);
            }

            pen1.Dispose();

            if (circle3 is not null && circle4 is not null)
            {
                var pen2 = new Pen(visuals.SecondaryGridColour, 1.0f);

                foreach (var circle in circle3)
                {
                    context.Graphics.Draw3DCircle(circle, pen2, pen2);
                }

                foreach (var circle in circle4)
                {
                    context.Graphics.Draw3DCircle(circle, pen2, pen2);
                }

                pen2.Dispose();
            }
        }

        private void DrawAxis(Context context, ColourModelVisuals visuals)
        {
            if (!visuals.PrimaryEdges) return;

            var pen1 = new Pen(visuals.PrimaryEdgeColour, 2.0f);

            var longitude = new Line(Sphere.SouthPole, Sphere.NorthPole);

            // The polar axis is extended 5% past each pole so its ends stick out of the sphere.
            var extrapolate = new Line(longitude.PointAt(-0.05), longitude.PointAt(1.05));

            ClipLineWithSphere(Sphere, extrapolate, out var visibleSouth, out var visibleNorth, out var hidden);

            using (Brush brush = new SolidBrush(visuals.PrimaryEdgeColour))
            {
                // A pole dot is drawn only when that pole is level with or in front of the centre.
                if (Sphere.NorthPole.Z >= Sphere.Center.Z)
                {
                    context.Graphics.FillCircle(brush, new CircleF(Sphere.NorthPole.ToPointF(), 3.0f));
                }

                if (Sphere.SouthPole.Z >= Sphere.Center.Z)
                {
                    context.Graphics.FillCircle(brush, new CircleF(Sphere.SouthPole.ToPointF(), 3.0f));
                }
            }

            if (visibleSouth is not null)
            {
                var path = new GraphicsPath();
                
                path.AddLine(visibleSouth![0], visibleSouth[1]);
                context.Graphics.DrawPath(pen1, path);
                path.Dispose();
            }

            if (visibleNorth is not null)
            {
                var path = new GraphicsPath();

                path.AddLine(visibleNorth![0], visibleNorth[1]);
                context.Graphics.DrawPath(pen1, path);
                path.Dispose();
            }

            pen1.Dispose();
        }

        private void DrawPivot(Context context, ColourModelVisuals visuals)
        {
            if (!visuals.Pivot) return;

            var colour = Colour.ToEto().ToUiColour(true);

            context.Graphics.DrawColourPivot(colour, Pivot, 8);
        }

        private static Circle LatitudeCircle(Sphere sphere, double latitude)
        {
            // The circle is lifted along the polar axis by r·sin(latitude) and has radius
            // r·cos(latitude). For example, at 30° on a unit sphere it sits 0.5 up with radius
            // about 0.866.
            var phi = Math.PI / 180.0 * latitude;
            var x = Math.Cos(phi) * sphere.Radius;
            var y = Math.Sin(phi) * sphere.Radius;
            var plane = sphere.EquatorialPlane;

            plane.Origin += plane.ZAxis * y;

            return new Circle(plane, x);
        }

        private static Circle LongitudeCircle(Sphere sphere, double longitude)
        {
            var phi = Math.PI / 180.0 * longitude;

            var equator = new Plane(sphere.EquatorialPlane);

            // This plane contains the polar axis, because its Y axis is the equatorial Z. Rotating
            // it about that axis by the longitude gives the meridian great circle.
            equator = new Plane(equator.Origin, equator.XAxis, equator.ZAxis);

            equator.Rotate(phi, equator.YAxis);

            return new Circle(equator, sphere.Radius);
        }

        private static Circle SliceCircle(Sphere sphere, Plane plane, double offset)
        {
            plane.Origin = plane.PointAt(0.0, 0.0, offset);

            _ = Intersection.PlaneSphere(plane, sphere, out Circle circle);

            return circle;
        }

        /// <summary>
        /// Splits a line into its on-screen segments at each end. An end counts as visible if its
        /// hit point is on the front half, or if the line starts outside the silhouette, in which
        /// case it runs only up to the silhouette edge. The remaining middle part becomes the
        /// hidden segment.
        /// </summary>
        private static void ClipLineWithSphere(Sphere sphere, Line line, out PointF[]? visible1, out PointF[]? visible2, out PointF[]? hidden)
        {
            visible1 = null;
            visible2 = null;
            hidden = null;

            _ = Intersection.LineSphere(line, sphere, out var near, out var far);

            var projection = line.Direction;

            projection.Z = 0.0;

            projection.Unitize();

            var centre = sphere.Center;

            centre.Z = 0.0;

            var line1From = new Point3d(line.FromX, line.FromY, 0.0);
            var sphereNear = sphere.Center - projection * sphere.Radius;
            var visibleNear = new Point3d(near.X, near.Y, 0.0);
            var visibleFar = new Point3d(far.X, far.Y, 0.0);
            var sphereFar = sphere.Center + projection * sphere.Radius;
            var line3To = new Point3d(line.ToX, line.ToY, 0.0);

            var distance1From = centre.DistanceTo(line1From);
            var distance2From = centre.DistanceTo(sphereNear);
            var distance2To = centre.DistanceTo(sphereFar);
            var distance1To = centre.DistanceTo(line3To);

            var hiddenFrom = visibleNear;
            var hiddenTo = visibleFar;

            if (near.Z >= sphere.Center.Z)
            {
                visible1 = new[] { line1From.ToPointF(), visibleNear.ToPointF() };
            }
            else if (distance1From > distance2From)
            {
                visible1 = new[] { line1From.ToPointF(), sphereNear.ToPointF() };
                hiddenFrom = sphereNear;
            }
            else
            {
                hiddenFrom = line1From;
            }

            if (far.Z >= sphere.Center.Z)
            {
                visible2 = new[] { visibleFar.ToPointF(), line3To.ToPointF() };
            }
            else if (distance1To > distance2To)
            {
                visible2 = new[] { sphereFar.ToPointF(), line3To.ToPointF() };
                hiddenTo = sphereFar;
            }
            else
            {
                hiddenTo = line3To;
            }

            hidden = new[] { hiddenFrom.ToPointF(), hiddenTo.ToPointF() };
        }

        private static Bitmap EdgeTexture()
        {
            // A double-checked lock builds the bitmap only once, even when several threads draw at
            // the same time.
            if (_edgeTexture is null)
            {
                lock (_edgeTextureLock)
                {
                    if (_edgeTexture is null)
                    {
                        // The result is a 256×256 black image whose alpha comes from AlphaShader,
                        // so it darkens the rim of the disc only.
                        var alpha = NumberMap.CreateFromDelegate(256, 256, AlphaShader);
                        var grayscale = new NumberMap(alpha.Width, alpha.Height, 0.0);
                        var colours = new ColourMap(grayscale, grayscale, grayscale, alpha);

                        _edgeTexture = colours.ToBitmap(PixelFormat.Format32bppRgba);
                    }
                }
            }

            return _edgeTexture;
        }

        /// <summary>
        /// Works on the squared distance from the image centre, with the edge at 1. Alpha is that
        /// value to the fifth power, so it rises steeply near the rim. For example, d = 0.25 gives
        /// about 0.001 and d = 0.81 gives about 0.35.
        /// </summary>
        private static double AlphaShader(int x, int y, double u, double v)
        {
            var du = 2.0 * (u - 0.5);
            var dv = 2.0 * (v - 0.5);
            var d = du * du + dv * dv;

            if (d >= 1.0) return 1.0;
            if (d <= 0.0) return 0.0;

            return (float)Math.Pow(d, 5.0);
        }

        /// <summary>
        /// A snapshot taken at mouse down that says whether the pivot or the disc is being dragged
        /// and holds the state the drag is measured from.
        /// </summary>
        private class MouseRecord
        {
            public bool Pivot { get; set; }
            public PointF Down { get; set; }
            public Sphere Sphere { get; set; }
            public Point4d Coordinate { get; set; }
            public SphereRotation Rotation { get; set; }
        }
        #endregion
    }
}
