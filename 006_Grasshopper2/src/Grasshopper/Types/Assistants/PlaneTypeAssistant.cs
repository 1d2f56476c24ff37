/*
 * Lets Rhino's Plane act as a Grasshopper data type: comparison, text, serialisation, validity
 * checks, partial parsing, preview geometry, measures and transforms. A nested display proxy
 * formats the origin and the three axes once, when it is built. On each draw it splits its frame
 * into a small square sketch of the plane and four rows of aligned coordinates. Partial parsing
 * accepts the world plane names as shortcuts and otherwise lets only the origin be edited.
 * ToGeometry outputs polylines built by CreateGeometry for a square frame, two arrowed axes and X
 * and Y letter shapes.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Data;
using GrasshopperIO;
using static Prose;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Data.Meta;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Point = Rhino.Geometry.Point;

namespace Grasshopper.Types.Assistants
{
    public class PlaneTypeAssistant : TypeAssistant<Plane>
    {
        public PlaneTypeAssistant() : base("Plane")
        {
        }

        public override bool Same(Plane a, Plane b)
        {
            return a.Equals(b);
        }

        public override int Sort(Plane a, Plane b)
        {
            return a.CompareTo(b);
        }

        public override Text Text(Plane instance)
        {
            return Prose.Text.Create(
                "plane origin:", instance.Origin,
                " x-axis:", instance.XAxis,
                " y-axis:", instance.YAxis);
        }

        public override Plane Copy(Plane instance)
        {
            return instance;
        }

        /// <summary>
        /// Empty pears fall back to the base display, so the proxy's constructor can assume an item
        /// is present.
        /// </summary>
        public override IDisplayProxy Show(Pear<Plane> pear)
        {
            if (pear.IsEmpty) return base.Show(pear);
            return new DisplayProxy(pear);
        }

        /// <summary>
        /// Formats all coordinate text once, in the constructor, so each Draw only lays out and
        /// paints. It holds a fixed copy of the plane for its whole lifetime.
        /// </summary>
        private sealed class DisplayProxy : IDisplayProxy
        {
            private readonly Plane _plane;
            private readonly CachedTrimmedText[] _coords;

            public DisplayProxy(Pear<Plane> pear)
            {
                Height = Height.Lean;

                _plane = pear.Item; // We already check that pear is not empty.

                // One shared number format is used for all twelve coordinates so the rows look
                // consistent.
                var format = NumberFormat.Honest.Modify(false, false, null, null, null, 2, 5);

                #region cache # formatting

                string FormatCoordinate(double x)
                {
                    if (Math.Abs(x) < 0.0001) x = 0; // Don't show "-0" on screen if -0.0001 < x < 0.0001
                    return format.Format(x);
                }

                // Four sequences, one per displayed row (origin, x-axis, y-axis, z-axis), each
                // holding the X, Y and Z strings.
                var columns = new StringSequence[]{
                    new StringSequence(FormatCoordinate(_plane.OriginX), FormatCoordinate(_plane.OriginY), FormatCoordinate(_plane.OriginZ)),
                    new StringSequence(FormatCoordinate(_plane.XAxis.X), FormatCoordinate(_plane.XAxis.Y), FormatCoordinate(_plane.XAxis.Z)),
                    new StringSequence(FormatCoordinate(_plane.YAxis.X), FormatCoordinate(_plane.YAxis.Y), FormatCoordinate(_plane.YAxis.Z)),
                    new StringSequence(FormatCoordinate(_plane.ZAxis.X), FormatCoordinate(_plane.ZAxis.Y), FormatCoordinate(_plane.ZAxis.Z)),
                };

                // All four sequences are aligned together, using '.' and a space, before any of
                // them is joined into text, so the rows line up with one another.
                StringSequence.Align('.', ' ', columns);

                // Each row is a fixed label followed by the three aligned values joined with ", ".
                // The row order matches the four-way height split in DrawCoordinates.
                _coords = new[]{
                    new CachedTrimmedText("origin: " + columns[0].ToString(", ")),
                    new CachedTrimmedText("x-axis: " + columns[1].ToString(", ")),
                    new CachedTrimmedText("y-axis: " + columns[2].ToString(", ")),
                    new CachedTrimmedText("z-axis: " + columns[3].ToString(", ")),
                };

                #endregion
            }

            public Height Height { get; }

            /// <summary>
            /// Splits the inner frame at X plus Height. The left part is a square preview box as
            /// wide as the frame is tall, and the rest is left for the coordinate text.
            /// </summary>
            void IDisplayProxy.Draw(Context context, Font font, Color background, DisplayFrame frame)
            {
                RectangleF all = frame.Inner;
                all.SplitHorizontal(all.X + all.Height, out RectangleF picBox, out RectangleF datBox);
                DrawPlanePreview(context.Graphics, picBox);
                DrawCoordinates(context.Graphics, font, background, datBox);
            }

            /// <summary>
            /// Sketches only the plane's orientation, not its position. The origin is reset to the
            /// world origin and the shapes are drawn around the centre of the preview box.
            /// </summary>
            private void DrawPlanePreview(Graphics graphics, RectangleF bounds)
            {
                // Align preview plane with world origin.
                var plane = _plane;
                plane.Origin = Rhino.Geometry.Point3d.Origin;
                var move = Rhino.Geometry.Transform.Identity;
                // In a 4x4 homogeneous transform, M32 feeds z into the w term, so w = 1 - 0.03z
                // and dividing by w enlarges points with larger z. For example, z = 10 gives w =
                // 0.7 and a scale of about 1.43, a simple perspective that makes axes tilted
                // towards the viewer look longer.
                move.M32 = -0.03;

                // The x shaft runs from the origin to 13 units out. The two arrowhead barbs sit at
                // 10 along x and ±2 along y, and are drawn back to the tip.
                var xLine = new[] {
                    plane.PointAt(0, 0),
                    plane.PointAt(+13, 0),
                    plane.PointAt(+10, +2),
                    plane.PointAt(+10, -2),
                };
                var yLine = new[] {
                    plane.PointAt(0, 0),
                    plane.PointAt(0, +13),
                    plane.PointAt(+2, +10),
                    plane.PointAt(-2, +10),
                };
                // A 16 by 16 square centred on the origin. Repeating the first corner when drawing
                // closes the outline.
                var box = new[] {
                    plane.PointAt(+8, +8),
                    plane.PointAt(+8, -8),
                    plane.PointAt(-8, -8),
                    plane.PointAt(-8, +8),
                };

                xLine = move.TransformList(xLine);
                yLine = move.TransformList(yLine);
                box = move.TransformList(box);

                // The grey square is drawn first so the coloured axes paint over it. Each arrow is
                // a shaft plus a two-segment head drawn through the tip.
                DrawLines(graphics, OpenColor.Gray6, bounds, box[0], box[1], box[2], box[3], box[0]);
                DrawLines(graphics, OpenColor.Red8, bounds, xLine[0], xLine[1]);
                DrawLines(graphics, OpenColor.Red8, bounds, xLine[2], xLine[1], xLine[3]);
                DrawLines(graphics, OpenColor.Green8, bounds, yLine[0], yLine[1]);
                DrawLines(graphics, OpenColor.Green8, bounds, yLine[2], yLine[1], yLine[3]);
            }

            /// <summary>
            /// Turns model points into screen points by negating Y, because screen Y grows
            /// downward, and then moving them to the centre of the box. The box supplies only that
            /// centre.
            /// </summary>
            private void DrawLines(Graphics graphics, Color colour, RectangleF box, params Point3d[] points)
            {
                float dx = box.Center.X;
                float dy = box.Center.Y;
                var pf = points.Convert(p =>
                {
                    p.Y = -p.Y;
                    return p.ToPointF().Move(dx, dy);
                });
                using (Pen pen = new Pen(colour, 1))
                {
                    pen.LineJoin = PenLineJoin.Round;
                    pen.LineCap = PenLineCap.Round;
                    graphics.DrawLines(pen, pf);
                }
            }

            /// <summary>
            /// Scales the font so that four lines of natural height (ascent plus descent plus
            /// leading) fill the box. For example, a box 40 high and a natural height of 12 at size
            /// 10 give a target height of 10 and a new size of about 8.33.
            /// </summary>
            private void DrawCoordinates(Graphics graphics, Font font, Color back, RectangleF box)
            {
                float naturalHeight = font.Ascent + font.Descent + font.Leading;
                float targetHeight = box.Height / 4;
                font = font.Resize(font.Size * (targetHeight / naturalHeight));
                // The box's left side is adjusted before the rows are laid out. Row height is a
                // quarter of the adjusted height, matching the four cached lines.
                box = box.AdjustSides(-5, 0, 0, 0);
                float rowHeight = box.Height / 4;

                // Text colour is the contrast of the background passed in, so the rows stay
                // readable on any frame colour.
                using (SolidBrush brush = new SolidBrush(back.Contrast()))
                {
                    for (int i = 0; i < _coords.Length; i++)
                    {
                        var row = new RectangleF(box.X, box.Y + i * rowHeight, box.Width, rowHeight);
                        _coords[i].Draw(graphics, brush, font, row);
                    }
                }
            }
        }

        #region Serialization

        public override bool Write(IWriter writer, Name location, Plane instance)
        {
            writer.Plane(location, instance);
            return true;
        }

        /// <summary>
        /// When nothing is stored under location, this returns false with a default plane instead
        /// of asking the reader for a missing item.
        /// </summary>
        public override bool Read(IReader reader, Name location, out Plane instance)
        {
            if (reader.HasItem(location))
            {
                instance = reader.Plane(location);
                return true;
            }

            instance = default;
            return false;
        }

        #endregion

        public override bool Test(Plane instance, out string invalidReason)
        {
            if (instance.IsValid)
            {
                invalidReason = null;
                return true;
            }

            // Only invalid planes get a reason, taken from ValidityFormatting.
            invalidReason = ValidityFormatting.Format(instance, true, true);
            return false;
        }

        public override string DescribePrimary(Pear<Plane> pear)
        {
            return FormatPartial(pear.Item);
        }

        /// <summary>
        /// Checks in priority order: a reference id wins over validity, and validity wins over
        /// world-plane matches. Each world comparison uses a tolerance of 1e-08. Null means there
        /// is no secondary description.
        /// </summary>
        public override string DescribeSecondary(Pear<Plane> pear)
        {
            if (pear.Meta.HasReferenceId()) return "referenced";
            if (!pear.Item.IsValid) return "invalid";
            if (pear.Item.EpsilonEquals(Plane.WorldXY, 1e-08)) return "world XY";
            if (pear.Item.EpsilonEquals(Plane.WorldYZ, 1e-08)) return "world YZ";
            if (pear.Item.EpsilonEquals(Plane.WorldZX, 1e-08)) return "world ZX";
            return null;
        }

        /// <summary>
        /// Only the origin appears; the axes are left out. This matches ParsePartial, which accepts
        /// only an origin key.
        /// </summary>
        public override string FormatPartial(Plane instance)
        {
            string x = _formatMid.Format(instance.OriginX);
            string y = _formatMid.Format(instance.OriginY);
            string z = _formatMid.Format(instance.OriginZ);
            return $"origin:({x}, {y}, {z})";
        }

        public override bool ParsePartial(string text, Plane existing, out Plane instance, out ParseFailure failure)
        {
            // Lower-casing and removing spaces lets inputs such as "World XY" or "xy" match the
            // shortcuts below.
            var lower = text.ToLowerInvariant().Replace(" ", string.Empty).Trim();
            switch (lower)
            {
                case "xy":
                case "worldxy":
                    instance = Plane.WorldXY;
                    failure = null;
                    return true;
                case "yz":
                case "worldyz":
                    instance = Plane.WorldYZ;
                    failure = null;
                    return true;
                case "zx":
                case "worldzx":
                    instance = Plane.WorldZX;
                    failure = null;
                    return true;
            }

            // From here on the result starts as the existing plane, so every failure path hands
            // back the existing plane unchanged.
            instance = existing;
            ParseKeyValueLine(text, out string syntaxError, out KeyValueFragment[] fragments);
            if (!string.IsNullOrWhiteSpace(syntaxError))
            {
                // The failure span starts at 0 and covers the length of the unmatched syntax text.
                failure = new ParseFailure($"'{syntaxError.Trim()}' is not part of valid plane notation.", 0, syntaxError.Length);
                return false;
            }

            // Starts from the existing origin, so input with no origin fragment keeps it. Only the
            // keys "o" and "origin" are accepted; any other key fails at once.
            var origin = SingularValue<Point3d>.Create(existing.Origin);

            foreach (var component in fragments)
            {
                switch (component.Key.ToLowerInvariant())
                {
                    case "o":
                    case "origin":
                        if (!origin.Assign(component, out failure)) return false;
                        break;
                    default:
                        failure = new ParseFailure($"The '{component.Key}' name is not a valid part of plane notation.", component.KeyStart, component.ValueEnd);
                        return false;
                }
            }

            failure = null;
            // Only Origin is replaced, so the existing plane's axes are kept.
            instance.Origin = origin.Value;
            return true;
        }

        /// <summary>
        /// A valid plane's box is just its origin, a box of zero size. An invalid plane gives
        /// BoundingBox.Unset.
        /// </summary>
        public override BoundingBox BoundingBox(Plane instance)
        {
            if (instance.IsValid)
                return new BoundingBox(instance.Origin, instance.Origin);
            
            return Rhino.Geometry.BoundingBox.Unset;
        }

        /// <summary>
        /// The result reports whether the projected point is valid.
        /// </summary>
        public override bool ClosestPoint(Plane instance, Point3d locus, out Point3d site)
        {
            site = instance.ClosestPoint(locus);
            return site.IsValid;
        }

        /// <summary>
        /// Three control points: the origin, and the points one unit along the x and y axes.
        /// </summary>
        public override ControlPoint[] ControlPointsExtract(Plane instance)
        {
            return new ControlPoint[] {
                new ControlPoint(instance.Origin),
                new ControlPoint(instance.PointAt(1, 0)),
                new ControlPoint(instance.PointAt(0, 1)),
            };
        }

        /// <summary>
        /// Expects at least three points, in the order ControlPointsExtract gives them. The axes
        /// are differences from the first point, so moving only the origin also changes both axis
        /// directions. The new plane takes u as its x direction.
        /// </summary>
        public override object ControlPointsAssign(Plane instance, ControlPoint[] points)
        {
            Point3d o = points[0].Location; // Origin
            Vector3d u = points[1].Location - o;
            Vector3d v = points[2].Location - o;
            return new Plane(o, u, v);
        }

        /// <summary>
        /// At scales grid indices by 0.1, so ±10 gives a 2 by 2 square and the axes reach 2 units.
        /// Nothing is yielded for an invalid plane.
        /// </summary>
        public override IEnumerable<GeometryBase> ToGeometry(Pear<Plane> pear)
        {
            Point3d At(int u, int v)
            {
                return pear.Item.PointAt(u * 0.1, v * 0.1);
            }

            // ReSharper disable once InvertIf
            if (pear.Item.IsValid)
            {
                yield return (GeometryBase) CreateGeometry(new Point3d[]{
                    At(-10, -10),
                    At(-10, 10),
                    At(10, 10),
                    At(10, -10),
                    At(-10, -10)
                });
                // The x axis: a shaft out to 2, then an arrowhead from 1.7 with half-width 0.1,
                // closed back at the tip.
                yield return (GeometryBase) CreateGeometry(new Point3d[]{
                    At(0, 0),
                    At(20, 0),
                    At(17, 1),
                    At(17, -1),
                    At(20, 0)
                });
                yield return (GeometryBase) CreateGeometry(new Point3d[]{
                    At(0, 0),
                    At(0, 20),
                    At(1, 17),
                    At(-1, 17),
                    At(0, 20)
                });
                // A five-point polyline that traces an X letter just above the x-axis tip, between
                // 0.2 and 0.6 along y.
                yield return (GeometryBase) CreateGeometry(new Point3d[]{
                    At(17, 2),
                    At(19, 6),
                    At(18, 4),
                    At(17, 6),
                    At(19, 2)
                });
                // A four-point polyline that traces a Y letter beside the y-axis tip.
                yield return (GeometryBase) CreateGeometry(new Point3d[]{
                    At(2, 16),
                    At(4, 20),
                    At(3, 18),
                    At(2, 20)
                });
            }
        }

        public override void Draw(Pear<Plane> pear, PreviewBag bag)
        {
            bag.AddPlane(pear);
        }

        /// <summary>
        /// A plane is treated as infinite, so its area is positive infinity and its volume is 0.
        /// Both centroids are placed at the origin.
        /// </summary>
        public override bool Area(Plane instance, out double area)
        {
            area = double.PositiveInfinity;
            return true;
        }

        public override bool AreaCentroid(Plane instance, out double area, out Point3d centroid)
        {
            area = double.PositiveInfinity;
            centroid = instance.Origin;
            return true;
        }

        public override bool Volume(Plane instance, out double volume)
        {
            volume = 0;
            return true;
        }

        public override bool VolumeCentroid(Plane instance, out double volume, out Point3d centroid)
        {
            volume = 0;
            centroid = instance.Origin;
            return true;
        }

        /// <summary>
        /// Plane is a struct passed by value, so transforming the parameter leaves the caller's
        /// plane untouched. The transformed copy is returned boxed as an object.
        /// </summary>
        public override object Transform(Plane instance, Transform matrix)
        {
            instance.Transform(matrix);
            return instance;
        }

        public override object Deform(Plane instance, SpaceMorph morph)
        {
            // The morph changes the local copy through ref, and that copy is returned.
            morph.Morph(ref instance);
            return instance;
        }

        /// <summary>
        /// Tests the plane's normal against the world X, Y and Z axes (the normals of WorldYZ,
        /// WorldZX and WorldXY), in that order. On the first parallel or anti-parallel match, it
        /// builds a plane at the same origin from world axes whose cross product keeps the same
        /// normal direction. For example, for normal -X, Y crossed with -Z gives -X. If the normal
        /// matches no world axis, it returns false with aligned equal to the input.
        /// </summary>
        public static bool AlignPlaneWithWorld(Plane plane, out Plane aligned)
        {
            aligned = plane;
            // ReSharper disable once ConvertIfStatementToSwitchStatement

            //Z=X
            if (plane.ZAxis.IsParallelTo(Plane.WorldYZ.ZAxis) == -1){
                aligned = new Plane(plane.Origin, Vector3d.YAxis, -Vector3d.ZAxis);
                return true;
            }

            if (plane.ZAxis.IsParallelTo(Plane.WorldYZ.ZAxis) == 1){
                aligned = new Plane(plane.Origin, -Vector3d.ZAxis, Vector3d.YAxis);
                return true;
            }

            //Z=Y
            if (plane.ZAxis.IsParallelTo(Plane.WorldZX.ZAxis) == -1){
                aligned = new Plane(plane.Origin, Vector3d.XAxis, Vector3d.ZAxis);
                return true;
            }

            if (plane.ZAxis.IsParallelTo(Plane.WorldZX.ZAxis) == 1){
                aligned = new Plane(plane.Origin, Vector3d.ZAxis, Vector3d.XAxis);
                return true;
            }

            //Z=Z
            //X=Y & Y=X
            if (plane.ZAxis.IsParallelTo(Plane.WorldXY.ZAxis) == -1){
                aligned = new Plane(plane.Origin, Vector3d.YAxis, Vector3d.XAxis);
                return true;
            }

            //Normal. X=X & Y=Y
            if (plane.ZAxis.IsParallelTo(Plane.WorldXY.ZAxis) == 1){
                aligned = new Plane(plane.Origin, Vector3d.XAxis, Vector3d.YAxis);
                return true;
            }

            return false;
        }

        /// <summary>
        /// One point gives a Point, two give a LineCurve, and three or more give a PolylineCurve.
        /// An empty array gives null.
        /// </summary>
        internal static GeometryBase CreateGeometry(Point3d[] points)
        {
            switch (points.Length)
            {
                case 1:
                    return new Point(points[0]);
                case 2:
                    return new LineCurve(new Line(points[0], points[1]));
                default:
                    if (points.Length > 2)
                        return new PolylineCurve(points);
                    else
                        return null;
            }
        }
    }
}
