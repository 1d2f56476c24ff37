/*
 * Renders documentation images to PNG files: Hilbert curve diagrams, an antipodal-point figure, a
 * banner, a logo drawn from curves with a blurred shadow, modifier icons, and previews of objects
 * and icons. Each method tagged with the Painter attribute takes a target path, draws into a new
 * 32-bit RGBA bitmap through an Eto Graphics, and saves it there. PaintInBackground runs any such
 * paint action on its own thread. It writes first to a ".partial.png" file that also marks the job
 * as in progress, then moves that file to the final path. The logo letter methods build Rhino
 * curves in local units and get their placement from a point-mapping function the caller passes
 * in.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.UI.Skinning;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using EGraphics = Eto.Drawing.Graphics;
using EColors = Eto.Drawing.Colors;
using EPens = Eto.Drawing.Pens;
using ESystemColors = Eto.Drawing.SystemColors;
using EFonts = Eto.Drawing.Fonts;
using EStyles = Eto.Drawing.FontStyle;
using EPoint = Rhino.Geometry.Point3d;
using EVector = Rhino.Geometry.Vector3d;
using EPlane = Rhino.Geometry.Plane;
using EColor = Eto.Drawing.Color;
using EBitmap = Eto.Drawing.Bitmap;
using EImage = Eto.Drawing.Image;
using EPoly = Rhino.Geometry.PolyCurve;
using ECrv = Rhino.Geometry.Curve;
using ELn = Rhino.Geometry.Line;
using EArc = Rhino.Geometry.Arc;
using ECir = Rhino.Geometry.Circle; 
using EBrushes = System.Drawing.Brushes;
using EBrush = System.Drawing.SolidBrush;
using System.Threading;
using EXForm = System.Drawing.Drawing2D.Matrix;

namespace Grasshopper2.Documentation
{
    internal static partial class Painter
    {
        /// <summary>
        /// Draws three 700-px panels side by side, for curve depths 2, 3 and 4. Each panel frame is
        /// the 700-px square with AdjustSides(-35) applied, moved 700 px right for the next depth.
        /// </summary>
        [Painter("HilbertCoordinateIterations")]
        static void HilbertCoordinateIterations(string path)
        {
            // 3 × 700 = 2100 px wide, one column per depth.
            const int total_width = 3 * 700;
            const int total_height = 700;

            using (EBitmap image = new EBitmap(total_width, total_height, global::Eto.Drawing.PixelFormat.Format32bppRgba))
            {
                using (EGraphics g = new EGraphics(image))
                {
                    g.Clear();
                    RectangleF frame = new RectangleF(0, 0, 700, 700).AdjustSides(-35);
                    DrawHilbertCurve(g, frame, 2);
                    frame = frame.Move(700, 0);
                    DrawHilbertCurve(g, frame, 3);
                    frame = frame.Move(700, 0);
                    DrawHilbertCurve(g, frame, 4);
                }
                image.Save(path);
            }
        }

        /// <summary>
        /// Draws one Hilbert diagram. It draws a dashed frame with a title, then a polyline through
        /// sampled curve points, then labelled marker points. Each curve parameter t in [0,1] goes
        /// through HilbertParameterToUnitSquare, and the resulting unit-square point is mapped into
        /// the frame with PointAt.
        /// </summary>
        static void DrawHilbertCurve(EGraphics graphics, RectangleF frame, int depth)
        {
            using (Pen pen = new Pen(EColors.Black.WithA(0.3f), 2))
            {
                pen.SetDash(3, 3);
                graphics.DrawRectangle(pen, frame);
                // PointAt(0.5, 1.01) is the frame's horizontal middle, 1% past its far y edge, so
                // the title sits just outside the frame.
                graphics.DrawAnchoredText(StandardFonts.Sans(FontSize.Large), EColors.Black, $"Hilbert Curve (k={depth})", TextAnchor.UpperMiddle, frame.PointAt(0.5f, 1.01f));
            }

            List<PointF> ps = new List<PointF>();
            // The curve is drawn as straight segments between these samples, so the sample count
            // sets how smooth the deepest curve looks.
            foreach (double t in 0.0.ArrayTo(1.0, 1000))
            {
                var p = Maths.Maps.HilbertParameterToUnitSquare(depth, t);
                PointF u = frame.PointAt((float)p.X, (float)p.Y);
                ps.Add(u);
            }

            using (Pen pen = new Pen(EColors.Black, 2))
            {

                graphics.DrawLines(pen, ps);
            }

            // Labelled markers go on the parameters from ArrayTo(1.0, ExamplePadding). They are
            // drawn after the polyline so they stay on top.
            foreach (double t in 0.0.ArrayTo(1.0, ExamplePadding))
            {
                var p = Maths.Maps.HilbertParameterToUnitSquare(depth, t);
                PointF u = frame.PointAt((float)p.X, (float)p.Y);
                graphics.DrawColourPivot(EColors.White, u, 5);
                // The balloon is nudged 2 px toward the top of the image, and t is shown with one
                // decimal, e.g. "0.5".
                graphics.DrawBalloonLabel(u.Move(0, -2), $"{t:0.0}", StandardFonts.Sans(FontSize.Large), EColors.White);
            }
        }

        /// <summary>
        /// Draws two parallel pink lines and nine points. The first and last points are joined by a
        /// dashed teal segment and coloured teal; the points in between are grey.
        /// </summary>
        [Painter("AntipodalPoints")]
        static void AntipodalPoints(string path)
        {
            const int total_width = 6 * 300;
            const int total_height = 3 * 300;

            using (EBitmap image = new EBitmap(total_width, total_height, global::Eto.Drawing.PixelFormat.Format32bppRgba))
            {
                using (EGraphics g = new EGraphics(image))
                {
                    g.Clear(EColors.Transparent);

                    // ps[0] = (600,200) lies on the upper line, whose y = 300 − x/6 gives 200 at x
                    // = 600. ps[8] = (1200,700) lies on the lower line, whose y = 900 − x/6 gives
                    // 700 at x = 1200.
                    PointF[] ps = new PointF[]
                    {
                        new PointF(2 * 300, 200), new PointF(3 * 300, 200), new PointF(3 * 300 + 100, 300), 
                        new PointF(2 * 300 + 100, 500), new PointF(3 * 300 + 200, 500), 
                        new PointF(5 * 100, 600), new PointF(4 * 300 + 100, 600), 
                        new PointF(2 * 300 + 200, 700), new PointF(4 * 300, 700)
                    };
                    using (Pen pen = new Pen(OpenColor.Pink8, 6))
                    {
                        // Both lines fall 300 px over the 1800-px width, so they are parallel and
                        // 600 px apart vertically.
                        g.DrawLine(pen, 0, 3 * 100, 6 * 300, 0);
                        g.DrawLine(pen, 0, 9 * 100, 6 * 300, 6 * 100);
                    }
                    using (Pen pen = new Pen(OpenColor.Teal8, 4))
                    using(SolidBrush brush = new SolidBrush(OpenColor.Teal4))
                    {
                        // The dash is only for the connecting segment. The pen is reset to solid
                        // before the two circle outlines are drawn.
                        pen.SetDash(2,2);
                        g.DrawLine(pen, ps[0], ps[8]);
                        pen.DashStyle = global::Eto.Drawing.DashStyles.Solid;
                        g.FillCircle(brush, new CircleF(ps[0], 6));
                        g.DrawCircle(pen, new CircleF(ps[0], 6));
                        g.FillCircle(brush, new CircleF(ps[8], 6));
                        g.DrawCircle(pen, new CircleF(ps[8], 6));
                    }
                    using (Pen pen = new Pen(EColors.Black, 4))
                    using (SolidBrush brush = new SolidBrush(EColors.LightGrey))
                    {
                        // Indices 0 and Length−1 are skipped so the teal end points are not
                        // painted over in grey.
                        for (int i = 1; i < ps.Length - 1; i++)
                        {
                            g.FillCircle(brush, new CircleF(ps[i], 6));
                            g.DrawCircle(pen, new CircleF(ps[i], 6));
                        }
                    }
                }
                image.Save(path);
            }
        }

        /// <summary>
        /// Builds a transparent placeholder image with a red outline and dashed red diagonals. The
        /// caller owns the returned bitmap.
        /// </summary>
        internal static EBitmap VoidImage(int width, int height)
        {
            EBitmap image = new EBitmap(width, height, global::Eto.Drawing.PixelFormat.Format32bppRgba);
            using (EGraphics g = new EGraphics(image))
            {
                g.Clear(EColors.Transparent);
                // The outline rectangle is width−1 by height−1 so its right and bottom edges fall
                // on the last pixel row and column.
                g.DrawRectangle(OpenColor.Red8, new Rectangle(0, 0, width - 1, height - 1));
                using (Pen pen = new Pen(OpenColor.Red8, 1))
                {
                    pen.SetDash(2, 2);
                    g.DrawLine(pen, 0, 0, width, height);
                    g.DrawLine(pen, 0, height, width, 0);
                }
            }
            return image;
        }

        /// <summary>
        /// Centres the banner image at the top of a transparent 3000×700 canvas, scaled to 800 px
        /// wide with its aspect ratio kept. For a 1600×400 source, new_height = 400 × 0.5 = 200 and
        /// x = 1500 − 400 = 1100. When there is no banner image, a 1000×300 placeholder is saved
        /// instead.
        /// </summary>
        [Painter("GrasshopperBanner")]
        public static void GrasshopperBanner(string path)
        {
            EBitmap image = Instances.GrasshopperBannerImage;

            if (image == null)
            {
                VoidImage(1000, 300).Save(path);
                return;
            }

            float new_width = 800;
            float new_height = image.Height * (new_width / image.Width);
            EBitmap banner = new EBitmap(3 * 1000, 700, global::Eto.Drawing.PixelFormat.Format32bppRgba);
            using (EGraphics g = new EGraphics(banner))
            {
                g.Clear(EColors.Transparent);
                g.DrawImage(image, banner.Width / 2 - new_width / 2, 0, new_width, new_height);
            }
            banner.Save(path);
            banner.Dispose();
            image.Dispose();
        }


        /// <summary>
        /// Draws the logo in logo units, 10 px each, on a 1400×390 canvas. Each curve becomes a
        /// chain of dots whose colour shades along the curve. A blurred black copy of the result is
        /// then placed underneath as a shadow.
        /// </summary>
        [Painter("GrasshopperLogo")]
        public static void GrasshopperLogo(string path)
        {
            // Dot radii in logo units: 2.5 (25 px) for the letters and 1.5 (15 px) for the two
            // small "2" glyphs.
            const float radius = 2.5f;
            const float text_radius = 1.5f;
            int scale = 10;
            int real_width = 140 * scale;
            int real_height = 39 * scale;

            using (EBitmap bitmap = new EBitmap(real_width, real_height, global::Eto.Drawing.PixelFormat.Format32bppRgba))
            {
                using (EGraphics g = new EGraphics(bitmap))
                {
                    g.Clear(EColors.Transparent);

                    EPoint pivot = new EPoint();
                    pivot.X = 5;
                    pivot.Y = 25;
                    // V adds the captured pivot to local letter coordinates. The closure reads
                    // pivot each time it is called, so changing pivot.X moves the next letter.
                    EPoint V(double x, double y)
                    {
                        return new EPoint(x, y, 0) + pivot;
                    };

                    // Draws a curve in logo units as dots one pixel apart, shading from a to b
                    // along the curve.
                    void SketchItem(ECrv curve, float r, EColor a, EColor b)
                    {
                        // A step of 1/scale is 0.1 logo units, which is one pixel, so the dots
                        // overlap into a solid stroke. The end points are included. A null result
                        // means the division failed, and that curve is skipped.
                        double[] parameters = curve.DivideByLength(1.0 / scale, true);
                        if (parameters is null) return;
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            EPoint point = curve.PointAt(parameters[i]);
                            // The shade fraction is the curve parameter over the last parameter,
                            // so it follows parameter rather than arc length. On a domain of 0..9
                            // split at integers, the dot at 4 is 4/9 of the way from a to b.
                            EColor colour = a.MoveTo(b, (float)(parameters[i] / parameters.Last()), true);
                            // Logo units become pixels by multiplying by scale.
                            g.FillCircle(colour, new CircleF((float)(point.X * scale), (float)(point.Y * scale), r * scale));
                        }
                    }

                    // Logo_* are iterators, so V runs while the loop enumerates them. The pivot
                    // has to be set before each loop, and these steps must stay in this order. The
                    // baseline sits at y = 25 units. The letters rise to y − 10, h reaches y − 20,
                    // and g and p drop to y + 9.
                    foreach (var item in Logo_g(V))
                        SketchItem(item, radius, OpenColor.Yellow9, OpenColor.Yellow7);

                    pivot.X = 19;
                    foreach (var item in Logo_r(V))
                        SketchItem(item, radius, OpenColor.Yellow8, OpenColor.Yellow6);

                    pivot.X = 25;
                    foreach (var item in Logo_a(V))
                        SketchItem(item, radius, OpenColor.Yellow7, OpenColor.Yellow5);

                    pivot.X = 40;
                    foreach (var item in Logo_s(V))

                        SketchItem(item, radius, OpenColor.Yellow4, OpenColor.Yellow6);
                    pivot.X = 59;
                    foreach (var item in Logo_h(V))
                        SketchItem(item, radius, OpenColor.Cyan9, OpenColor.Cyan6);

                    pivot.X = 73;
                    foreach (var item in Logo_o(V))

                        SketchItem(item, radius, OpenColor.Cyan8, OpenColor.Cyan5);
                    pivot.X = 89;
                    foreach (var item in Logo_p(V))

                        SketchItem(item, radius, OpenColor.Cyan7, OpenColor.Cyan4);
                    pivot.X = 106;
                    foreach (var item in Logo_e(V))

                        SketchItem(item, radius, OpenColor.Pink9, OpenColor.Pink6);
                    pivot.X = 122;
                    // The final letter reuses the r glyph with pink shades.
                    foreach (var item in Logo_r(V))

                        SketchItem(item, radius, OpenColor.Pink8, OpenColor.Pink5);


                    // The two "2" glyphs sit higher, at y = 13, with the smaller radius and in
                    // grey.
                    pivot.X = 49;
                    pivot.Y = 13;
                    foreach (var item in Logo_2(V))

                        SketchItem(item, text_radius, OpenColor.Gray8, OpenColor.Gray6);

                    pivot.X = 99;
                    foreach (var item in Logo_2(V))

                        SketchItem(item, text_radius, OpenColor.Gray8, OpenColor.Gray6);
                }

                // The clone becomes the shadow layer. The untouched original is drawn over it
                // afterwards.
                EBitmap ESD = bitmap.Clone();
                using (global::Eto.Drawing.BitmapData data = ESD.Lock())
                {
                    // There is a transparent undercolour!
                    for (int x = 0; x < ESD.Width; x++)
                    {
                        for (int y = 0; y < ESD.Height; y++)
                        {
                            // Every pixel becomes black at 0.4 times its old alpha, so an opaque
                            // dot gives shadow alpha 0.4 and transparent pixels stay transparent.
                            data.SetPixel(x, y, new EColor(0, 0, 0, 0.4f * data.GetPixel(x, y).A));
                        }
                    }
                    data.Blur(Imaging.Shaders.BlurProfileType.Gaussian,30,30);
                }
                using (EGraphics g = new EGraphics(ESD))
                {
                    // The logo is drawn at (0,0), so the shadow has no offset and spreads evenly
                    // around the logo.
                    g.DrawImage(bitmap, 0, 0);
                }
                ESD.Save(path);
            }
        }

        /// <summary>
        /// Letter shapes use local units with negative y upwards: x-height runs 0 to −10, and
        /// descenders go to positive y. The first curve is the descender and tail; the second is
        /// the bowl.
        /// </summary>
        static IEnumerable<ECrv> Logo_g(Func<double, double, EPoint> V)
        {
            EPoly curve = new EPoly();
            curve.Append(new ELn(V(8, -10), V(8, +5)));
            curve.Append(new EArc(V(8, +5), V(4, 9), V(0, 5)));
            yield return curve;

            curve = new EPoly();
            curve.Append(new EArc(V(8, -6), V(4, -10), V(0, -6)));
            curve.Append(new ELn(V(0, -6), V(0, -4)));
            curve.Append(new EArc(V(0, -4), V(4, 0), V(8, -4)));
            yield return curve;
        }
        static IEnumerable<ECrv> Logo_r(Func<double, double, EPoint> V)
        {
            // RhinoCommon's Arc(start, tangent, end) starts at (0,−6) heading in −Y and ends at
            // (4,−10), which forms the r's shoulder.
            yield return new Rhino.Geometry.ArcCurve(new EArc(V(0, -6), -EVector.YAxis, V(4, -10)));
            yield return new Rhino.Geometry.LineCurve(V(0, 0), V(0, -10));
        }
        static IEnumerable<ECrv> Logo_a(Func<double, double, EPoint> V)
        {
            yield return new Rhino.Geometry.PolylineCurve(
                new[] { V(0, 0), V(5, -10), V(10, 0) });
        }
        static IEnumerable<ECrv> Logo_s(Func<double, double, EPoint> V)
        {
            EPoly curve = new EPoly();
            curve.Append(new ELn(V(1, 2), V(3, 2)));
            curve.Append(new EArc(V(3, 2), V(6, -1), V(3, -4)));
            curve.Append(new EArc(V(3, -4), V(0, -7), V(3, -10)));
            curve.Append(new ELn(V(3, -10), V(5, -10)));
            yield return curve;
        }
        /// <summary>
        /// A zigzag polyline 5 units wide and 10 tall.
        /// </summary>
        static IEnumerable<ECrv> Logo_z(Func<double, double, EPoint> V)
        {
            yield return new Rhino.Geometry.PolylineCurve(
                new[] { V(0, 0), V(5, 0), V(0, -10), V(5, -10) });
        }
        static IEnumerable<ECrv> Logo_h(Func<double, double, EPoint> V)
        {
            yield return new Rhino.Geometry.LineCurve(V(0, 0), V(0, -20));
            EPoly curve = new EPoly();
            curve.Append(new EArc(V(0, -6), V(4, -10), V(8, -6)));
            curve.Append(new ELn(V(8, -6), V(8, 0)));
            yield return curve;
        }
        static IEnumerable<ECrv> Logo_o(Func<double, double, EPoint> V)
        {
            // The circle through (0,−5), (5,0) and (10,−5) has its centre at (5,−5) and a radius
            // of 5.
            yield return new Rhino.Geometry.ArcCurve(new ECir(V(0, -5), V(5, 0), V(10, -5)));
        }
        static IEnumerable<ECrv> Logo_p(Func<double, double, EPoint> V)
        {
            yield return new Rhino.Geometry.LineCurve(V(0, -10), V(0, +9));
            EPoly curve = new EPoly();
            curve.Append(new EArc(V(0, -6), V(4, -10), V(8, -6)));
            curve.Append(new ELn(V(8, -6), V(8, -4)));
            curve.Append(new EArc(V(8, -4), V(4, 0), V(0, -4)));
            yield return curve;
        }
        static IEnumerable<ECrv> Logo_e(Func<double, double, EPoint> V)
        {
            EPoly curve = new EPoly();
            // An arc from (5,0) through (0,−5) to (10,−5) on the same radius-5 circle, followed by
            // the crossbar back to (2,−5).
            curve.Append(new EArc(V(5, 0), V(0, -5), V(10, -5)));
            curve.Append(new ELn(V(10, -5), V(2, -5)));
            yield return curve;
        }
        static IEnumerable<ECrv> Logo_2(Func<double, double, EPoint> V)
        {
            EPoly curve = new EPoly();
            // The top hook runs through (0,−6) and (5,−6), so its circle's centre lies at x = 2.5.
            // The hook then drops diagonally to the origin and ends in a 5-unit base line.
            curve.Append(new EArc(V(0, -6), V(5, -6), V(4.23, -4.23)));
            curve.Append(new ELn(V(4.23, -4.23), V(0, 0)));
            curve.Append(new ELn(V(0, 0), V(5, 0)));
            yield return curve;
        }

        /// <summary>
        /// Returns true at once in both cases. If the partial file already exists, another paint
        /// job is taken to be running and nothing is started. Otherwise a background thread paints
        /// into the partial path and then moves the file to the final path.
        /// </summary>
        internal static bool PaintInBackground(string path, Action<string> paint)
        {
            string partial = PartialImagePath(path);
            if (File.Exists(partial))
                return true;

            // The empty marker file is written before the thread starts, so a second call for the
            // same path made in the meantime returns without starting a duplicate.
            File.WriteAllBytes(partial, Array.Empty<byte>());
            Thread t = new Thread(() =>
            {
                try
                {
                    using (global::Eto.Platform.Instance.ThreadStart())
                    {
                        // The paint action runs inside an Eto platform ThreadStart scope so
                        // drawing works off the main thread.
                        paint(partial);
                    }
                    // If the final file appeared while painting, it is kept and the partial file
                    // is dropped, because File.Move would fail onto an existing file.
                    if (File.Exists(path))
                        File.Delete(partial);
                    else
                        File.Move(partial, path);
                }
                catch (Exception e)
                {
                    // Errors are logged with the image's file name instead of escaping the thread.
                    Diagnostics.Logger.Add(e, "Painting documentation image " + Path.GetFileName(path));
                    try
                    {
                        // Deleting the marker lets a later call try again. A failure to delete is
                        // swallowed so that error handling itself cannot throw.
                        File.Delete(partial);
                    }
                    catch { }
                }
            });
            // Background threads do not keep the process alive at exit.
            t.IsBackground = true;
            // WPF UI objects need a single-threaded apartment thread.
            if (global::Eto.Platform.Instance.IsWpf)
        t.SetApartmentState(ApartmentState.STA);
            t.Start();
            return true;
        }

        /// <summary>
        /// Replaces the extension, e.g. "logo.png" becomes "logo.partial.png".
        /// </summary>
        internal static string PartialImagePath(string path)
          => Path.ChangeExtension(path, ".partial.png");

        /// <summary>
        /// Draws the icon over the full 256×256 bitmap through an IconContext that wraps the
        /// graphics with a transparent background.
        /// </summary>
        static void PaintModifierIcon(string path, IIcon icon)
        {
            using (EBitmap image = new EBitmap(256, 256, global::Eto.Drawing.PixelFormat.Format32bppRgba))
            {
                using (EGraphics g = new EGraphics(image))
                {
                    g.Clear();
                    var context = new IconContext(
                        Eto.Drawing.Context.CreateFromGraphics(g, EColors.Transparent),
                        new RectangleF(0, 0, image.Width, image.Height),
                        EColors.White);
                    icon.Draw(context);
                }
                image.Save(path);
            }
        }

        /// <summary>
        /// Each wrapper ties a Painter name to one StandardIcons factory, using the shared 256-px
        /// painter.
        /// </summary>
        [Painter("ModifierFlattenIcon")]
        static void ModifierFlattenIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierFlatten());

        [Painter("ModifierGraftIcon")]
        static void ModifierGraftIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierGraft());

        [Painter("ModifierExpressionIcon")]
        static void ModifierExpressionIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierExpression());

        [Painter("ModifierRemoveNullsIcon")]
        static void ModifierRemoveNullsIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierRemoveNulls());

        [Painter("ModifierRemoveInvalidsIcon")]
        static void ModifierRemoveInvalidsIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierRemoveInvalid());

        [Painter("ModifierRemoveEmptyIcon")]
        static void ModifierRemoveEmptyIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierRemoveEmpty());

        [Painter("ModifierRenumberIcon")]
        static void ModifierRenumberIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierRenumber());

        [Painter("ModifierRandomiseIcon")]
        static void ModifierRandomiseIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierRandomise());

        [Painter("ModifierSortIcon")]
        static void ModifierSortIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierSort());

        [Painter("ModifierReverseIcon")]
        static void ModifierReverseIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierReverse());

        [Painter("ModifierTrimIcon")]
        static void ModifierTrimIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierTrim());

        [Painter("ModifierSimplifyIcon")]
        static void ModifierSimplifyIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierSimplify());

        [Painter("ModifierUppercaseIcon")]
        static void ModifierUppercaseIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierUppercase());

        [Painter("ModifierLowercaseIcon")]
        static void ModifierLowercaseIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierLowercase());

        [Painter("ModifierUnitiseIcon")]
        static void ModifierUnitiseIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierUnitise());

        /// <summary>
        /// Returns false when textId is not a Guid or no object proxy has that id. Otherwise it
        /// saves the proxy's own drawing. The height is ExampleBottom × scale / 3 in integer
        /// arithmetic, multiplied before dividing; values 100 and 2 give 66.
        /// </summary>
        internal static bool PaintObjectPreview(string textId, string path)
        {
            if (!Guid.TryParse(textId, out Guid id))
                return false;

            ObjectProxy proxy = ObjectProxies.FindById(id);
            if (proxy is null)
                return false;

            int s = PreviewScale;
            int h = ExampleBottom * s / 3;
            using (EBitmap image = proxy.Draw(s, h, PreviewSkin))
            {
                image.Save(path);
            }
            return true;
        }

        /// <summary>
        /// A Guid selects the icon of the object with that id, and any other text is treated as an
        /// icon name. Returns false when neither finds an icon.
        /// </summary>
        internal static bool PaintIconPreview(string textId, string path)
        {
            IIcon icon;
            if (Guid.TryParse(textId, out Guid id))
                icon = ObjectProxies.FindById(id)?.Icon;
            else
                icon = AbstractIcon.FromName(textId);

            if (icon is null)
                return false;

            // Vector icons are drawn at four times their native size, and others at 96×96. Twelve
            // px are then added to each side length, so a 24×24 vector icon gives 108×108. The
            // bitmap is drawn with a 6-px argument and a fully transparent control-colour
            // background.
            global::Eto.Drawing.Size size = new global::Eto.Drawing.Size(96, 96);
            if (icon is VectorIcon vector)
                size = vector.Size * 4;
            size += 12;
            using (EBitmap bitmap = icon.DrawToBitmap(size, 6, ESystemColors.Control.WithA(0)))
            {
                bitmap.Save(path);
            }
            return true;
        }
    }
}
