/*
 * Supplies the Grasshopper behaviour for Rhino Box values: ordering, equality, text, storage
 * through IWriter and IReader, validity, editing from text, preview drawing and conversion to
 * other geometry. The nested DisplayProxy builds its text lines and a normalised wireframe once,
 * when it is created, and then draws a small perspective picture of the box beside four lines of
 * metrics. ParsePartial starts from an existing box and replaces only the parts named in the text,
 * so FormatPartial output can be edited and read back. Transform keeps the result a Box while the
 * matrix maps the box's corners consistently, and otherwise falls back to a Brep.
 */
using Eto.Drawing;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using GrasshopperIO;

namespace Grasshopper.Types.Assistants
{
    public sealed class BoxTypeAssistant : TypeAssistant<Box>
    {
        private sealed class DisplayProxy : IDisplayProxy
        {
            private readonly Box _box;

            /// <summary>
            /// Holds four lines, in this order: centre, x-size, y-size and z-size.
            /// </summary>
            private readonly CachedTrimmedText[] _metrics;

            /// <summary>
            /// Each of the twelve edges is stored with two axis directions. Given the corner order
            /// these assignments assume, the two directions are the outward sides of the two faces
            /// that meet at that edge; for example, edge 0–1 lies on the low-y and low-z faces and
            /// gets -Y and -Z.
            /// </summary>
            private readonly (Line, Vector3d, Vector3d)[] _wires;

            public Height Height { get; }

            public DisplayProxy(Pear<Box> pear)
              : base()
            {
                Height = Height.Lean;
                _box = pear.Item;
                _metrics = CreateMetrics(_box);
                _wires = CreateWireframe(_box);
            }

            private static CachedTrimmedText[] CreateMetrics(Box box)
            {
                // The Abs check in F below turns values within 0.0001 of zero into 0, so a tiny
                // remainder such as -1e-9 prints as zero instead of as a signed sliver.
                NumberFormat format = NumberFormat.Honest.Modify(false, false, null, null, null, 2, 5, null, null, null, null, null, null);
                string F(double x)
                {
                    if (Math.Abs(x) < 0.0001)
                    {
                        x = 0;
                    }

                    return format.Format(x);
                }

                // Slot 0 holds a copy of the x interval only so that Align pads the three size
                // rows together. The centre row is put into slot 0 after alignment, so it is not
                // padded.
                var values = new StringSequence[4];
                values[0] = new StringSequence(F(box.X.T0), F(box.X.T1));
                values[1] = values[0];
                values[2] = new StringSequence(F(box.Y.T0), F(box.Y.T1));
                values[3] = new StringSequence(F(box.Z.T0), F(box.Z.T1));
                StringSequence.Align('.', ' ', values);
                values[0] = new StringSequence(F(box.Center.X), F(box.Center.Y), F(box.Center.Z));

                return new[]
                {
            new CachedTrimmedText("centre: " + values[0].ToString(", ")),
            new CachedTrimmedText("x-size: " + values[1].ToString(" to ")),
            new CachedTrimmedText("y-size: " + values[2].ToString(" to ")),
            new CachedTrimmedText("z-size: " + values[3].ToString(" to ")),
          };
            }

            /// <summary>
            /// Moves the box centre to the origin and scales it by 1 over the largest bounding box
            /// extent. For a 10×4×2 box the factor is 0.1, giving 1×0.4×0.2. Box is a struct, so
            /// only this local copy moves.
            /// </summary>
            private static (Line line, Vector3d u, Vector3d v)[] CreateWireframe(Box box)
            {
                Transform trans = Rhino.Geometry.Transform.Translation(Point3d.Origin - box.Center);
                Transform scale = Rhino.Geometry.Transform.Scale(Point3d.Origin, (1 / box.BoundingBox.Diagonal.MaximumCoordinate));
                // The product applies the translation first and the scale second, so the scale is
                // about the box's own centre.
                box.Transform(scale * trans);
                var wires = new (Line line, Vector3d u, Vector3d v)[12];
                Plane plane = box.Plane;
                Point3d[] corners = box.GetCorners();
                wires[0] = (new Line(corners[0], corners[1]), -plane.YAxis, -plane.ZAxis);
                wires[1] = (new Line(corners[1], corners[2]), plane.XAxis, -plane.ZAxis);
                wires[2] = (new Line(corners[2], corners[3]), plane.YAxis, -plane.ZAxis);
                wires[3] = (new Line(corners[3], corners[0]), -plane.XAxis, -plane.ZAxis);
                wires[4] = (new Line(corners[0], corners[4]), -plane.XAxis, -plane.YAxis);
                wires[5] = (new Line(corners[1], corners[5]), plane.XAxis, -plane.YAxis);
                wires[6] = (new Line(corners[2], corners[6]), plane.XAxis, plane.YAxis);
                wires[7] = (new Line(corners[3], corners[7]), -plane.XAxis, plane.YAxis);
                wires[8] = (new Line(corners[4], corners[5]), -plane.YAxis, plane.ZAxis);
                wires[9] = (new Line(corners[5], corners[6]), plane.XAxis, plane.ZAxis);
                wires[10] = (new Line(corners[6], corners[7]), plane.YAxis, plane.ZAxis);
                wires[11] = (new Line(corners[7], corners[4]), -plane.XAxis, plane.ZAxis);
                return wires;
            }

            void IDisplayProxy.Draw(Context context, Font font, Color background, DisplayFrame frame)
            {
                RectangleF r1 = frame.Inner;
                // Splits at X + Height, so the left part is a square as tall as the frame and
                // holds the preview. The rest of the width takes the metrics.
                r1.SplitHorizontal(r1.X + r1.Height, out RectangleF r2, out RectangleF r3);
                DrawBoxPreview(context.Graphics, r2);
                DrawMetrics(context.Graphics, font, background, r3);
            }

            private void DrawBoxPreview(Graphics graphics, RectangleF bounds)
            {
                // This struct copy is what gets moved and scaled, so _box keeps its real
                // coordinates for the next draw.
                Box box = _box;
                // centralise
                box.Transform(Rhino.Geometry.Transform.Translation(-box.Center.X, -box.Center.Y, -box.Center.Z));
                // fit
                double mag = box.PointAt(0, 0, 0).DistanceTo(box.PointAt(1, 1, 1));
                box.Transform(Rhino.Geometry.Transform.Scale(Point3d.Origin, 0.95 * (bounds.Width / mag)));

                // shear
                Transform shear = Rhino.Geometry.Transform.Identity;
                // M32 sits in the bottom (homogeneous) row, so w becomes 1 − 0.03·z. Corners with
                // positive z are divided by less than 1 and spread outward, while negative z pulls
                // them in. For example, z = 10 gives w = 0.7, about ×1.43. Without this, the top
                // and bottom rectangles would overlap exactly once z is dropped.
                shear.M32 = -0.03;
                Point3d[] points = box.GetCorners();
                points = shear.TransformList(points);

                // Draws the bottom rectangle, then the four vertical edges, then the top
                // rectangle.
                DrawLines(graphics, OpenColor.Gray6, bounds, points[0], points[1], points[2], points[3], points[0]);
                DrawLines(graphics, OpenColor.Gray6, bounds, points[0], points[4]);
                DrawLines(graphics, OpenColor.Gray6, bounds, points[1], points[5]);
                DrawLines(graphics, OpenColor.Gray6, bounds, points[2], points[6]);
                DrawLines(graphics, OpenColor.Gray6, bounds, points[3], points[7]);
                DrawLines(graphics, OpenColor.Gray6, bounds, points[4], points[5], points[6], points[7], points[4]);
            }

            private void DrawLines(Graphics graphics, Color colour, RectangleF box, params Point3d[] points)
            {
                float dx = box.Center.X;
                float dy = box.Center.Y;
                PointF[] point = points.Convert(p =>
                {
                    // Y is negated because screen y grows downward. The point is then moved so
                    // that the model origin lands on the centre of the square.
                    p.Y = -p.Y;
                    return p.ToPointF().Move(dx, dy);
                });

                using (var p = new Pen(colour, 1))
                {
                    p.LineJoin = PenLineJoin.Round;
                    p.LineCap = PenLineCap.Round;
                    graphics.DrawLines(p, point);
                }
            }

            private void DrawMetrics(Graphics graphics, Font font, Color back, RectangleF box)
            {
                // Resizes the font so that four lines fill the height. For a 60-tall area with a
                // 20-tall line, dfh is 15 and df is 0.75.
                float fh = (font.Ascent + font.Descent + font.Leading);
                float dfh = box.Height / 4;
                float df = dfh / fh;
                font = font.Resize(font.Size * df);
                box = box.AdjustSides(-5, 0, 0, 0);
                float dh = box.Height / 4;

                // The text brush contrasts with the background, so it stays readable on either
                // light or dark frames.
                using (var brush = new SolidBrush(back.Contrast(0.50f)))
                {
                    for (int i = 0; i < _metrics.Length; ++i)
                    {
                        var rect = new RectangleF(box.X, box.Y + i * dh, box.Width, dh);
                        _metrics[i].Draw(graphics, brush, font, rect);
                    }
                }
            }
        }

        public BoxTypeAssistant()
          : base("Box")
        {
        }

        /// <summary>
        /// Area in this sealed class always returns true, so the -1 branch is never reached. Boxes
        /// are ordered by surface area alone, and different boxes with equal area compare as 0.
        /// </summary>
        public override int Sort(Box a, Box b) => Area(a, out double x) && Area(b, out double y) ? x.CompareTo(y) : -1;

        /// <summary>
        /// Exact comparison of plane and intervals. The same solid described with a different plane
        /// or with shifted intervals is not considered the same.
        /// </summary>
        public override bool Same(Box a, Box b)
        {
            return
              a.Plane.Equals(b.Plane) &&
              a.X.Equals(b.X) &&
              a.Y.Equals(b.Y) &&
              a.Z.Equals(b.Z);
        }

        public override Prose.Text Text(Box instance)
        {
            BoundingBox bbox = instance.BoundingBox;
            return Prose.Text.Create("surface area:", instance.Area, " min:", bbox.Min, " max:", bbox.Max, " n: ", 6);
        }

        /// <summary>
        /// Box is a value type, so returning it hands the caller an independent copy.
        /// </summary>
        public override Box Copy(Box instance) => instance;

        public override bool Write(IWriter writer, Name location, Box instance)
        {
            writer.Box(location, instance);
            return true;
        }

        /// <summary>
        /// When the location holds no item, the output is the default Box and the method returns
        /// false.
        /// </summary>
        public override bool Read(IReader reader, Name location, out Box instance)
        {
            if (reader.HasItem(location))
            {
                instance = reader.Box(location);
                return true;
            }

            instance = default;
            return false;
        }

        /// <summary>
        /// Only the plane is checked, so intervals of any value, including zero length, pass.
        /// </summary>
        public override bool Test(Box instance, out string invalidReason)
        {
            if (!instance.Plane.IsValid)
            {
                invalidReason = "Box plane is not valid.";
                return false;
            }
            invalidReason = null;
            return true;
        }

        public override string DescribePrimary(Pear<Box> pear)
        {
            // Interval.Length is T1 − T0, so a decreasing interval prints as a negative size.
            string w = _formatLow.Format(pear.Item.X.Length);
            string d = _formatLow.Format(pear.Item.Y.Length);
            string h = _formatLow.Format(pear.Item.Z.Length);
            return "w:" + w + " d:" + d + " h:" + h;
        }

        public override string DescribeSecondary(Pear<Box> pear)
        {
            // Precedence is referenced, then invalid, then "empty" for zero volume. A valid box
            // with volume gets no secondary text.
            return pear.Meta.HasReferenceId() ? "referenced" : pear.Item.IsValid ? (pear.Item.Volume == 0 ? "empty" : null) : "invalid";
        }

        public override string FormatPartial(Box instance)
        {
            // The keys written here, origin, w, d and h, are accepted by ParsePartial. The plane's
            // orientation is not written, so reading the text back keeps the orientation of the
            // box being edited.
            string x = _formatLow.Format(instance.Plane.OriginX);
            string y = _formatLow.Format(instance.Plane.OriginY);
            string z = _formatLow.Format(instance.Plane.OriginZ);
            string dx = _formatLow.Format(instance.X.T0) + " to " + _formatLow.Format(instance.X.T1);
            string dy = _formatLow.Format(instance.Y.T0) + " to " + _formatLow.Format(instance.Y.T1);
            string dz = _formatLow.Format(instance.Z.T0) + " to " + _formatLow.Format(instance.Z.T1);
            return "origin:(" + x + ", " + y + ", " + z + ") w:(" + dx + ") d:(" + dy + ") h:(" + dz + ")";
        }

        public override bool ParsePartial(string text, Box existing, out Box instance, out ParseFailure failure)
        {
            // reset the target
            instance = existing;

            // value to add any failure terms to
            string formatError;

            // read the text block
            Prose.ParseKeyValueLine(text, out formatError, out Prose.KeyValueFragment[] parts);

            // check for format errors
            if (!string.IsNullOrWhiteSpace(formatError))
            {
                // The failure span runs from 0 to the length of the unrecognised text.
                failure = new ParseFailure(string.Concat("'", formatError.Trim(), "' is not part of valid box notation."), 0, formatError.Length);
                return false;
            }

            // Each value starts at the existing box's value, so any part missing from the text
            // stays unchanged.
            bool centre = false;
            var origin = SingularValue<Point3d>.Create(existing.Plane.Origin);
            var xint = SingularValue<Interval>.Create(existing.X);
            var yint = SingularValue<Interval>.Create(existing.Y);
            var zint = SingularValue<Interval>.Create(existing.Z);
            foreach (Prose.KeyValueFragment part in parts)
            {
                // Keys are matched case-insensitively. The x, y and z axes each accept a full
                // name, an initial and an axis letter.
                switch (part.Key.ToLowerInvariant())
                {
                    case "width":
                    case "w":
                    case "x":
                        if (!xint.Assign(part, out failure)) return false;
                        break;
                    case "depth":
                    case "d":
                    case "y":
                        if (!yint.Assign(part, out failure)) return false;
                        break;
                    case "height":
                    case "h":
                    case "z":
                        if (!zint.Assign(part, out failure)) return false;
                        break;
                    case "origin":
                    case "o":
                        if (!origin.Assign(part, out failure)) return false;
                        break;
                    case "centre":
                    case "center":
                    case "middle":
                    case "c":
                        // A centre key writes into the same point as origin. The flag then marks
                        // that the point is to be reached by the box's centre rather than by its
                        // plane origin.
                        if (!origin.Assign(part, out failure)) return false;
                        centre = true;
                        break;
                    default:
                        failure = new ParseFailure("The '" + part.Key + "' name is not a valid part of box notation.", part.KeyStart, part.ValueEnd);
                        return false;
                }
            }

            failure = null;
            // Only the origin of the existing plane changes, so the axes and orientation carry
            // over.
            Plane pln = existing.Plane;
            pln.Origin = origin.Value;
            instance = new Box(pln, xint.Value, yint.Value, zint.Value);
            // The box is first built on the point and then shifted so that its centre lands there.
            // For intervals 0–10, 0–4 and 0–2 on a world plane with centre (0,0,0), the built
            // centre is (5,2,1) and the shift is (-5,-2,-1).
            if (centre)
            {
                Vector3d vec = origin.Value - instance.Center;
                instance.Transform(Rhino.Geometry.Transform.Translation(vec));
            }

            return true;
        }

        public override IDisplayProxy Show(Pear<Box> pear)
        {
            // Empty pears get the base display; only pears with an item get the box picture.
            return pear.IsEmpty
              ? base.Show(pear)
              : (new DisplayProxy(pear));
        }

        public override System.Collections.Generic.IEnumerable<GeometryBase> ToGeometry(Pear<Box> pear)
        {
            // Invalid boxes yield no geometry at all rather than a failed extrusion.
            if (pear.Item.IsValid)
            {
                yield return pear.Item.ToExtrusion();
            }
        }

        public override void Draw(Pear<Box> pear, PreviewBag bag)
        {
            bag.AddBox(pear);
        }

        public override bool Area(Box instance, out double area)
        {
            area = instance.Area;
            return true;
        }

        public override bool Volume(Box instance, out double volume)
        {
            volume = instance.Volume;
            return true;
        }

        public override BoundingBox BoundingBox(Box instance)
        {
            return instance.BoundingBox;
        }

        public override BoundingBox TransformBox(Box instance, Transform transformation)
        {
            // The eight corners are transformed one by one and then enclosed, so the result fits
            // the transformed box rather than transforming the old bounding box.
            return new BoundingBox(transformation.TransformList(instance.GetCorners()));
        }

        public override object Transform(Box instance, Transform matrix)
        {
            // info is a transformed copy; instance stays untouched so that it can be compared
            // against it below.
            Box info = instance;
            info.Transform(matrix);
            // The tolerance is 0.1% of the shortest side, clamped to between 1e-8 and 1e-4. A
            // shortest side of 2 gives 0.002, clipped to 0.0001; a side of 0.00005 gives 5e-8,
            // raised to 1e-8.
            double mag = Maths.Min(Math.Abs(instance.X.Length), Math.Abs(instance.Y.Length), Math.Abs(instance.Z.Length));
            double eps = (mag * 0.001).Clip(1e-8, 0.0001);
            // Samples the base corner and its three neighbours along each axis. If all four pass
            // IsCorrect between the original and the transformed box, the Box result is kept;
            // otherwise a Brep carries the full transformation.
            if (matrix.IsCorrect(instance.PointAt(0, 0, 0), info.PointAt(0, 0, 0), eps) &&
                matrix.IsCorrect(instance.PointAt(1, 0, 0), info.PointAt(1, 0, 0), eps) &&
                matrix.IsCorrect(instance.PointAt(0, 1, 0), info.PointAt(0, 1, 0), eps) &&
                matrix.IsCorrect(instance.PointAt(0, 0, 1), info.PointAt(0, 0, 1), eps))
            {
                return info;
            }

            var brep = instance.ToBrep();
            brep.Transform(matrix);
            return brep;
        }

        public override object Deform(Box instance, SpaceMorph morph)
        {
            // The box is morphed as a Brep, and null is returned when the morph reports failure.
            Brep brep = instance.ToBrep();
            return morph.Morph(brep) ? brep : null;
        }
    }
}
