/*
 * Supplies Grasshopper's generic value handling for Tube: comparison, text, serialization through
 * IWriter and IReader, validation, measurement, picking, drawing and transformation. Copy returns
 * the same instance, so tube values are shared rather than duplicated. Transform keeps a Tube when
 * the matrix scales the plane's X and Y axes uniformly and keeps them perpendicular to each other
 * and to Z. Otherwise it falls back to a transformed Brep, and Deform always yields a Brep or
 * null. The nested DisplayProxy draws an icon chosen by classifying the tube next to a grid of its
 * radii, height and wall, and caches formatted text and font measurements between draws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Assistant;
using Display = Grasshopper2.Display;
using EtoDrawing = Eto.Drawing;

namespace Grasshopper2.Types.Assistants
{
    /// <summary>
    /// A Grasshopper type assistant for handling Tube type data.
    /// </summary>
    public sealed class TubeTypeAssistant : TypeAssistant<Tube>
    {
        public override IIcon Icon { get; } = StandardIcons.Parameters.Tube;

        /// <summary>
        /// Public constructor.
        /// The type assistant will take the noun 'tube' as parameter.
        /// </summary>
        public TubeTypeAssistant()
            : base("tube")
        { }

        public override bool Same(Tube a, Tube b) => a.Equals(b);

        public override int Sort(Tube a, Tube b) => a.CompareTo(b);

        public override Prose.Text Text(Tube instance)
        {
            var bbox = instance.BoundingBox;
            // The n field reports one less than the profile's Count.
            return Prose.Text.Create("surface area:", instance.Area, " min:", bbox.Min, " max:", bbox.Max, " n: ", instance.Profile.Count - 1, " r1:", instance.Radius1, " r2:", instance.Radius2, " wall:", instance.Wall);
        }

        public override Tube Copy(Tube instance) => instance;

        public override bool Write(IWriter writer, Name location, Tube instance)
        {
            writer.Tube(location, instance);
            return true;
        }

        public override bool Read(IReader reader, Name location, out Tube instance)
        {
            // When no item exists at the location, the method returns false and sets instance to
            // the default Tube.
            if (reader.HasItem(location))
            {
                instance = reader.Tube(location);
                return true;
            }

            instance = default(Tube);
            return false;
        }

        public override bool Test(Tube instance, out string invalidReason)
        {
            // Validity writes any problems into the sentence. The tube is valid only when nothing
            // was added, and the reason is the sentence text in either case.
            var sentence = new UI.Sentence();
            Validity.Describe(sentence, instance);
            invalidReason = (string)sentence;
            return sentence.Count == 0;
        }

        public override string DescribePrimary(Pear<Tube> pear)
        {
            return pear.Item.ToString(FormatMin);
        }

        public override string DescribeSecondary(Pear<Tube> pear)
        {
            // Checks run in priority order: an unresolved reference is reported before invalidity,
            // and null means there is nothing extra to say.
            if (pear.Meta.HasReferenceId())
                return @"referenced";  // Unresolved reference
            if (!Test(pear.Item))
                return @"invalid";  // Invalid value
            return null;  // Fine
        }
        
        public override IValueDisplay Show(Pear<Tube> pear)
        {
            // A null pear falls back to the base display, so the proxy is only built for an actual
            // item.
            if (pear == null)
                return base.Show(pear);
            return new DisplayProxy(pear.Item);
        }

        public override bool Area(Tube instance, out double area)
        {
            area = instance.Area;
            return true;
       }

        public override bool Volume(Tube instance, out double volume)
        {
            volume = instance.Volume;
            return true;
        }

        public override BoundingBox BoundingBox(Tube instance) => instance.BoundingBox;

        public override BoundingBox TransformBox(Tube instance, Transform transformation)
        {
            // A Brep gives a box fitted after transformation. Without one, the tube's own box is
            // transformed, which is generally looser.
            var brep = instance.ToBrep();
            if (brep == null)
            {
                var bbox = instance.BoundingBox;
                bbox.Transform(transformation);
                return bbox;
            }
            return brep.GetBoundingBox(transformation);
        }

        public override bool ClosestPoint(Tube instance, Point3d locus, out Point3d site)
        {
            // Succeeds only when the parameter search succeeds and the evaluated point is valid;
            // otherwise site is Unset.
            if (instance.ClosestParameters(locus, out double param1, out double param2))
            {
                site = instance.PointAt(param1, param2);
                return site.IsValid;
            }
            site = Point3d.Unset;
            return false;
        }

        public override bool FurthestPoint(Tube instance, Point3d locus, out Point3d site)
        {
            if (instance.FurthestParameters(locus, out double param1, out double param2))
            {
                site = instance.PointAt(param1, param2);
                return site.IsValid;
            }
            site = Point3d.Unset;
            return false;
        }

        public override IEnumerable<GeometryBase> ToGeometry(Pear<Tube> pear)
        {
            // Invalid tubes and tubes without a Brep both yield nothing, so the sequence can be
            // empty.
            if (!Test(pear.Item))
                yield break;
            var brep = pear.Item.ToBrep();
            if (brep != null)
                yield return brep;
        }

        public override void Draw(Pear<Tube> pear, Display.DisplayBag bag)
        {
            bag.AddTube(pear);
        }

        public override bool Pick(Pear<Tube> existing, out Pear<Tube> pear)
        {
            // Only a successful pick replaces the item; the existing pear supplies everything else
            // through WithItem.
            if (StandardPickers.GetTube(out Tube instance) == Result.Success)
            {
                pear = existing.WithItem(instance);
                return true;
            }

            pear = null;
            return false;
        }

        public override object Transform(Tube instance, Transform matrix)
        {
            // The identity matrix returns the very same instance.
            if (matrix.IsIdentity)
                return instance;
            var plane = instance.Plane;
            // Rigid motions within 1e-4 move only the plane, so the radii, wall and height stay
            // unchanged.
            if (matrix.IsRigid(1e-4) == TransformRigidType.Rigid)
            {
                plane.Transform(matrix);
                return instance.WithPlane(plane);
            }
            // The origin and the unit tips of the plane's X, Y and Z axes are transformed to
            // measure how each axis was stretched or skewed.
            var initial = new Point3d[] { plane.Origin, plane.PointAt(1.0, 0.0, 0.0), plane.PointAt(0.0, 1.0, 0.0), plane.PointAt(0.0, 0.0, 1.0) };
            var transformed = matrix.TransformList(initial);
            const double SqrtHalf = 0.7071067811865476;
            double dist1 = transformed[0].DistanceTo(transformed[1]);
            double dist2 = transformed[0].DistanceTo(transformed[2]);
            double dist3 = transformed[0].DistanceTo(transformed[3]);
            // For a uniform in-plane scale s with X and Y still perpendicular, the X–Y tip
            // distance is s·√2, so multiplying by √½ gives s again. For example, s = 2 puts the
            // tips 2.828 apart, which becomes 2 and matches dist1.
            double distAngle = transformed[1].DistanceTo(transformed[2]) * SqrtHalf;
            double r1 = instance.Radius1;
            double r2 = instance.Radius2;
            double wall = instance.Wall;
            double height = instance.Height;
            
            // Falls back to a Brep when the X and Y scales differ, when X and Y are no longer
            // perpendicular, or when either is no longer perpendicular to Z (nonzero dot
            // products). A different scale along Z alone still keeps a Tube.
            if (Math.Abs(dist1 - dist2) > 1e-4 || Math.Abs(dist1 - distAngle) > 1e-4 ||
                Math.Abs((transformed[1] - transformed[0]) * (transformed[3] - transformed[0])) > 1e-4 ||
                Math.Abs((transformed[2] - transformed[0]) * (transformed[3] - transformed[0])) > 1e-4)
            {
                var brep = instance.ToBrep();
                if (brep == null)
                    return null;
                brep.Transform(matrix);
                // A negative determinant means a reflection, so the Brep is flipped to reverse its
                // orientation.
                if (matrix.Determinant < 0.0)
                    brep.Flip();
                return brep;
            }
            
            // The radii and wall scale by the averaged in-plane factor, and the height by the Z
            // factor. Scaling X and Y by 3 and Z by 2 turns r1 = 2 into 6 and a height of 5 into
            // 10.
            double scale = 0.5 * dist1 + 0.5 * dist2;
            r1 *= scale;
            r2 *= scale;
            wall *= scale;
            height *= dist3;

            plane.Transform(matrix);
            // For reflections, the plane is rebuilt with a negated Y axis, which flips the normal
            // derived from X and Y.
            if (matrix.Determinant < 0.0)
                plane = new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
            return new Tube(plane, height, r1, r2, wall);
        }

        public override object Deform(Tube instance, SpaceMorph morph)
        {
            // The result is always a Brep and never a Tube, or null when no brep exists or the morph fails.
            var brep = instance.ToBrep();
            if (brep == null)
                return null;
            if (morph.Morph(brep))
                return brep;
            return null;
        }

        /// <summary>
        /// Draws a lean value view with the classification icon on the left and a 2×2 grid of
        /// labelled numbers. EnsureMeasures clears the cached cells whenever the font size changes,
        /// which forces EnsureValues to reformat on the same draw.
        /// </summary>
        private sealed class DisplayProxy : IValueDisplay
        {
            private const int Rows = 2;
            private const int Columns = 2;
            /// <summary>
            /// The label order matches _numbers (radius 1, radius 2, height, wall). Cell i sits in
            /// row i / Columns and column i % Columns.
            /// </summary>
            private static readonly string[] _labels = new string[] { @"R₁", @"R₂", @"H↑", @"W→" };
            /// <summary>
            /// This is the index of the wall value in _numbers and _labels.
            /// </summary>
            private const int Wall = 3;
            
            public DisplayHeight Height { get; } = DisplayHeight.Lean;

            private readonly IIcon _icon;
            private readonly string _class;
            private readonly Eto.Drawing.CachedTrimmedText[] _cells = new Eto.Drawing.CachedTrimmedText[Rows * Columns];
            private readonly string[] _values = new string[Rows * Columns];
            private readonly string[] _details = new string[Rows * Columns];
            private readonly double[] _numbers;
            private readonly string[] _words;
            private float _formattedWidth;
            private float _measuredSize;
            private float _textHeight;
            private float _charWidth;
            private float _indent;

            public DisplayProxy(Tube tube)
            {
                Classify(tube, out _class, out _icon);
                // _words holds replacement text for special values, and null means the number is
                // formatted normally.
                _numbers = new double[] { tube.Radius1, tube.Radius2, tube.Height, tube.Wall };
                _words = new string[_numbers.Length];
                for (int i = 0; i < _numbers.Length; i++)
                    _words[i] = Word(_numbers[i], wall: i == Wall);
            }

            private void EnsureValues(EtoDrawing.Font font, float width)
            {
                // Formatting is redone only after the cells were cleared or the available width
                // changed.
                if (_cells[0] != null && width.Equals(_formattedWidth))
                    return;
                _formattedWidth = width;
                // Precision steps down from the maximum number of decimals toward 2 and stops at
                // the first setting where every value fits. If none fit, the 2-decimal strings
                // remain.
                for (int decimals = NumberFormat.Honest.MaximumDecimals; decimals >= 2; decimals--)
                {
                    FormatValues(NumberFormat.Honest.Modify(null, null, null, null, null, 2, decimals));
                    bool fits = true;
                    foreach (var value in _values)
                        fits &= font.MeasureString(value).Width <= width;
                    if (fits)
                        break;
                }
                for (int i = 0; i < _numbers.Length; i++)
                {
                    _cells[i] = new Eto.Drawing.CachedTrimmedText(_values[i]);
                    // Details carry the exact value as hover text wherever rounding shortened it.
                    _details[i] = Detail(_numbers[i], _values[i]);
                }
            }

            private void FormatValues(NumberFormat format)
            {
                var texts = new List<StringSequence>(_numbers.Length);
                var indices = new List<int>(_numbers.Length);
                for (int i = 0; i < _numbers.Length; i++)
                {
                    if (_words[i] == null)
                    {
                        indices.Add(i);
                        texts.Add(new StringSequence(format.Format(_numbers[i])));
                    }
                    else
                    {
                        _values[i] = _words[i];
                    }
                }
                // Only true numbers are padded so their '.' characters line up. Trailing padding
                // is trimmed but leading padding is kept, and RegisterDetail relies on it to place
                // hit boxes.
                if (texts.Count > 0)
                {  // Align the numbers by the decimal separator
                    var array = texts.ToArray();
                    StringSequence.Align('.', ' ', array);
                    for (int i = 0; i < array.Length; i++)
                        _values[indices[i]] = array[i][0].TrimEnd();
                }
            }

            private static void Classify(Tube tube, out string name, out IIcon icon)
            {
                Classify(tube, out name, out string resource);
                // The standard tube icon is used when no resource name was set or the named icon
                // is not found.
                icon = AbstractIcon.FromName(resource) ?? StandardIcons.Parameters.Tube;
            }

            private static void Classify(Tube tube, out string name, out string resource)
            {
                resource = null;
                // A true result from Describe is treated as invalid, and the sentence itself is
                // discarded.
                if (Validity.Describe(new UI.Sentence(), tube))
                {
                    name = "Invalid tube";
                    return;
                }
                // Both tests use exact zero, so tiny nonzero values still count as regular
                // dimensions.
                bool flat = tube.Height.Equals(0.0), circle = tube.Radius1.Equals(0.0) && tube.Radius2.Equals(0.0);
                if (flat && circle)
                {
                    name = "Empty tube";
                    return;
                }
                if (circle)
                {
                    name = "Degenerate tube";
                    resource = "TubeSegment";
                    return;
                }
                if (flat)
                {
                    Flatten(tube, out name, out resource);
                    return;
                }
                // Cylinder takes precedence over cone. The icon name joins kind and group, so a
                // solid cone gives resource "ConeSolid" and the name "Solid cone".
                string kind = tube.IsCylindrical ? "Cylinder" : tube.IsConical ? "Cone" : "Trunc";
                string group, detail;
                if (tube.IsShell)
                {
                    group = "Shell";
                    detail = "Thin";
                }
                else if (tube.IsSolid)
                {
                    group = "Solid";
                    detail = "Solid";
                }
                else
                {
                    group = "WithWall";
                    detail = "Tubular";
                }
                resource = kind + group;
                name = detail + " " + kind.ToLowerInvariant();
            }

            private static void Flatten(Tube tube, out string name, out string resource)
            {
                double outer = Math.Max(tube.Radius1, tube.Radius2);
                // Shells use the smaller outer radius as the inner edge, while other tubes use the
                // smaller inner radius. Equal inner and outer values give a circle, and a zero
                // inner value gives a disc.
                double inner = tube.IsShell ? Math.Min(tube.Radius1, tube.Radius2) : Math.Min(tube.Radius1Inner, tube.Radius2Inner);
                if (inner.Equals(outer))
                {  // Thin open rim: the outer edge
                    name = "Circle";
                    resource = "DiscShell";
                }
                else if (inner.Equals(0.0))
                {  // Solid filled disc
                    name = "Disc";
                    resource = "DiscSolid";
                }
                else
                {  // Annulus: two disjoint rim boundaries
                    name = "Annulus";
                    resource = "DiscWithWall";
                }
            }
            
            private static string Word(double value, bool wall)
            {
                // Zero becomes "shell" only in the wall slot, while positive infinity reads
                // "solid" in any slot.
                if (wall && value.Equals(0.0))
                    return "shell";
                if (double.IsPositiveInfinity(value))
                    return "solid";
                return null;
            }
            
            private static string Detail(double value, string rounded)
            {
                if (double.IsInfinity(value) || double.IsNaN(value))
                    return null;
                // A detail appears only when the round-trip text is longer than what is shown. For
                // example, 2.5 shown as "2.50" gets none, but 1.23456 shown as "1.23" does.
                string exact = value.ToString("R", CultureInfo.InvariantCulture);
                return exact.Length > rounded.Trim().Length ? exact : null;
            }
            
            void IValueDisplay.Draw(Eto.Drawing.Context context, EtoDrawing.Font font, EtoDrawing.Color background, ValueDisplayFrame frame)
            {
                var accounting = frame.Inner;
                // The icon column is as wide as the frame is tall, capped at a third of its width.
                float labelWidth = Math.Min(accounting.Height, accounting.Width / 3f);
                accounting.SplitHorizontal(accounting.X + labelWidth, out EtoDrawing.RectangleF box, out EtoDrawing.RectangleF text);
                box = box.ToInnerSquare();
                _icon?.Draw(new IconContext(context, box.AdjustSides(-1f), background));
                frame.AddDetail(box, _class);
                DrawDimensions(context.Graphics, font, background, text.AdjustSides(-5f, 0f, 0f, 0f), frame);
            }
            
            private void DrawDimensions(EtoDrawing.Graphics graphics, EtoDrawing.Font font, EtoDrawing.Color background, EtoDrawing.RectangleF box, ValueDisplayFrame frame)
            {
                float rowHeight = box.Height / Rows;
                float columnWidth = box.Width / Columns;
                float singleLineHeight = font.Ascent + font.Descent + font.Leading;
                // The font is shrunk when a row is shorter than one line. The 0.99 threshold skips
                // resizing for negligible differences.
                float shrink = Math.Min(1.0f, rowHeight / singleLineHeight);
                if (shrink < 0.99f)
                    font = font.Resize(font.Size * shrink);
                EnsureMeasures(font); // Must be after font resize
                // The usable width leaves room for the label indent and a one-character right
                // margin.
                EnsureValues(font, columnWidth - _indent - _charWidth);  // Re-layout if the column width changes
                var prefix = background.Contrast(0.8f);
                using (var textBrush = new EtoDrawing.SolidBrush(prefix))
                {
                    for (int i = 0; i < _cells.Length; i++)
                    {
                        var cell = new EtoDrawing.RectangleF(box.X + (i % Columns) * columnWidth, box.Y + (i / Columns) * rowHeight, columnWidth, rowHeight);
                        var labelLocation = new EtoDrawing.PointF(cell.X, cell.Y + 0.5f * (rowHeight - _textHeight));
                        // Labels use the contrast colour at 40% alpha so the values stand out.
                        graphics.DrawText(font, prefix.WithA(0.4f), labelLocation, _labels[i]);
                        var column = cell.AdjustSides(-_indent, 0f, -_charWidth, 0f);
                        _cells[i].Draw(graphics, textBrush, font, column, -1, 0);
                        RegisterDetail(frame, i, column);
                    }
                }
            }

            private void RegisterDetail(ValueDisplayFrame frame, int index, EtoDrawing.RectangleF bounds)
            {
                string detail = _details[index];
                if (detail == null)
                    return;
                string formatted = _values[index];
                // The hit box is offset by the leading pad characters and sized to the trimmed
                // text, using the width of "0" per character, then clipped to the cell.
                int leading = formatted.Length - formatted.TrimStart().Length;
                float y = bounds.Y + 0.5f * (bounds.Height - _textHeight);
                var hit = new EtoDrawing.RectangleF(bounds.X + leading * _charWidth, y, formatted.Trim().Length * _charWidth, _textHeight);
                frame.AddDetail(EtoDrawing.RectangleF.Intersect(hit, bounds), detail);
            }
            
            private void EnsureMeasures(EtoDrawing.Font font)
            {
                if (font.Size.Equals(_measuredSize))
                    return;
                _measuredSize = font.Size;
                Array.Clear(_cells, 0, _cells.Length);  // Resize invalidates the wrap cache
                var cell = font.MeasureString("0");
                _textHeight = cell.Height;
                _charWidth = cell.Width;
                float labelWidth = 0;
                for (int i = 0; i < _labels.Length; i++)
                    labelWidth = Math.Max(labelWidth, font.MeasureString(_labels[i]).Width);
                // The indent is the widest label plus one character, so every value column starts
                // at the same x.
                _indent = labelWidth + _charWidth;
            }
        }
    }
}
