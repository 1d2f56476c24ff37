/*
 * Renders fixed documentation illustrations into bitmaps and saves each one to the path it is
 * given. Each method tagged with a Painter key builds one image. The three continuity diagrams
 * share PolynomialGraph, which plots a pair of cubics and their derivatives on an OrthoGrid; it
 * maps sample points through GraphSegment and Label, both of which use the grid's GridToControl.
 * The continuity diagrams may add a magnified detail on top. The other painters draw
 * coordinate-system and matrix diagrams directly with Eto Graphics calls.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Grid;
using MathNet.Numerics;

namespace Grasshopper2.Documentation
{
    internal static partial class Painter
    {
        /// <summary>
        /// Returns a 2000×1000 bitmap with f, g and their first derivatives plotted over x in [-6,
        /// 6], plus a ringed marker at (1, f(1)). The caller owns the bitmap and must dispose it;
        /// the continuity painters pick f and g so that they meet at x = 1.
        /// </summary>
        private static Bitmap PolynomialGraph(
            Polynomial f,
            Polynomial g)
        {
            // The bitmap has an alpha channel so that Clear(null) below can leave the background
            // transparent.
            var bmp = new Bitmap(2000, 1000, PixelFormat.Format32bppRgba);
            using (var g2 = new Graphics(bmp))
            {
                g2.Clear(null);
                var grid = OrthoGrid.Default.WithAxisColours(Colors.DimGray, Colors.DimGray);
                // Places the grid origin at control pixel (1000, 200) with a unit size of 185×100;
                // GraphSegment, Label and the marker all map through this same setup.
                grid.Setup(new RectangleF(0.0f, 0.0f, bmp.Width, bmp.Height), new PointF(1000.0f, 200.0f), new SizeF(185.0f, 100.0f));
                // The grid is drawn first so that every curve is painted over it.
                grid.Draw(Context.CreateFromGraphics(g2, Colors.Transparent), GridElements.All);

                var fc = OpenColor.Red8;
                var gc = OpenColor.Cyan7;

                using (var pen = new Pen(fc, 3.0f))
                {
                    // Derivatives get thin dashed pens and are drawn before the functions, so the
                    // thick solid f and g curves end up on top. Their labels sit at x = 3.
                    pen.SetDash([2.0f, 2.0f]);
                    pen.LineCap = PenLineCap.Round;
                    g2.DrawLines(pen, GraphSegment(grid, f.Differentiate(), -6.0, 6.0));
                    g2.DrawCenteredText(Label(grid, f.Differentiate(), 3.0), OsFonts.Default(ExampleBottom), fc, "fʹ(x)");
                }

                using (var pen = new Pen(gc, 3.0f))
                {
                    pen.SetDash([2.0f, 2.0f]);
                    pen.LineCap = PenLineCap.Round;
                    g2.DrawLines(pen, GraphSegment(grid, g.Differentiate(), -6.0, 6.0));
                    g2.DrawCenteredText(Label(grid, g.Differentiate(), 3.0), OsFonts.Default(ExampleBottom), gc, "gʹ(x)");
                }

                // The function labels are placed at different x values (-3.5 for f, -0.5 for g) so
                // the two captions do not overlap.
                using (var pen = new Pen(fc, 5.0f))
                {
                    g2.DrawCenteredText(Label(grid, f, -3.5), OsFonts.Bold(ExampleBottom), fc, "f(x)");
                    g2.DrawLines(pen, GraphSegment(grid, f, -6.0, 6.0));
                }

                using (var pen = new Pen(gc, 5.0f))
                {
                    g2.DrawCenteredText(Label(grid, g, -0.5), OsFonts.Bold(ExampleBottom), gc, "g(x)");
                    g2.DrawLines(pen, GraphSegment(grid, g, -6.0, 6.0));
                }

                // Marks the join point x = 1. A black disc of radius 8 under a white disc of
                // radius 5 gives a white dot with a 3-pixel black ring.
                grid.GridToControl(1, f.Evaluate(1), out double x, out double y);
                g2.FillCircle(Colors.Black, new CircleF((float)x, (float)y, 8.0f));
                g2.FillCircle(Colors.White, new CircleF((float)x, (float)y, 5.0f));
            }

            return bmp;
        }

        /// <summary>
        /// Maps sampled x values on f into control-space points for DrawLines. Each sample is
        /// evaluated as y = f(x) and converted by the grid, so the returned polyline follows the
        /// grid's scale and origin.
        /// </summary>
        static PointF[] GraphSegment(OrthoGrid grid, Polynomial f, double x0, double x1)
        {
            var Xs = FloatingPointExtensionMethods.ArrayTo(x0, x1, 0.1);
            var pts = new PointF[Xs.Length];
            for (int i = 0; i < Xs.Length; i++)
            {
                var Y = f.Evaluate(Xs[i]);
                grid.GridToControl(Xs[i], Y, out double x, out double y);
                pts[i] = new PointF((float)x, (float)y);
            }
            return pts;
        }

        /// <summary>
        /// Returns the control position of (x, f(x)) lifted 25 pixels. Screen y grows downward, so
        /// subtracting moves the caption above the curve.
        /// </summary>
        static PointF Label(OrthoGrid grid, Polynomial f, double x)
        {
            grid.GridToControl(x, f.Evaluate(x), out double x0, out double y0);
            return new PointF((float)x0, (float)y0 - 25.0f);
        }

        /// <summary>
        /// MathNet Polynomial takes coefficients in ascending powers. Here f(1) = -2.6111 - 0.3333
        /// - 0.056 = -3.0 and g(1) = -2.25 - 0.875 + 0.125 = -3.0, so the curves meet at x = 1 but
        /// their slopes differ there: f′(1) ≈ -0.835 and g′(1) = -1.375.
        /// </summary>
        [Painter("AnalyticContinuityG0")]
        static void AnalyticContinuityG0(string path)
        {
            var f = new Polynomial(-2.61111111111, 0.0, -0.33333333333, -0.056);
            var g = new Polynomial(-2.25, 0.0, -0.875, 0.125);
            using (var bmp = PolynomialGraph(f, g))
            {
                using (var g2 = new Graphics(bmp))
                using (var pen = new Pen(Colors.Black, 2.0f))
                {
                    // The focus (1185, 500) lines up with the marker: 1000 + 1 × 185 and 200 + 3 ×
                    // 100 give the control position of (1, -3) under the grid setup in
                    // PolynomialGraph.
                    var detail = new DetailF(new PointF(1185, 500), new PointF(1000, 750), 7.0f, 150.0f);
                    g2.DrawCircle(pen, detail.Focus);
                    g2.FillCircle(Colors.LightGrey, detail.Magnifier);
                    g2.DrawLine(pen, detail.Tangent1);
                    g2.DrawLine(pen, detail.Tangent2);
                    // Clipping to the magnifier circle keeps the 25-pixel strokes inside the lens.
                    var clip = new GraphicsPath();
                    clip.AddCircle(detail.Magnifier);
                    g2.SetClip(clip);
                    // Two straight strokes at different angles cross in the lens, showing position
                    // continuity with a kink in direction.
                    g2.DrawLine(OpenColor.Red8, 25.0f, new LineF(detail.Magnifier.PointAt(190.0f), detail.Magnifier.PointAt(370.0f)));
                    g2.DrawLine(OpenColor.Cyan7, 25.0f, new LineF(detail.Magnifier.PointAt(220.0f), detail.Magnifier.PointAt(400.0f)));
                    // The clip is reset before the lens outline is drawn, so the border is not
                    // clipped to its own circle.
                    g2.ResetClip();
                    g2.DrawCircle(pen, detail.Magnifier);
                }
                bmp.Save(path);
            }
        }

        [Painter("AnalyticContinuityG1")]
        static void AnalyticContinuityG1(string path)
        {
            // f is the same curve as in the G0 diagram. g is chosen so that g(1) ≈ -3.0009 and
            // g′(1) = -0.542 - 0.584 + 0.291 ≈ -0.835, which matches f′(1) = -0.6667 - 0.168 ≈
            // -0.835 while the curvatures differ.
            var f = new Polynomial(-2.6111111111111, 0.0, -0.33333333333, -0.056);
            var g = new Polynomial(-2.2638888888888, -0.542, -0.292, 0.097);
            using (var bmp = PolynomialGraph(f, g))
            {
                using (var g2 = new Graphics(bmp))
                using (var pen = new Pen(Colors.Black, 2.0f))
                {
                    var detail = new DetailF(new PointF(1185, 500), new PointF(1000, 750), 7.0f, 150.0f);
                    g2.DrawCircle(pen, detail.Focus);
                    g2.FillCircle(Colors.LightGrey, detail.Magnifier);
                    g2.DrawLine(pen, detail.Tangent1);
                    g2.DrawLine(pen, detail.Tangent2);
                    var clip = new GraphicsPath();
                    clip.AddCircle(detail.Magnifier);
                    g2.SetClip(clip);
                    // Both arcs pass through the lens centre (the join point) but bend in
                    // different directions, showing a shared tangent with different curvature.
                    g2.DrawArc(OpenColor.Red8, 25.0f, ArcF.CreateThreePoint(detail.Magnifier.PointAt(180.0f), detail.Magnifier.Centre, detail.Magnifier.PointAt(400.0f)));
                    g2.DrawArc(OpenColor.Cyan7, 25.0f, ArcF.CreateThreePoint(detail.Magnifier.PointAt(200.0f), detail.Magnifier.Centre, detail.Magnifier.PointAt(10.0f)));
                    g2.ResetClip();
                    g2.DrawCircle(pen, detail.Magnifier);
                }
                bmp.Save(path);
            }
        }

        [Painter("AnalyticContinuityG2")]
        static void AnalyticContinuityG2(string path)
        {
            // g′′(1) = -1.716 + 0.714 ≈ -1.002 matches f′′(1) = -0.6667 - 0.336 ≈ -1.003. Value
            // and slope also agree at x = 1, so the curves share position, tangent and curvature
            // there. No magnifier is added.
            var f = new Polynomial(-2.6111111111111, 0.0, -0.33333333333, -0.056);
            var g = new Polynomial(-2.7861111111111, 0.525, -0.858, 0.119);
            using (var bmp = PolynomialGraph(f, g))
                bmp.Save(path);
        }

        [Painter("CartesianCoordinateEquation")]
        static void CartesianCoordinateEquation(string path)
        {
            using (var bmp = new Bitmap(1000, 600, PixelFormat.Format32bppRgba))
            {
                using (var g2 = new Graphics(bmp))
                {
                    g2.Clear(null);
                    // The whole diagram is drawn rotated by -12 degrees around a shifted origin,
                    // so the grid and arrows appear tilted.
                    g2.RotateTransform(-12.0f);
                    g2.TranslateTransform(50.0f, 500.0f);
                    var ls = LineStyle.Default;
                    var a_ls = new AxisStyle(1.0f, ls.MajorColour, ls.MajorColour, LineType.Medium, LineType.Solid);
                    var grid = new OrthoGrid(a_ls, a_ls, ls, ls, MarkStyle.Default);
                    // The grid rectangle spans three times the bitmap in each direction, starting
                    // one bitmap size before the origin. This keeps grid lines covering the canvas
                    // after rotation and translation.
                    var rect = new RectangleF(-bmp.Width, -bmp.Height, 3 * bmp.Width, 3 * bmp.Height);
                    grid.Setup(rect, new PointF(0.0f, 0.0f), new SizeF(250.0f, 250.0f));
                    grid.Draw(Context.CreateFromGraphics(g2, Colors.Transparent), GridElements.All);
                    var p0 = new PointF(0.0f, 0.0f);
                    // With the 250-pixel grid unit, 625 = 2.5 × 250 steps along x. Then 225 = 0.9
                    // × 250 steps up (negative y), which matches the "2.5x + 0.9y" caption. The
                    // arrow stops at 220 so that its head does not cover the pivot drawn at 225.
                    var pts = new PointF[]
                    {
                        p0,
                        p0.Move(625,0),
                        p0.Move(625,-220),
                        p0.Move(625,-225),
                        p0.Move(700,-225),
                    };
                    using (var pen = new Pen(Colors.Black, 1.0f))
                    {
                        g2.DrawArrow(pen, new LineF(pts[0], pts[1]), 5.0f);
                        g2.DrawArrow(pen, new LineF(pts[1], pts[2]), 5.0f);
                        g2.DrawColourPivot(Colors.White, pts[3], 4.0f);
                    }
                    // The unit vectors are exactly one grid cell (250 pixels) long: red along +x,
                    // green up along screen -y.
                    using (var pen = new Pen(Colors.Red, 3.0f))
                        g2.DrawArrow(pen, new LineF(p0, p0.Move(250,0)), 8.0f);
                    using (var pen = new Pen(Colors.Green, 3.0f))
                        g2.DrawArrow(pen, new LineF(p0, p0.Move(0,-250)), 8.0f);
                    var font = StandardFonts.Sans(FontSize.Large);
                    g2.DrawCenteredText(new PointF(150.0f,-15.0f), font, Colors.Red, "Unit x vector");
                    g2.DrawAngledText(font, Colors.Green, "Unit y vector", TextAnchor.CentreMiddle, new PointF(15.0f,-150.0f), -90.0f);
                    g2.DrawAnchoredText(font, Colors.Black, "90°", TextAnchor.LowerLeft, new PointF(5.0f,-2.0f));
                    g2.DrawCenteredText(pts[4], font, Colors.Black, "2.5x + 0.9y");
                }
                bmp.Save(path);
            }
        }

        [Painter("CartesianPointsAtInfinity")]
        static void CartesianPointsAtInfinity(string path)
        {
            var pt = new PointF(400.0f, 400.0f);
            using (var bmp = new Bitmap(800, 800, PixelFormat.Format32bppRgba))
            {
                using (var graphics = new Graphics(bmp))
                {
                    graphics.Clear(null);
                    // The logistic function maps [-10, 10] into (0, 1). Scaling by 400 and
                    // offsetting by 200 puts the lines between 200 and 600, with 0 landing on the
                    // centre line at 400. The lines bunch toward the edges, so the finite square
                    // suggests an unbounded plane.
                    var td = FloatingPointExtensionMethods.ArrayTo(-10.0, 10.0, 100);
                    using (var pen = new Pen(Colors.Black.WithA(0.2f), 1.0f))
                    {
                        for (int i = 0; i < td.Length; i++)
                        {
                            // The same offset serves as a y for the horizontal lines and an x for
                            // the vertical lines, which keeps the grid symmetric about (400, 400).
                            var Y = (float)Maths.Logistic(td[i]);
                            var y1 = 200.0f + Y * 400.0f;
                            graphics.DrawLine(pen, 200.0f, y1, 600.0f, y1);
                            graphics.DrawLine(pen, y1, 200.0f, y1, 600.0f);
                        }
                    }
                    using (var pen = new Pen(Colors.Red, 3.0f))
                        graphics.DrawArrow(pen, new LineF(205.0f, 400.0f, 595.0f, 400.0f), 5.0f);
                    using (var pen = new Pen(Colors.Green, 3.0f))
                        graphics.DrawArrow(pen, new LineF(400.0f, 595.0f, 400.0f, 205.0f), 5.0f);
                    // A radius of 329 places the labelled points just outside the 200–600 square
                    // of grid lines.
                    var c = new CircleF(pt, 329.0f);
                    using (var pen = new Pen(Colors.Black.WithA(0.2f), 2.0f))
                    {
                        pen.SetDash([2.0f, 4.0f]);
                        graphics.DrawCircle(pen, c);
                    }
                    var p0 = c.PointAt(0.0f);
                    var p1 = c.PointAt(45.0f);
                    var p2 = c.PointAt(90.0f);
                    var p3 = c.PointAt(135.0f);
                    var p4 = c.PointAt(180.0f);
                    var p5 = c.PointAt(225.0f);
                    var p6 = c.PointAt(270.0f);
                    var p7 = c.PointAt(315.0f);
                    var pts = new[] { p0, p1, p2, p3, p4, p5, p6, p7 };
                    // Labels pair with pts by index at 45° steps. PointAt(90) carries the (x, -∞)
                    // label, so increasing angles run clockwise on screen.
                    var txts = new[] { "(+∞, y)", "(+∞, -∞)", "(x, -∞)", "(-∞, -∞)", "(-∞, y)", "(-∞, +∞)", "(x, +∞)", "(+∞, +∞)" };
                    for (int i = 0; i < pts.Length; i++)
                    {
                        graphics.DrawColourPivot(Colors.White, pts[i], 5.0f);
                        graphics.DrawBalloonLabel(
                            pts[i].Move(0.0f, -3.0f),
                            txts[i],
                            StandardFonts.Sans(FontSize.Large),
                            Colors.White);
                    }
                }

                bmp.Save(path);
            }
        }

        [Painter("PolarPointsAtInfinity")]
        static void PolarPointsAtInfinity(string path)
        {
            var pt = new PointF(400.0f, 400.0f);
            using (var bmp = new Bitmap(800, 800, PixelFormat.Format32bppRgba))
            {
                using (var graphics = new Graphics(bmp))
                {
                    graphics.Clear(null);
                    // Unlike the Cartesian diagram, radii start at the centre. Logistic(0) = 0.5
                    // would give radius 0, so the loop starts at index 1.
                    var td = FloatingPointExtensionMethods.ArrayTo(0.0, 10.0, 50);
                    using (var pen = new Pen(Colors.Black.WithA(0.2f), 1.0f))
                    {
                        for (int i = 1; i < td.Length; i++)
                        {
                            // Subtracting 0.5 from the logistic value and multiplying by 600 gives
                            // radii from 0 toward 300. The rings crowd together near the outer
                            // limit.
                            var Ρ = ((float)Maths.Logistic(td[i]) - 0.5f) * 600.0f;
                            var c = new CircleF(pt, Ρ);
                            graphics.DrawCircle(pen, c);
                        }

                        var lc = new CircleF(pt, 300.0f);
                        // Draws 24 spokes, one every 15°, out to radius 300, the limit the rings
                        // approach.
                        for (int i = 0; i < 360; i += 15)
                            graphics.DrawLine(pen, pt, lc.PointAt(i));
                    }
                    using (var pen = new Pen(Colors.Red, 3.0f))
                        graphics.DrawArrow(pen, new LineF(400.0f, 400.0f, 695.0f, 400.0f), 5.0f);
                    var c1 = new CircleF(pt, 329.0f);
                    using (var pen = new Pen(Colors.Black.WithA(0.2f), 2.0f))
                    {
                        pen.SetDash([2.0f, 4.0f]);
                        graphics.DrawCircle(pen, c1);
                    }
                    // Angles are negated because PointAt runs clockwise on screen. Passing -30
                    // puts the point at the counter-clockwise 30° that its label names.
                    var p0 = c1.PointAt(-30.0f);
                    var p1 = c1.PointAt(-60.0f);
                    var p2 = c1.PointAt(-105.0f);
                    var p3 = c1.PointAt(-195.0f);
                    var p4 = c1.PointAt(-240.0f);
                    var pts = new[] { p0, p1, p2, p3, p4 };
                    var txts = new[] { "(30°, +∞)", "(60°, +∞)", "(105°, +∞)", "(195°, +∞)", "(240°, +∞)" };
                    for (int i = 0; i < pts.Length; i++)
                    {
                        graphics.DrawColourPivot(Colors.White, pts[i], 5.0f);
                        graphics.DrawBalloonLabel(
                            pts[i].Move(0.0f, -3.0f),
                            txts[i],
                            StandardFonts.Sans(FontSize.Large),
                            Colors.White);
                    }
                }

                bmp.Save(path);
            }
        }

        [Painter("HomogeneousMatrixTransformation")]
        static void HomogeneousMatrixTransformation(string path)
        {
            using (var bmp = new Bitmap(1140, 360, PixelFormat.Format32bppRgba))
            {
                using (var g = new Graphics(bmp))
                {
                    g.Clear(null);
                    // r1–r6 hold the six matrices in reading order. r3 is 240 wide for the 4×4
                    // matrix. r2, r4 and r5 are 240 tall for four rows, while the three-row
                    // vectors in r1 and r6 get 180.
                    var r1 = RectangleF.FromCenter(new PointF(150.0f, 180.0f), new SizeF(60.0f, 180.0f));
                    var r2 = RectangleF.FromCenter(new PointF(300.0f, 180.0f), new SizeF(60.0f, 240.0f));
                    var r3 = RectangleF.FromCenter(new PointF(540.0f, 180.0f), new SizeF(240.0f, 240.0f));
                    var r4 = RectangleF.FromCenter(new PointF(750.0f, 180.0f), new SizeF(60.0f, 240.0f));
                    var r5 = RectangleF.FromCenter(new PointF(870.0f, 180.0f), new SizeF(60.0f, 240.0f));
                    var r6 = RectangleF.FromCenter(new PointF(1020.0f, 180.0f), new SizeF(60.0f, 180.0f));
                    // Each backing band pads its matrix by 15 pixels on both sides. All bands
                    // share the top (45) and bottom (315) of the first band.
                    var rr1 = RectangleF.FromSides(r1.Left - 15.0f, 45.0f, r1.Right + 15.0f, 315.0f);
                    var rr2 = RectangleF.FromSides(r2.Left - 15.0f, rr1.Top, r2.Right + 15.0f, rr1.Bottom);
                    // One band spans both r3 and r4, so the matrix and the vector it multiplies
                    // sit under a single "Matrix Multiplication" heading.
                    var rr3 = RectangleF.FromSides(r3.Left - 15.0f, rr1.Top, r4.Right + 15.0f, rr1.Bottom);
                    var rr4 = RectangleF.FromSides(r5.Left - 15.0f, rr1.Top, r5.Right + 15.0f, rr1.Bottom);
                    var rr5 = RectangleF.FromSides(r6.Left - 15.0f, rr1.Top, r6.Right + 15.0f, rr1.Bottom);
                    g.FillRectangle(Colors.Gold, rr1);
                    g.FillRectangle(Colors.YellowGreen, rr2);
                    g.FillRectangle(Colors.SkyBlue, rr3);
                    g.FillRectangle(Colors.YellowGreen, rr4);
                    g.FillRectangle(Colors.Gold, rr5);
                    var f2 = StandardFonts.Sans(FontSize.Normal).Resize(15.0f);
                    g.DrawBalloonLabel(rr1.MiddleTop, "Cartesian", f2, Colors.White);
                    g.DrawBalloonLabel(rr2.MiddleTop, "Homogeneous", f2, Colors.White);
                    g.DrawBalloonLabel(rr3.MiddleTop, "Matrix Multiplication", f2, Colors.White);
                    g.DrawBalloonLabel(rr4.MiddleTop, "Homogeneous", f2, Colors.White);
                    g.DrawBalloonLabel(rr5.MiddleTop, "Cartesian", f2, Colors.White);

                    // Worked example: the Cartesian (2, 4, -6) gains w = 1 to become (2, 4, -6,
                    // 1).
                    int[][] m0 = [[2], [4], [-6]];
                    int[][] m2 = [[2], [4], [-6], [1]];
                    // Multiplying this matrix by (2, 4, -6, 1) gives rows 3 - 2 + 1 = 2, -1 + 6 +
                    // 1 = 6, 2 × -6 = -12 and 2 + 1 = 3, which is m4.
                    string[][] m3 = [["1½", "-½", "0", "1"], ["-½", "1½", "0", "1"], ["0", "0", "2", "0"], ["0", "½", "0", "1"]];
                    int[][] m4 = [[2], [6], [-12], [3]];
                    // Dividing (2, 6, -12) by w = 3 gives (⅔, 2, -4), the Cartesian result.
                    string[][] m5 = [["⅔"], ["2"], ["-4"]];
                    var f1 = StandardFonts.Sans(FontSize.Normal).Resize(24.0f);
                    g.DrawMatrix(f1, Colors.Maroon, r1, m0);
                    g.DrawMatrix(f1, Colors.DarkGreen, r2, m2);
                    g.DrawMatrix(f1, Colors.Navy, r3, m3);
                    g.DrawMatrix(f1, Colors.Navy, r4, m2);
                    g.DrawMatrix(f1, Colors.DarkGreen, r5, m4);
                    g.DrawMatrix(f1, Colors.Maroon, r6, m5);
                    // Each operator glyph is centred at the midpoint between the right edge of one
                    // matrix and the left edge of the next.
                    g.DrawCenteredText(0.5f * r1.MiddleRight + 0.5f * r2.MiddleLeft, f1, Colors.Black, "→");
                    g.DrawCenteredText(0.5f * r2.MiddleRight + 0.5f * r3.MiddleLeft, f1, Colors.Black, "→");
                    g.DrawCenteredText(0.5f * r3.MiddleRight + 0.5f * r4.MiddleLeft, f1, Colors.Black, "×");
                    g.DrawCenteredText(0.5f * r4.MiddleRight + 0.5f * r5.MiddleLeft, f1, Colors.Black, "=");
                    g.DrawCenteredText(0.5f * r5.MiddleRight + 0.5f * r6.MiddleLeft, f1, Colors.Black, "→");
                }
                bmp.Save(path);
            }
        }
    }
}
