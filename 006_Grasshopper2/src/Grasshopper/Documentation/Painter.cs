/*
 * Renders the bitmaps used by the documentation and saves each one to a path the caller gives. The
 * pictures include function and distribution graphs, colour-space demonstrations, curve-continuity
 * figures, coordinate diagrams, logo art, icons, colour swatches, file previews and topology
 * diagrams. Methods marked with PainterAttribute take only the path and draw a fixed picture. The
 * internal Paint methods take a name, id or descriptor, return false when it cannot be resolved,
 * and return true once the image is written. File previews and hot-spot maps both load through
 * FindAndLoadDocument, which keeps one document so a second call for the same file skips loading.
 */
using System;
using System.Collections.Generic;

using Eto;
using Eto.Drawing;
using Eto.Forms;

using GrasshopperIO;

using MathNet.Numerics;

using Rhino.Geometry;

using Grasshopper.Framework;
using Grasshopper.Extensions;
using Grasshopper.Imaging;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Functions.Standard;
using Grasshopper.Types.Random;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.ColourPicker;
using Grasshopper.UI.ColourPicker.Models;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;
using Grasshopper.UI.Skinning;
using Grasshopper.Doc;
using Grasshopper.Imaging.Shaders;

namespace Grasshopper.Documentation
{
    internal static class Painter
    {
        /// <summary>
        /// Logical pixel size of the primary screen, read once when the class is first used. The
        /// sRGB comparison and hue-slice pictures multiply their pixel sizes and font sizes by it,
        /// so with a factor of 2 a 400 pixel square becomes 800 pixels.
        /// </summary>
        private static readonly float _scale = Screen.PrimaryScreen.LogicalPixelSize;
        private const int ExampleScaling = 3;
        /// <summary>
        /// Value 10. OpenColorTable uses it as the number of shades per family, DrawHilbertCurve as
        /// the number of labelled sample points, and GrasshopperLogo as its pixels per logo unit,
        /// so changing it alters all three pictures.
        /// </summary>
        private const int ExamplePadding = 10;
        /// <summary>
        /// Single-entry cache of the last document loaded by FindAndLoadDocument, keyed by the file
        /// name passed in. A hit empties it, so one load serves at most one later request for the
        /// same name; a request for another name loads again and replaces the entry.
        /// </summary>
        private static (string Key, Document Value) _cache;
        
        /// <summary>
        /// Builds the standard function bundle for the given name and saves a 1000 by 400 graph of
        /// it. A name that produces an empty bundle returns false and writes nothing.
        /// </summary>
        internal static bool PaintFunctionPreview(string name, string path)
        {
            FxBundle bundle = FxBundle.CreateStandardFunction(name);
            if (bundle.Functions.Count == 0)
                return false;
        
            using (Bitmap image = bundle.Draw(1000, 400))
                image.Save(path);
        
            return true;
        }

        /// <summary>
        /// Maps a distribution name to a bundle holding its probability density and cumulative
        /// distribution, then saves a 1000 by 400 graph. Both switches compare against
        /// name.ToLowerInvariant(), so case is ignored: "Normal" and "NORMAL" both pick
        /// DistributionType.Normal.
        /// </summary>
        internal static bool PaintDistributionPreview(string name, string path)
        {
            FxBundle bundle = null;

            // Continuous distributions. Multi-word names must use these exact spellings, such as
            // "chisquare", "foldednormal" and "irwin-hall".
            switch (name.ToLowerInvariant())
            {
                case "beta":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Beta);
                    break;
                case "cauchy":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Cauchy);
                    break;
                case "chi":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Chi);
                    break;
                case "chisquare":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.ChiSquare);
                    break;
                case "erlang":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Erlang);
                    break;
                case "foldednormal":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.FoldedNormal);
                    break;
                case "gamma":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Gamma);
                    break;
                case "gompertz":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Gompertz);
                    break;
                case "irwin-hall":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.IrwinHall);
                    break;
                case "laplace":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Laplace);
                    break;
                case "lognormal":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.LogNormal);
                    break;
                case "normal":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Normal);
                    break;
                case "pareto":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Pareto);
                    break;
                case "rayleigh":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Rayleigh);
                    break;
                case "student":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.StudentT);
                    break;
                case "triangular":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Triangular);
                    break;
                case "uniform":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Uniform);
                    break;
                case "upower":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.UPower);
                    break;
                case "weibull":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Weibull);
                    break;
                case "wigner":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Wigner);
                    break;
            }

            // Discrete distributions. None of these names appears in the first switch, so at most
            // one of the two switches assigns the bundle, and an unknown name leaves it null.
            switch (name.ToLowerInvariant())
            {
                case "bernoulli":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Bernoulli);
                    break;
                case "binomial":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Binomial);
                    break;
                case "conway-maxwell-poisson":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.ConwayMaxwell);
                    break;
                case "geometric":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Geometric);
                    break;
                case "hypergeometric":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.HyperGeometric);
                    break;
                case "poisson":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Poisson);
                    break;
                case "zipf":
                    bundle = FxBundle.CreateStandardPdfCdf(DistributionType.Zipf);
                    break;
            }

            // Returns false without writing a file when the name matched nothing or the created
            // bundle holds no functions.
            if (bundle == null || bundle.Functions.Count == 0)
                return false;
            
            using (Bitmap image = bundle.Draw(1000, 400))
                image.Save(path);

            return true;
        }

        /// <summary>
        /// Draws one or more interactive function widgets onto a new bitmap sized to the frame's
        /// pixel boundary, truncated to whole pixels. The grid is set up so its axes map the
        /// frame's X and Y value ranges onto that boundary. The caller owns the returned bitmap and
        /// disposes it.
        /// </summary>
        private static Bitmap FunctionInteraction(FrameF frame, params FunctionUi[] uis)
        {
            Bitmap image = new Bitmap((int)frame.Boundary.Width, (int)frame.Boundary.Height, PixelFormat.Format32bppRgba);
            
            using (Graphics graphics = new Graphics(image))
            {
                graphics.Clear();
                Context context = Context.CreateFromGraphics(graphics);
                
                OrthoGrid grid = OrthoGrid.DefaultTight;
                grid.Setup(frame.Boundary, (frame.X.Min, frame.X.Max), (frame.Y.Min, frame.Y.Max));
                // Only the axes and grid lines are drawn, so the graphs sit on a plain background
                // with no other grid elements.
                grid.Draw(context, GridElements.Axes | GridElements.Lines);
                
                FunctionGraphics gg = new FunctionGraphics(context, frame);
                // Stroke width shared by every function drawn through this graphics object.
                gg.Thickness = 6;
                
                // Each stage loops over all widgets before the next stage begins, so layers stack
                // across functions: every hint lies under every graph, and the grip shapes come
                // last, above the graphs and flourishes of all functions. Merging the loops into
                // one would let a later function's curve cover an earlier function's grips.
                foreach (FunctionUi ui in uis)
                    ui.SetupDrawing(gg);
                
                foreach (FunctionUi ui in uis)
                    ui.DrawHints(gg);
                
                foreach (FunctionUi ui in uis)
                    ui.DrawGraph(gg);

                foreach (FunctionUi ui in uis)
                    ui.DrawGripFlourishes(gg);
                
                foreach (FunctionUi ui in uis)
                    ui.DrawGripShapes(gg);
            }

            return image;
        }

        /// <summary>
        /// Paints four function widgets (constant, linear, parabola and polynomial) with their
        /// grips showing, all on one shared grid.
        /// </summary>
        [PainterAttribute]
        private static void PolynomialFunctions(string path)
        {
            // The frame pairs a 2000 pixel wide boundary with x values from -10 to 10, and a 1000
            // pixel tall boundary with y values from -5 to 5. One value unit therefore spans 100
            // pixels in both directions, and the grid stays square.
            FrameF origin = new FrameF(new DomainF(0, 2000, -10, 10), new DomainF(0, 1000, -5, 5));
            FunctionUi[] uis =
            {
                new ConstantFunction().Ui,
                new LinearFunction().Ui,
                new ParabolaFunction().Ui,
                new PolynomialFunction(new double[]{1,1,1,1}).Ui
            };
            // Grip positions are set in value coordinates through each widget's vector arguments,
            // looked up by index. Here the constant gets one vector, the linear function and the
            // parabola two each, and the polynomial five.
            uis[0].Arguments.FindVector(0).TryAssignValue(new Point2d(-6,  3));
            uis[0].Colour = OpenColor.Pink8;
            uis[1].Arguments.FindVector(0).TryAssignValue(new Point2d(0, 1));
            uis[1].Arguments.FindVector(1).TryAssignValue(new Point2d(3, 4));
            uis[1].Colour = OpenColor.Violet7;
            uis[2].Arguments.FindVector(0).TryAssignValue(new Point2d(-6, -2));
            uis[2].Arguments.FindVector(1).TryAssignValue(new Point2d(-2, 1));
            uis[2].Colour = OpenColor.Cyan8;
            uis[3].Arguments.FindVector(0).TryAssignValue(new Point2d(-2, -3));
            uis[3].Arguments.FindVector(1).TryAssignValue(new Point2d(1, -1.5));
            uis[3].Arguments.FindVector(2).TryAssignValue(new Point2d(3, -2));
            uis[3].Arguments.FindVector(3).TryAssignValue(new Point2d(5, 0));
            uis[3].Arguments.FindVector(4).TryAssignValue(new Point2d(8, 0));
            uis[3].Colour = OpenColor.Yellow9;
            
            // Grips are turned on and selection is cleared, then OnArgumentsChanged is raised on
            // each widget. This lets the widget respond to the vectors assigned above before
            // FunctionInteraction draws it.
            foreach (var ui in uis)
            {
                ui.GripsOn = true;
                ui.Rank = Rank.Important;
                ui.Selected = false;
                ui.Arguments.OnArgumentsChanged();
            }
            
            using (Bitmap image = FunctionInteraction(origin, uis))
                image.Save(path);
        }
        
        /// <summary>
        /// Cubic interpolation through 22 knots with x from 0 to 10. Between x 1.8 and 3, and again
        /// between 4 and 5.2, the knots alternate in y every 0.2, giving two zig-zag runs.
        /// </summary>
        private static Function BaseFunction()
        {
            Point2d[] knots =
            {
                new Point2d(0,   0),
                new Point2d(0.6, 0.4),
                new Point2d(1.2, 0.7),
                new Point2d(1.8, -0.5),
                new Point2d(2,   -0.1),
                new Point2d(2.2, -0.5),
                new Point2d(2.4, -0.1),
                new Point2d(2.6, -0.5),
                new Point2d(2.8, -0.1),
                new Point2d(3,   -0.5),
                new Point2d(4,   0.5),
                new Point2d(4.2, 0.1),
                new Point2d(4.4, 0.5),
                new Point2d(4.6, 0.1),
                new Point2d(4.8, 0.5),
                new Point2d(5, 0.1),
                new Point2d(5.2, 0.5),
                new Point2d(6, 0.1),
                new Point2d(7, 0.8),
                new Point2d(8, -1),
                new Point2d(9, 0),
                new Point2d(10, 1)
            };
            
            return new InterpolationFunction(InterpolationAlgorithm.Cubic, knots);
        }
        
        [PainterAttribute]
        private static void ApproximateFunctionsPrimary(string path)
        {
        }

        /// <summary>
        /// Paints the same red-green ramp twice side by side, with a transparent gap between. On
        /// the left the channel values are converted from standard to linear RGB before being
        /// written; on the right they are written unchanged.
        /// </summary>
        [PainterAttribute]
        private static void LinearVersusStandardRgbComparison(string path)
        {
            // Square side and gap width in device pixels. At a scale of 1 the square is 400
            // pixels, the gap 20, and the image 2 × 400 + 20 = 820 by 400.
            int x = (int)(400 * _scale);

            int y = (int)(20 * _scale);

            using (Bitmap image = new Bitmap(2 * x + y, x, PixelFormat.Format32bppRgba))
            {
                using (BitmapData data = image.Lock())
                {
                    data.ClearRectangle(new Rectangle(x, 0, y, x - 1), Colors.Transparent);

                    // Red grows to the right and green shrinks downward, while blue stays at 0.3.
                    // For a 400 pixel square, the pixel at column 200, row 100 gets r = 0.5 and g
                    // = 1 − 0.25 = 0.75.
                    for (int i = 0; i < x; i++)
                    {
                        for (int j = 0; j < x; j++)
                        {
                            float r = 0 + i / (float)x;
                            float g = 1 - j / (float)x;
                            
                            ColourConversions.RgbStandard_RgbLinear(r, g, 0.3f, out float r0, out float g0, out float b0);
                        
                            Color color0 = new Color(r, g, 0.3f);
                            Color color1 = new Color(r0, g0, b0);

                            data.SetPixel(i, j, color1);
                            // The unconverted copy is shifted right by the square width plus the
                            // gap, so it starts just after the transparent strip.
                            data.SetPixel(i+x+y, j, color0);
                        }
                    }
                }

                // Text is added only after the pixel lock block has ended. The font is resized by
                // the screen factor so the labels keep their size relative to the scaled image.
                using (Graphics graphics = new Graphics(image))
                {
                    float s = 10 * _scale;
                    Font font = StandardFonts.Sans(FontSize.Large, FontStyle.None);
                    font = font.Resize(font.Size * _scale);
                    graphics.DrawText(font, Colors.DarkGreen, s, s, "Linear RGB");
                    graphics.DrawText(font, Colors.DarkGreen, x+y+s, s, "sRGB");
                }
                
                image.Save(path);
            }
        }
        
        /// <summary>
        /// Blurs a magenta and cyan chequer with a radius that changes across the image. One copy
        /// is blurred on its stored sRGB values, the other after conversion to linear light. The
        /// two results are then stacked: the sRGB copy on top, the linear copy below.
        /// </summary>
        [PainterAttribute]
        private static void LinearVersusStandardRgbBlurring(string path)
        {
            ColourMap map = ColourMap.CreateFromDelegate(840, 240, MagentaCyanChequerShader);
            // Ungamma gives the linear-light copy. It is blurred with the same per-pixel radius
            // map, so the two rows differ only in the colour space where the averaging happens.
            ColourMap flat = ColourMap.Ungamma(map);
            NumberMap threshold = NumberMap.CreateFromDelegate(map.Width, map.Height, BlurRadiusShader);
            // Tile sampling on both axes makes the blur wrap around the map edges.
            map = map.Blur(SamplerTiling.Tile, SamplerTiling.Tile, BlurProfileType.Gaussian, threshold);
            flat = flat.Blur(SamplerTiling.Tile, SamplerTiling.Tile, BlurProfileType.Gaussian, threshold);

            // Both maps were made 20 pixels larger than the final strip on every side. Cutting
            // columns 20 to 820 and rows 20 to 220 removes that margin and leaves an 800 by 200
            // region.
            map = map.SubMap(20, 820, 20, 220);
            flat = flat.SubMap(20, 820, 20, 220);
            // The linear copy is converted back with Gamma only after blurring and cropping, so
            // both copies turn into bitmaps the same way.
            flat = ColourMap.Gamma(flat);

            using (Bitmap mapBitmap = map.ToBitmap(PixelFormat.Format32bppRgba))
            using (Bitmap flatBitmap = flat.ToBitmap(PixelFormat.Format32bppRgba))
            using (Bitmap final = mapBitmap.StackVertical(flatBitmap))
            {
                final.Save(path);
            }
        }

        /// <summary>
        /// Chequer with 20 pixel cells. i and j are the cell column and row, and even rows shift by
        /// one cell so colours alternate in both directions. For x = 45, y = 10: i = 2, j = 0, the
        /// shift makes i = 3, and the pixel is cyan. At y = 30 the row is odd, i stays 2, and the
        /// pixel is magenta.
        /// </summary>
        private static Color MagentaCyanChequerShader(int x, int y, double u, double v)
        {
            int i = x / 20;
            int j = y / 20;

            if (j % 2 == 0) ++i;

            return i % 2 == 0 ? Colors.Magenta : Colors.Cyan;
        }

        /// <summary>
        /// The radius is 30 × SmoothStep(u) and ignores x, y and v, so every pixel in a column
        /// shares one radius and the blur varies only across the width.
        /// </summary>
        private static double BlurRadiusShader(int x, int y, double u, double v)
        {
            double t = Maths.SmoothStep(u);

            return t * 30;
        }

        /// <summary>
        /// Renders the positive and negative panels of the colour-matching illustration and joins
        /// them side by side, using the same bold font for both.
        /// </summary>
        [PainterAttribute]
        private static void CIE1920Experiments(string path)
        {
            Font font = StandardFonts.Sans(FontSize.Large, FontStyle.Bold);
            using (Bitmap positive = CIE1920ExperimentPositive(font))
            using (Bitmap negative = CIE1920ExperimentNegative(font))
            using (Bitmap final = positive.StackHorizontal(negative))
            {
                final.Save(path);
            }
        }

        /// <summary>
        /// Draws three light bulbs whose coloured beams overlap above a divided plane, labelled
        /// Sample and R+G+B. The overlap colours are sums of the primaries: the variable cyan is
        /// red plus green, magenta is green plus blue, and white is all three.
        /// </summary>
        private static Bitmap CIE1920ExperimentPositive(Font font)
        {
            Color red = Colors.Crimson;
            Color green = Colors.SeaGreen;
            Color blue = Colors.RoyalBlue;
            // The sums are taken in linear light through Ungamma and converted back with Gamma.
            // The overlap colours therefore follow additive light mixing, not a sum of the encoded
            // values.
            Color cyan = red.Ungamma().Add(green.Ungamma()).Gamma();
            Color magenta = green.Ungamma().Add(blue.Ungamma()).Gamma();
            Color white = red.Ungamma().Add(green.Ungamma().Add(blue.Ungamma())).Gamma();
            IIcon r = StandardIcons.LightBulb(Colors.White, red);
            IIcon g = StandardIcons.LightBulb(Colors.White, green);
            IIcon b = StandardIcons.LightBulb(Colors.White, blue);
            r.SetState(1);
            g.SetState(1);
            b.SetState(1);

            SizeF size = new SizeF(40, 40);

            Bitmap image = new Bitmap(800, 600, PixelFormat.Format32bppRgba);
            using (Graphics graphics = new Graphics(image))
            {
                graphics.Clear(Colors.DimGray);
                // Scale 2 and a shift of −75 are set before any drawing. Every region coordinate
                // below is therefore in the scaled space, with the picture moved up by 75 of those
                // units.
                graphics.ScaleTransform(2);
                graphics.TranslateTransform(0, -75);
                
                // The single-colour beams go down first at 80 percent opacity. The two-colour and
                // three-colour overlap polygons follow on top of them, and then the solid white
                // blend and target patches.
                graphics.FillPath(red.WithA(0.8f), RgbRegion1());
                graphics.FillPath(green.WithA(0.8f), RgbRegion2());
                graphics.FillPath(blue.WithA(0.8f), RgbRegion3());

                graphics.FillPolygon(cyan.WithA(0.8f), RgbRegion12());
                graphics.FillPolygon(magenta.WithA(0.8f), RgbRegion23());
                graphics.FillPolygon(white.WithA(0.8f), RgbRegion123());
                graphics.FillPolygon(white, RegionBlend());
                graphics.FillPolygon(white, RegionTarget());
                
                using (Pen p = new Pen(Colors.Black, 2))
                {
                    // The plane outline is drawn solid. The same pen is then dashed to draw a
                    // divider from the midpoint of corners 0 and 3 to the midpoint of corners 1
                    // and 2. With RegionPlane's corners this runs from (200, 280) to (200, 360),
                    // splitting the plane into its two halves.
                    PointF[] plane = RegionPlane();
                    graphics.DrawPolygon(p, plane);
                    p.SetDash(2, 2);
                    graphics.DrawLine(p, 0.5f * plane[0] + 0.5f * plane[3], 0.5f * plane[1] + 0.5f * plane[2]);
                }
                // The two labels sit on either side of the divider at x = 200, one under each half
                // of the plane.
                graphics.DrawCenteredText(new PointF(150, 330), font, Colors.Black, "Sample");
                graphics.DrawCenteredText(new PointF(250, 330), font, Colors.Black, "R+G+B");

                // The icons draw through a Context wrapped around the same graphics, so they share
                // the scale and translation used for the regions.
                Context context = Context.CreateFromGraphics(graphics);
                r.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(220, 130), size), Colors.White));
                g.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(290, 120), size), Colors.White));
                b.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(360, 140), size), Colors.White));
            }
            
            return image;
        }

        /// <summary>
        /// Uses the same layout as the positive panel, but the red bulb moves to the left and
        /// lights the sample side at low opacity. The right-hand overlaps use one fixed colour. The
        /// target patch is filled with a line motif mixing cyan with a half-way blend of red and
        /// cyan, and the labels read Sample-R and G+B.
        /// </summary>
        private static Bitmap CIE1920ExperimentNegative(Font font)
        {
            Color red = Colors.Crimson;
            Color green = Colors.MediumSeaGreen;
            Color blue = Colors.RoyalBlue;
            Color alt = Color.FromArgb(55, 196, 207, 255);
            IIcon r = StandardIcons.LightBulb(Colors.White, red);
            IIcon g = StandardIcons.LightBulb(Colors.White, green);
            IIcon b = StandardIcons.LightBulb(Colors.White, blue);
            r.SetState(1);
            g.SetState(1);
            b.SetState(1);

            SizeF size = new SizeF(40, 40);

            Bitmap image = new Bitmap(800, 600, PixelFormat.Format32bppRgba);
            using (Graphics graphics = new Graphics(image))
            {
                graphics.Clear(Colors.DimGray);
                graphics.ScaleTransform(2);
                graphics.TranslateTransform(0, -75);

                graphics.FillPath(red.WithA(0.2f), RgbRegion1Alternative());
                graphics.FillPath(green.WithA(0.8f), RgbRegion2());
                graphics.FillPolygon(green.WithA(0.8f), RgbRegion12());
                graphics.FillPath(blue.WithA(0.8f), RgbRegion3());

                graphics.FillPolygon(alt.WithA(0.8f), RgbRegion23());
                graphics.FillPolygon(alt.WithA(0.8f), RgbRegion123());
                graphics.FillPolygon(alt, RegionBlend());
                GraphicsPath path = new GraphicsPath();
                path.AddLines(RegionTarget());
                graphics.FillMotif(path, new Motif(MotifFlavour.Lines, 0.5f, Colors.Cyan, red.MoveTo(Colors.Cyan, 0.5f)));
                
                using (Pen p = new Pen(Colors.Black, 2))
                {
                    PointF[] plane = RegionPlane();
                    graphics.DrawPolygon(p, plane);
                    p.SetDash(2, 2);
                    graphics.DrawLine(p, 0.5f * plane[0] + 0.5f * plane[3], 0.5f * plane[1] + 0.5f * plane[2]);
                }
                graphics.DrawCenteredText(new PointF(150, 330), font, Colors.Black, "Sample-R");
                graphics.DrawCenteredText(new PointF(250, 330), font, Colors.Black, "G+B");

                Context context = Context.CreateFromGraphics(graphics);
                r.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(130, 130), size), Colors.White));
                g.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(290, 120), size), Colors.White));
                b.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(360, 140), size), Colors.White));
            }
            
            return image;
        }

        /// <summary>
        /// Beam from the red bulb: straight edges closed at the top by a three-point arc through
        /// (220, 100), which lies above the bulb drawn at (220, 130). The other beam paths follow
        /// the same pattern, each arc passing above its own bulb.
        /// </summary>
        private static GraphicsPath RgbRegion1()
        {
            GraphicsPath path = new GraphicsPath();
            path.AddLines(
                new PointF(246, 116),
                new PointF(254, 130),
                new PointF(200, 280),
                new PointF(190, 132)
            );
            path.AddArc(ArcF.CreateThreePoint(new PointF(190, 132), new PointF(220, 100), new PointF(246, 116)));
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Red beam for the negative panel, under the bulb at (130, 130), reaching down to the left
        /// half of the plane at (20, 360) and (100, 280).
        /// </summary>
        private static GraphicsPath RgbRegion1Alternative()
        {
            GraphicsPath path = new GraphicsPath();
            path.AddLines(
                new PointF(159, 122),
                new PointF(200, 280),
                new PointF(100, 280),
                new PointF(20,360),
                new PointF(102, 120)
            );
            path.AddArc(ArcF.CreateThreePoint(new PointF(102, 120), new PointF(130, 100), new PointF(159, 122)));
            path.CloseFigure();
            return path;
        }
        
        private static GraphicsPath RgbRegion2()
        {
            GraphicsPath path = new GraphicsPath();
            path.AddLines(
                new PointF(319, 113),
                new PointF(325, 135),
                new PointF(283, 183),
                new PointF(254, 130),
                new PointF(262, 110)
            );
            path.AddArc(ArcF.CreateThreePoint(new PointF(262, 110), new PointF(290, 90), new PointF(319, 113)));
            path.CloseFigure();
            return path;
        }

        private static GraphicsPath RgbRegion3()
        {
            GraphicsPath path = new GraphicsPath();
            path.AddLines(
                new PointF(390, 141),
                new PointF(380, 360),
                new PointF(325, 135),
                new PointF(337, 120)
            );
            path.AddArc(ArcF.CreateThreePoint(new PointF(337, 120), new PointF(360, 110), new PointF(390, 141)));
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Corner lists for FillPolygon. Points shared with the beam paths, such as (254, 130),
        /// (283, 183) and (200, 280), make the overlap shapes meet the beams edge to edge.
        /// </summary>
        private static PointF[] RgbRegion12()
        {
            return new[]
            {
                new PointF(254, 130),
                new PointF(283, 183),
                new PointF(200, 280)
            };
        }

        private static PointF[] RgbRegion23()
        {
            return new[]
            {
                new PointF(325, 135),
                new PointF(380, 360),
                new PointF(283, 183)
            };
        }
        
        private static PointF[] RgbRegion123()
        {
            return new[]
            {
                new PointF(283, 183),
                new PointF(380, 360),
                new PointF(300, 280),
                new PointF(200, 280)
            };
        }

        /// <summary>
        /// The target and blend quadrilaterals are the left and right halves of RegionPlane, split
        /// at x = 200. Together they cover the same four corners the plane outline is drawn
        /// through.
        /// </summary>
        private static PointF[] RegionTarget()
        {
            return new[]
            {
                new PointF(200, 280),
                new PointF(200, 360),
                new PointF(20, 360),
                new PointF(100, 280)
            };
        }

        private static PointF[] RegionBlend()
        {
            return new[]
            {
                new PointF(200, 280),
                new PointF(300, 280),
                new PointF(380, 360),
                new PointF(200, 360),
            };
        }
        
        private static PointF[] RegionPlane()
        {
            return new[]
            {
                new PointF(300, 280),
                new PointF(380, 360),
                new PointF(20, 360),
                new PointF(100, 280)
            };
        }
        
        /// <summary>
        /// Draws nine colour-model icons in a row, each in its own 200 pixel cell inset by 10
        /// pixels, making an 1800 by 200 strip.
        /// </summary>
        [PainterAttribute]
        private static void GrasshopperColourModels(string path)
        {
            using (Bitmap image = new Bitmap(1800, 200, PixelFormat.Format32bppRgba))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    graphics.Clear();
                    
                    RectangleF frame = new RectangleF(0, 0, 200, 200).AdjustSides(-10);
                    IconContext context = new IconContext(Context.CreateFromGraphics(graphics), frame, SystemColors.Control);

                    AbstractIcon.FromName("RgbColourModel").Draw(context);
                    // Modify returns a new context with its frame moved 200 pixels right.
                    // Reassigning it places each following icon in the next cell.
                    context = context.Modify(frame: context.Frame.Move(200, 0));
                    AbstractIcon.FromName("RgbLinearColourModel").Draw(context);
                    context = context.Modify(frame: context.Frame.Move(200, 0));
                    AbstractIcon.FromName("CmyColourModel").Draw(context);
                    context = context.Modify(frame: context.Frame.Move(200, 0));
                    AbstractIcon.FromName("HsvColourModel").Draw(context);
                    context = context.Modify(frame: context.Frame.Move(200, 0));
                    AbstractIcon.FromName("HslColourModel").Draw(context);
                    context = context.Modify(frame: context.Frame.Move(200, 0));
                    AbstractIcon.FromName("HspColourModel").Draw(context);
                    context = context.Modify(frame: context.Frame.Move(200, 0));
                    AbstractIcon.FromName("XyzColourModel").Draw(context);
                    context = context.Modify(frame: context.Frame.Move(200, 0));
                    AbstractIcon.FromName("LabColourModel").Draw(context);
                    context = context.Modify(frame: context.Frame.Move(200, 0));
                    AbstractIcon.FromName("YxyColourModel").Draw(context);
                }
                
                image.Save(path);
            }
        }
        
        [PainterAttribute]
        private static void sRgbGamut(string path)
        {
            
        }

        /// <summary>
        /// Halftone demonstration: a CmyHalftone shader fills a 1000 by 500 colour map, which
        /// becomes a bitmap and is softened with a small Gaussian blur before saving. The bitmap is
        /// disposed by hand after Save, not in a using block.
        /// </summary>
        [PainterAttribute]
        private static void CmykAbsorption(string path)
        {
            CmyHalftone shader = new CmyHalftone(30, -10, 25, 55);
            shader.MagentaNorm = 0.2f;
            Bitmap image = ColourMap.CreateFromDelegate(1000, 500, shader.ShaderDelegate).ToBitmap();

            using (BitmapData data = image.Lock())
            {
                data.Blur(BlurProfile.Gaussian, 2, 2, 1);
            }
            
            image.Save(path);
            image.Dispose();
        }
        
        /// <summary>
        /// Draws two strips over the same hue axis, hue running from 0 to 360 across the width: HSL
        /// colours on top and HSP colours below, both at saturation 0.8.
        /// </summary>
        [PainterAttribute]
        private static void HueSlices(string path)
        {
            const float saturation = 0.8f;
            int height = (int)(80 * _scale);
            int width = (int)(400 * _scale);
            using (Bitmap image = new Bitmap(width, 2 * height, PixelFormat.Format32bppRgba))
            {
                using (BitmapData data = image.Lock())
                {
                    for (int i = 0; i < width; i++)
                    {
                        for (int j = 0; j < height; j++)
                        {
                            // At width 400, column 100 gives hue 90. Row 0 starts at lightness 1,
                            // and the value falls toward 0 at the bottom row before the easing
                            // below reshapes it.
                            float h = 360 * i / (float)width;
                            double lightness = 1 - j / (double)height;
                            // instead of a straight lightness ramp, use an eased "S" curve to add slightly more resolution to the extremes
                            lightness = 0.3 * lightness + 0.7 * Maths.SmoothStepInverse(lightness);
                            
                            ColourConversions.Hsl_Rgb(h, saturation, (float)lightness, out float r, out float g, out float b);
                            Color slColour = new Color(r, g, b);
                            data.SetPixel(i, j, slColour);

                            // The HSP strip uses 1 − lightness, so its brightness runs the
                            // opposite way down the strip from the HSL strip. It is written height
                            // rows lower.
                            ColourConversions.Hsp_Rgb(h, saturation, 1 - (float)lightness, out r, out g, out b);
                            Color spColour = new Color(r, g, b);
                            data.SetPixel(i, j+height, spColour);
                        }
                    }
                }
                
                using (Graphics graphics = new Graphics(image))
                {
                    float adjust = 5 * _scale;
                    Font f = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
                    f = f.Resize(f.Size * _scale);
                    graphics.DrawText(f, Colors.DimGray, adjust, adjust, "HSL");
                    // The lower label is positioned from the bottom edge. At scale 1, adjust is 5
                    // and height 80, so the label starts at y = 160 − 20 = 140.
                    graphics.DrawText(f, Colors.DimGray, adjust, 2 * height - 2 * 2 * adjust, "H*SP");
                    
                    using (Pen pen = new Pen(Colors.Gray, 2))
                    {
                        pen.SetDash(2, 2);
                        // Dashed divider along the row where the two strips meet.
                        graphics.DrawLine(pen, 0, height, width, height);
                    }
                }
                
                image.Save(path);
            }
        }
        
        /// <summary>
        /// Each picker picture pairs a sample colour with the colour model it is shown in.
        /// DrawColourPicker builds the image, and the using block disposes it after saving.
        /// </summary>
        [PainterAttribute]
        private static void CmyColourPicker(string path)
        {
            using (Bitmap image = DrawColourPicker(Colors.RosyBrown, Space.Cmy))
                image.Save(path);
        }
        
        [PainterAttribute]
        private static void RgbColourPicker(string path)
        {
            using (Bitmap image = DrawColourPicker(Colors.SeaGreen, Space.Rgb))
                image.Save(path);
        }
        
        [PainterAttribute]
        private static void CieYxyColourPicker(string path)
        {
            using (Bitmap image = DrawColourPicker(Colors.HotPink, Space.Yxy))
                image.Save(path);
        }
        
        [PainterAttribute]
        private static void CieLabColourPicker(string path)
        {
            using (Bitmap image = DrawColourPicker(Colors.Orange, Space.Lab))
                image.Save(path);
        }
        
        /// <summary>
        /// The two pickers sit side by side with a 20 pixel white gap, and the canvas is as tall as
        /// the taller one. Both source bitmaps are disposed only after the combined image has been
        /// drawn and saved.
        /// </summary>
        [PainterAttribute]
        private static void HueColourPickers(string path)
        {
            Bitmap hsvPicture = DrawColourPicker(Colors.MediumVioletRed, Space.Hsv);
            Bitmap hspPicture = DrawColourPicker(Colors.PaleGreen, Space.Hsp);
            int w = hsvPicture.Width + hspPicture.Width + 20;
            int h = System.Math.Max(hsvPicture.Height, hspPicture.Height);
            
            using (Bitmap image = new Bitmap(w, h, PixelFormat.Format32bppRgb))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    graphics.Clear(Colors.White);
                    graphics.DrawImage(hsvPicture, 0, 0);
                    graphics.DrawImage(hspPicture, hsvPicture.Width + 20, 0);
                }
            
                image.Save(path);
            }
            
            hsvPicture.Dispose();
            hspPicture.Dispose();
        }

        /// <summary>
        /// Lays out a colour picker with sliders, model buttons, model name and colour code, then
        /// renders it at twice its size onto a new bitmap owned by the caller. Layout starts at (1,
        /// 1), and the bitmap is 2 × size + 4 pixels, leaving room around the doubled picker for
        /// the black frame drawn last. A 200 by 150 picker gives a 404 by 304 bitmap.
        /// </summary>
        private static Bitmap DrawColourPicker(Color colour, Space space)
        {
            ColourPicker picker = new ColourPicker(
                PickerLayout.ChannelSliders | PickerLayout.ModelButtons | PickerLayout.ModelName |
                PickerLayout.ColourCode, Colour.FromEto(colour), space, ColourPicker.MostRecentPalette, false);
            picker.Format = ColourPickerFormat.ModelCoordinates;
            picker.PerformLayout(new PointF(1, 1));

            int width = picker.Width * 2 + 4;
            int height = picker.Height * 2 + 4;
            
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            using (Graphics graphics = new Graphics(bitmap))
            {
                graphics.Clear(SystemColors.Control);
                
                // The 2× scale lives inside a saved transform state. The border rectangle drawn
                // afterwards therefore uses unscaled pixel coordinates and follows the bitmap
                // edge.
                using (graphics.SaveTransformState())
                {
                    graphics.ScaleTransform(2f);
                    picker.Draw(Context.CreateFromGraphics(graphics), PointF.Empty);
                }

                graphics.DrawRectangle(Colors.Black, 0, 0, bitmap.Width - 1, bitmap.Height - 1);
            }
            
            return bitmap;
        }

        /// <summary>
        /// Swatch table of 12 colour families by 10 shades, filling 1000 by 600 exactly. Each
        /// swatch is a 100 by 50 cell inset by 1 pixel, with its shade number written in a
        /// contrasting colour.
        /// </summary>
        [PainterAttribute]
        private static void OpenColorTable(string path)
        {
            Bitmap image = new Bitmap(1000, 600, PixelFormat.Format32bppRgba);
            OpenColor.Family[] families =
            {
                OpenColor.Family.Yellow,
                OpenColor.Family.Orange,
                OpenColor.Family.Red,
                OpenColor.Family.Pink,
                OpenColor.Family.Grape,
                OpenColor.Family.Violet,
                OpenColor.Family.Indigo,
                OpenColor.Family.Blue,
                OpenColor.Family.Cyan,
                OpenColor.Family.Teal,
                OpenColor.Family.Green,
                OpenColor.Family.Lime
            };
        
            using (Graphics graphics = new Graphics(image))
            {
                graphics.Clear();
                
                for (int f = 0; f < 12; f++)
                {
                    OpenColor.Family family = families[f];
                    // ExamplePadding is 10 and serves as the shade count. Family row f and shade s
                    // place the swatch at (100 s, 50 f).
                    for (int shade = 0; shade < ExamplePadding; shade++)
                    {
                        Color colour = OpenColor.Create(family, shade);
                        Rectangle rectangle = new Rectangle(shade * 100, f * 50, 100, 50).AdjustSides(-1);
                        using (GraphicsPath rounded = rectangle.ToRoundedRectangle(1))
                            graphics.FillPath(colour, rounded);
                        
                        // Contrast(0.2f) derives the text colour from the swatch colour, so pale
                        // and dark shades both get a readable number.
                        graphics.DrawCenteredText(rectangle.Center, StandardFonts.Sans(FontSize.Large, FontStyle.Bold), colour.Contrast(0.2f), shade.ToString());
                    }
                }
            }
            
            image.Save(path);
            image.Dispose();
        }

        /// <summary>
        /// Segment A: a straight line from (200, 800) up to (500, 500), with direction (1, −1).
        /// Curve C in the continuity figures starts at its end point (500, 500).
        /// </summary>
        private static Curve SegmentA()
        {
            return new LineCurve(new Point2d(200, 800), new Point2d(500, 500));
        }

        /// <summary>
        /// Segment B: an arc starting at (1540, 760) with a tangent along +X and ending at (1280,
        /// 500), where curve C ends.
        /// </summary>
        private static Curve SegmentB()
        {
            return new ArcCurve(new Arc(new Point3d(1540, 760, 0), Vector3d.XAxis, new Point3d(1280, 500, 0)));
    
        }

        /// <summary>
        /// Draws a curve with a 6 pixel pen. A curve that is linear within 0.5 becomes one line
        /// between its end points. Any other curve is drawn span by span, optionally with a
        /// curvature comb whose area is hatched and whose tips are joined by a dashed line.
        /// </summary>
        private static void DrawCurve(Graphics graphics, Curve curve, Color colour, bool drawCurvature)
        {
            if (curve.IsLinear(0.5))
            {
                using (Pen pen = new Pen(colour, 6))
                    graphics.DrawLine(pen, curve.PointAtStart.ToPointF(), curve.PointAtEnd.ToPointF());
                
                return;
            }
            
            for (int j = 0; j < curve.SpanCount; j++)
            {
                List<PointF> points = new List<PointF>();
                List<PointF> crvtrs = new List<PointF>();

                Interval interval = curve.SpanDomain(j);
                // The sample count per span grows with degree: a degree 5 span gets 250 divisions,
                // which means 251 points.
                int divisions = curve.Degree * 50;
                for (int i = 0; i <= divisions; i++)
                {
                    double relative = i / (double)divisions;
                    double parameter = interval.ParameterAt(relative);
                    // Each parameter is nudged 1e-8 toward the middle of the span. The end samples
                    // are then evaluated just inside this span, not exactly on a knot shared with
                    // the neighbouring span. Where curvature jumps at a knot, each span shows its
                    // own value.
                    if (parameter < interval.Mid)
                        parameter += 1e-8;
                    else
                        parameter -= 1e-8;
                
                    Point3d p0 = curve.PointAt(parameter);
                    // Curvature vectors are tiny in pixel units, so they are scaled by 10000. The
                    // sign is flipped so the comb points away from the centre of curvature, on the
                    // outside of the bend.
                    Vector3d curvature = -10000 * curve.CurvatureAt(parameter);

                    points.Add(p0.ToPointF());
                    crvtrs.Add((p0 + curvature).ToPointF());
                }

                if (drawCurvature)
                {
                    // The comb tips are reversed so that the curve points followed by the tips
                    // form one closed outline: out along the curve and back along the comb.
                    crvtrs.Reverse();
                    using (GraphicsPath path = new GraphicsPath())
                    {
                        path.AddLines(points);
                        path.AddLines(crvtrs);
                        path.CloseFigure();
                        graphics.FillMotif(path, new Motif(MotifFlavour.Lines, MotifStrength.Weak, colour));
                    }
                
                    using (Pen pen = new Pen(colour, 3))
                    {
                        pen.SetDash(3, 2);
                        graphics.DrawLines(pen, crvtrs.ToArray());
                    }
                }
            
                // The curve itself is stroked after its comb so it stays on top.
                using (Pen pen = new Pen(colour, 6))
                    graphics.DrawLines(pen, points.ToArray());
            }
        }

        /// <summary>
        /// Circular label centred on a point. The radius is 35 percent of the diagonal of the
        /// measured text, rounded up. Text measuring 12 by 20 has a diagonal of about 23.3, which
        /// gives 8.2 and a radius of 9. The outer ring is then 13 in the full colour, over an inner
        /// disc lightened by 0.8.
        /// </summary>
        private static void DrawLabel(Graphics graphics, PointF point, string text, Color colour)
        {
            Font font = SystemFonts.Bold(18);
            float radius = (float)System.Math.Ceiling(graphics.MeasureString(font, text).Length() * 0.35f);
            CircleF outside = new CircleF(point, radius + 4);
            CircleF inside = new CircleF(point, radius);
            graphics.FillCircle(colour, outside);
            graphics.FillCircle(colour.Lighten(0.8f), inside);
            graphics.DrawCenteredText(point.Move(0, -2), font, colour, text);
        }
        

        /// <summary>
        /// Canvas shared by the continuity figures: a 2000 by 1000 transparent image with grey
        /// segments A and B labelled. An optional pink curve C is added and labelled at half its
        /// length. includeGraph turns on the curvature comb for B and C, never for A.
        /// </summary>
        private static Bitmap ContinuityBitmap(Curve segment, bool includeGraph)
        {
            Bitmap image = new Bitmap(2000, 1000, PixelFormat.Format32bppRgba);
    
            using (Graphics graphics = new Graphics(image))
            {
                graphics.Clear();
                
                using (new Pen(Colors.DimGray, 6))
                {
                    DrawCurve(graphics, SegmentA(), Colors.DimGray, false);
                    DrawLabel(graphics, new PointF(360, 640), "A", Colors.DimGray);
                }
                using (new Pen(Colors.DimGray, 6))
                {
                    DrawCurve(graphics, SegmentB(), Colors.DimGray, includeGraph);
                    DrawLabel(graphics, new PointF(1740, 340), "B", Colors.DimGray);
                }

                // A null segment gives the picture with only A and B, which is the discontinuous
                // case.
                if (segment is not null)
                {
                    DrawCurve(graphics, segment, OpenColor.Pink8, includeGraph);
                    Point3d middle = segment.PointAtNormalizedLength(0.5);
                    DrawLabel(graphics, middle.ToPointF(), "C", OpenColor.Pink8);
                }
            }
            
            return image;
        }

        /// <summary>
        /// Each continuity figure trims the transparent border from the canvas before saving, so
        /// the saved picture is cropped to the drawing.
        /// </summary>
        [PainterAttribute]
        private static void ContinuityDiscontinuous(string path)
        {
            using (Bitmap original = ContinuityBitmap(null, false))
            using (Bitmap final = original.TrimEdges(Colors.Transparent, 0))
            {
                final.Save(path);
            }            
        }
        
        [PainterAttribute]
        private static void ContinuityG0(string path)
        {
            // G0: a straight line from A's end at (500, 500) to B's end at (1280, 500). The
            // positions match, but the directions at the joins do not.
            Curve curve = new LineCurve(new Point2d(500, 500), new Point2d(1280, 500));
                
            using (Bitmap original = ContinuityBitmap(curve, false))
            using (Bitmap final = original.TrimEdges(Colors.Transparent, 0))
            {
                final.Save(path);
            }
        }
        
        [PainterAttribute]
        private static void ContinuityG1(string path)
        {
            // G1: two arcs. The first starts at (500, 500) with tangent (1, −1), the same
            // direction as segment A. The second starts at the first arc's end point, (880, 578),
            // with tangent (32, 79).
            PolyCurve curve = new PolyCurve();
            curve.Append(new Arc(new Point3d(500, 500, 0), new Vector3d(1, -1, 0), new Point3d(880, 578, 0)));
            curve.Append(new Arc(new Point3d(880, 578, 0), new Vector3d(32, 79, 0), new Point3d(1280, 500, 0)));
            
            using (Bitmap original = ContinuityBitmap(curve, true))
            using (Bitmap final = original.TrimEdges(Colors.Transparent, 0))
            {
                final.Save(path);
            }
        }

        [PainterAttribute]
        private static void ContinuityG2(string path)
        {
            // G2: one degree 5 NURBS span through six control points. The first three run close to
            // A's direction, with steps of (140, −142) and then (116, −114).
            Point3d[] points =
            {
                new Point3d(500, 500, 0),
                new Point3d(640, 358, 0),
                new Point3d(756, 244, 0),
                new Point3d(1374, 1280, 0),
                new Point3d(1280, 640, 0),
                new Point3d(1280, 500, 0)
            };
            Curve curve = NurbsCurve.Create(periodic: false, degree: 5, points);
            
            using (Bitmap original = ContinuityBitmap(curve, true))
            using (Bitmap final = original.TrimEdges(Colors.Transparent, 0))
            {
                final.Save(path);
            }
        }
        
        [PainterAttribute]
        private static void ContinuityG3(string path)
        {
            // G3: one degree 7 span through eight control points. The first four lie exactly on a
            // line in steps of (85, −85), parallel to A. The first, second and third derivatives
            // at the start therefore all lie along that line, giving zero curvature and zero
            // change of curvature there, matching the straight segment.
            Point3d[] points =
            {
                new Point3d(500, 500, 0),
                new Point3d(585, 415, 0),
                new Point3d(670, 330, 0),
                new Point3d(755, 245, 0),
                new Point3d(1218, 914, 0),
                new Point3d(1460, 714, 0),
                new Point3d(1280, 700, 0),
                new Point3d(1280, 500, 0)
            };
            
            Curve curve = NurbsCurve.Create(periodic: false, degree: 7, points);
            
            using (Bitmap original = ContinuityBitmap(curve, true))
            using (Bitmap final = original.TrimEdges(Colors.Transparent, 0))
            {
                using (BitmapData data = final.Lock())
                {
                    // After trimming, the bitmap is locked and faded with the amount 150 given as
                    // the fourth edge argument. The pixels are saved after the lock is released.
                    data.FadeEdges(0, 0, 0, 150);
                }
                final.Save(path);
            }
        }

        /// <summary>
        /// Plots two polynomials and their derivatives on a 2000 by 1000 grid over x from −6 to 6.
        /// The derivatives are thin and dashed, the functions thick and solid, red for f and cyan
        /// for g. A ringed dot marks (1, f(1)), where the curves join.
        /// </summary>
        private static Bitmap PolynomialGraph(Polynomial f, Polynomial g)
        {
            Bitmap image = new Bitmap(2_000, 1_000, PixelFormat.Format32bppRgba);

            using (Graphics graphics = new Graphics(image))
            {
                graphics.Clear();

                OrthoGrid grid = OrthoGrid.Default.WithAxisColours(Colors.DimGray, Colors.DimGray);
                // The grid origin sits at pixel (1000, 200), with 185 pixels per x unit and 100
                // per y unit, and y increases upward. The join at x = 1, y ≈ −3 lands at pixel
                // (1185, 500), the focus point the analytic figures pass to DetailF.
                grid.Setup(new RectangleF(0, 0, image.Width, image.Height), new PointF(1000, 200), new SizeF(185, 100));
                grid.Draw(Context.CreateFromGraphics(graphics), GridElements.All);

                Color fc = OpenColor.Red8;
                Color gc = OpenColor.Cyan7;

                using (Pen pen = new Pen(fc, 3))
                {
                    pen.SetDash(2, 2);
                    pen.LineCap = PenLineCap.Round;
                    graphics.DrawLines(pen, GraphSegment(grid, f.Differentiate(), -6, 6));
                    graphics.DrawCenteredText(Label(grid, f.Differentiate(), 3), SystemFonts.Default(20), fc, "fʹ(x)");
                }

                using (Pen pen = new Pen(gc, 3))
                {
                    pen.SetDash(2, 2);
                    pen.LineCap = PenLineCap.Round;
                    graphics.DrawLines(pen, GraphSegment(grid, g.Differentiate(), -6, 6));
                    graphics.DrawCenteredText(Label(grid, g.Differentiate(), 3), SystemFonts.Default(20), gc, "gʹ(x)");
                }

                using (Pen pen = new Pen(fc, 5))
                {
                    graphics.DrawCenteredText(Label(grid, f, -3.5), SystemFonts.Bold(20), fc, "f(x)");
                    graphics.DrawLines(pen, GraphSegment(grid, f, -6, 6));
                }

                using (Pen pen = new Pen(gc, 5))
                {
                    graphics.DrawCenteredText(Label(grid, g, -0.5), SystemFonts.Bold(20), gc, "g(x)");
                    graphics.DrawLines(pen, GraphSegment(grid, g, -6, 6));
                }

                grid.GridToControl(1, f.Evaluate(1), out double a, out double b);
                graphics.FillCircle(Colors.Black, new CircleF((float)a, (float)b, 8));
                graphics.FillCircle(Colors.White, new CircleF((float)a, (float)b, 5));
            }

            return image;
        }

        /// <summary>
        /// Samples a polynomial from x0 to x1 in steps of 0.1 and converts each pair of values to
        /// pixel coordinates through the grid. The range −6 to 6 gives about 121 points.
        /// </summary>
        private static PointF[] GraphSegment(OrthoGrid grid, Polynomial f, double x0, double x1)
        {
            double[] x = x0.ArrayTo(x1, 0.1);
            var points = new PointF[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                double y = f.Evaluate(x[i]);
                grid.GridToControl(x[i], y, out double u, out double v);
                points[i] = new PointF((float)u, (float)v);
            }

            return points;
        }

        /// <summary>
        /// Label anchor 25 pixels above the curve at x, so the name sits just over the line.
        /// </summary>
        private static PointF Label(OrthoGrid grid, Polynomial f, double x)
        {
            grid.GridToControl(x, f.Evaluate(x), out double u, out double v);
            return new PointF((float)u, (float)v - 25);
        }

        /// <summary>
        /// Coefficients are in ascending powers: f(x) = −2.6111 − 0.3333x² − 0.056x³ and g(x) =
        /// −2.25 − 0.875x² + 0.125x³. At x = 1 both are about −3.0 (−3.0004 and −3.0), so the
        /// curves meet. The slopes differ, f′(1) ≈ −0.835 against g′(1) = −1.375, so the join has a
        /// kink: position matches but direction does not.
        /// </summary>
        [PainterAttribute]
        private static void AnalyticContinuityG0(string path)
        {
            Polynomial f = new Polynomial(new double[] { -2.61_111_111_111, 0.0, -0.333_333_333_33, -0.0560 });
            Polynomial g = new Polynomial(new double[] { -2.25, 0.0, -0.875, 0.125 });

            using (Bitmap bitmap = PolynomialGraph(f, g))
            {
                using (Graphics graphics = new Graphics(bitmap))
                using (Pen pen = new Pen(Colors.Black, 2))
                {
                    // The magnifier at (1000, 750) shows the join as two straight strokes crossing
                    // at an angle. They are clipped to the magnifier circle, and the clip is reset
                    // before the ring is outlined so the ring is drawn whole.
                    DetailF detail = new DetailF(new PointF(1185, 500), new PointF(1000, 750), 7, 150);
                    graphics.DrawCircle(pen, detail.Focus);
                    graphics.FillCircle(Colors.LightGrey, detail.Magnifier);
                    graphics.DrawLine(pen, detail.Tangent1);
                    graphics.DrawLine(pen, detail.Tangent2);
                    GraphicsPath clip = new GraphicsPath();
                    clip.AddCircle(detail.Magnifier);
                    graphics.SetClip(clip);
                    graphics.DrawLine(OpenColor.Red8, 25, new LineF(detail.Magnifier.PointAt(190), detail.Magnifier.PointAt(370)));
                    graphics.DrawLine(OpenColor.Cyan7, 25, new LineF(detail.Magnifier.PointAt(220), detail.Magnifier.PointAt(400)));
                    graphics.ResetClip();
                    graphics.DrawCircle(pen, detail.Magnifier);
                }
                bitmap.Save(path);
            }
        }

        [PainterAttribute]
        private static void AnalyticContinuityG1(string path)
        {
            // g now has a linear term. g(1) = −2.2639 − 0.542 − 0.292 + 0.097 ≈ −3.0009, and g′(1)
            // = −0.542 − 0.584 + 0.291 = −0.835, matching f′(1) ≈ −0.835. The curves share both
            // position and tangent at x = 1.
            Polynomial f = new Polynomial(new double[] { -2.611_111_111_111_1, 0.0, -0.333_333_333_33, -0.0560 });
            Polynomial g = new Polynomial(new double[] { -2.263_888_888_888_8, -0.542, -0.292, 0.097 });

            using (Bitmap bitmap = PolynomialGraph(f, g))
            {
                using (Graphics graphics = new Graphics(bitmap))
                using (Pen pen = new Pen(Colors.Black, 2))
                {
                    DetailF detail = new DetailF(new PointF(1185, 500), new PointF(1000, 750), 7, 150);
                    graphics.DrawCircle(pen, detail.Focus);
                    graphics.FillCircle(Colors.LightGrey, detail.Magnifier);
                    graphics.DrawLine(pen, detail.Tangent1);
                    graphics.DrawLine(pen, detail.Tangent2);
                    GraphicsPath clip = new GraphicsPath();
                    clip.AddCircle(detail.Magnifier);
                    graphics.SetClip(clip);
                    // Inside the magnifier the join is drawn as two arcs that both pass through
                    // its centre, starting and ending at different angles on the circle.
                    graphics.DrawArc(OpenColor.Red8, 25, ArcF.CreateThreePoint(detail.Magnifier.PointAt(180), detail.Magnifier.Centre, detail.Magnifier.PointAt(400)));
                    graphics.DrawArc(OpenColor.Cyan7, 25, ArcF.CreateThreePoint(detail.Magnifier.PointAt(200), detail.Magnifier.Centre, detail.Magnifier.PointAt(010)));
                    graphics.ResetClip();
                    graphics.DrawCircle(pen, detail.Magnifier);
                }
                bitmap.Save(path);
            }
        }

        [PainterAttribute]
        private static void AnalyticContinuityG2(string path)
        {
            // g(1) = −2.7861 + 0.525 − 0.858 + 0.119 ≈ −3.0001 and g′(1) = 0.525 − 1.716 + 0.357 =
            // −0.834. The second derivative g″(1) = −1.716 + 0.714 = −1.002 matches f″(1) =
            // −0.6667 − 0.336 ≈ −1.003, so value, slope and second derivative all agree at x = 1.
            Polynomial f = new Polynomial(new double[] { -2.611_111_111_111_1, 0.0, -0.333_333_333_33, -0.0560 });
            Polynomial g = new Polynomial(new double[] { -2.786_111_111_111_1, 0.525, -0.858, 0.119 });

            using (Bitmap bitmap = PolynomialGraph(f, g))
                bitmap.Save(path);
        }

        /// <summary>
        /// Draws a tilted grid with 250 pixel units, the unit x and y vectors, and a path from the
        /// origin 625 pixels along x and 225 up y to a labelled point. Since 625 / 250 = 2.5 and
        /// 225 / 250 = 0.9, the label reads 2.5x + 0.9y.
        /// </summary>
        [PainterAttribute]
        private static void CartesianCoordinateEquation(string path)
        {
            using (Bitmap image = new Bitmap(1000, 600, PixelFormat.Format32bppRgba))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    graphics.Clear();

                    // The figure is tilted by 12 degrees and its origin moved to (50, 500). All
                    // points below are in grid-aligned coordinates, with y negative upward.
                    graphics.RotateTransform(-12);
                    graphics.TranslateTransform(50, 500);

                    var unit = LineStyle.Default;
                    AxisStyle axis = new AxisStyle(1, unit.MajorColour, unit.MajorColour, LineType.Medium, LineType.Solid);
                    OrthoGrid grid = new OrthoGrid(axis, axis, unit, unit, MarkStyle.Default);
                    // The viewport extends one image size past every side, so the grid still
                    // covers the canvas after rotation and translation.
                    RectangleF viewport = new RectangleF(-image.Width, -image.Height, 3 * image.Width, 3 * image.Height);
                    grid.Setup(viewport, new PointF(0, 0), new SizeF(250, 250));
                    grid.Draw(Context.CreateFromGraphics(graphics), GridElements.All);

                    PointF pivot = new PointF(0, 0);
                    // The vertical arrow stops at −220 while the pivot marker sits at −225, so the
                    // arrow ends 5 pixels short of the marker.
                    PointF[] points =
                    {
                        pivot,
                        pivot.Move(625, 0),
                        pivot.Move(625, -220),
                        pivot.Move(625, -225),
                        pivot.Move(700, -225)
                    };

                    using (Pen pen = new Pen(Colors.Black, 1))
                    {
                        graphics.DrawArrow(pen, new (points[0], points[1]), 5);
                        graphics.DrawArrow(pen, new (points[1], points[2]), 5);
                        graphics.DrawColourPivot(Colors.White, points[3], 4);
                    }

                    using (Pen pen = new Pen(Colors.Red, 3))
                        graphics.DrawArrow(pen, new(pivot, pivot.Move(250, 0)), 8);

                    using (Pen pen = new Pen(Colors.Green, 3))
                        graphics.DrawArrow(pen, new(pivot, pivot.Move(0, -250)), 8);

                    Font font = StandardFonts.Sans(FontSize.Large, FontStyle.None);
                    graphics.DrawCenteredText(new PointF(150, -15), font, Colors.Red, "Unit x vector");
                    graphics.DrawAngledText(font, Colors.Green, "Unit y vector", TextAnchor.CentreMiddle, new PointF(15, -150), -90f);
                    graphics.DrawAnchoredText(font, Colors.Black, "90°", TextAnchor.LowerLeft, new PointF(5, -2));
                    graphics.DrawCenteredText(points[4], font, Colors.Black, "2.5x + 0.9y");
                }

                image.Save(path);
            }
        }

        /// <summary>
        /// Squeezes the whole plane into a square with the logistic function. A line at coordinate
        /// c is drawn at 200 + 400 · logistic(c), so c = 0 lies at 400 and c = ±10 land within a
        /// pixel of 200 and 600. Labels on a dashed halo just outside the square mark the eight
        /// directions at infinity.
        /// </summary>
        [PainterAttribute]
        private static void CartesianPointsAtInfinity(string path)
        {
            PointF pivot = new PointF(400, 400);
            using (Bitmap image = new Bitmap(800, 800, PixelFormat.Format32bppRgba))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    graphics.Clear();

                    double[] coordinates = (-10.0).ArrayTo(10.0, 100);
                    using (Pen pen = new Pen(Colors.Black.WithA(0.2f), 1))
                    {
                        for (int i = 0; i < coordinates.Length; i++)
                        {
                            float parameter = (float)Maths.Logistic(coordinates[i]);

                            float fixedCoordinate = 200 + parameter * 400f;
                            graphics.DrawLine(pen, 200, fixedCoordinate, 600, fixedCoordinate);
                            graphics.DrawLine(pen, fixedCoordinate, 200, fixedCoordinate, 600);
                        }
                    }

                    using (Pen pen = new Pen(Colors.Red, 3))
                        graphics.DrawArrow(pen, new (205, 400, 595, 400), 5);

                    using (Pen pen = new Pen(Colors.Green, 3))
                        graphics.DrawArrow(pen, new (400, 595, 400, 205), 5);
                    
                    // The halo radius of 329 exceeds the half-diagonal of the 400 pixel grid
                    // square, about 283, so every marker sits outside the grid.
                    CircleF halo = new CircleF(pivot, 329);
                    using (Pen pen = new Pen(Colors.Black.WithA(0.2f), 2))
                    {
                        pen.SetDash(2, 4);
                        graphics.DrawCircle(pen, halo);
                    }
                    
                    // The angles step by 45 degrees from the +x direction. labels[i] names
                    // positions[i], so the two arrays must stay in the same order.
                    PointF[] positions =
                    {
                        halo.PointAt(0),
                        halo.PointAt(45),
                        halo.PointAt(90),
                        halo.PointAt(135),
                        halo.PointAt(180),
                        halo.PointAt(225),
                        halo.PointAt(270),
                        halo.PointAt(315)
                    };
                    string[] labels = { "(+∞, y)", "(+∞, -∞)", "(x, -∞)", "(-∞, -∞)", "(-∞, y)", "(-∞, +∞)", "(x, +∞)", "(+∞, +∞)" };

                    for (int i = 0; i < positions.Length; i++)
                    {
                        graphics.DrawColourPivot(Colors.White, positions[i]);
                        graphics.DrawBalloonLabel(positions[i].Move(0, -3), labels[i], StandardFonts.Sans(FontSize.Large, FontStyle.None), Colors.White);
                    }
                }

                image.Save(path);
            }
        }

        /// <summary>
        /// Polar version: concentric circles with radius (logistic(r) − 0.5) · logistic(10) · 600.
        /// The loop starts at index 1, skipping r = 0, whose circle would have radius 0. At r = 10
        /// the radius is about 0.49995 · 0.99995 · 600 ≈ 300, the same as the ring that carries the
        /// spokes.
        /// </summary>
        [PainterAttribute]
        private static void PolarPointsAtInfinity(string path)
        {
            PointF pivot = new PointF(400, 400);
            using (Bitmap image = new Bitmap(800, 800, PixelFormat.Format32bppRgba))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    graphics.Clear();

                    double[] range = 0.0.ArrayTo(10.0, 50);
                    using (Pen pen = new Pen(Colors.Black.WithA(0.2f), 1f))
                    {
                        for (int i = 1; i < range.Length; i++)
                        {
                            float radius = ((float)Maths.Logistic(range[i]) - 0.5f) * (float)Maths.Logistic(10) * 600;
                            graphics.DrawCircle(pen, new CircleF(pivot, radius));
                        }

                        CircleF outer = new CircleF(pivot, 300);
                        // Spokes every 15 degrees, 24 in all, from the centre out to radius 300.
                        for (int i = 0; i < 360; i += 15)
                        {
                            graphics.DrawLine(pen, pivot, outer.PointAt(i));
                        }
                    }

                    using (Pen pen = new Pen(Colors.Red, 3))
                        graphics.DrawArrow(pen, new (400, 400, 695, 400), 5);
                    
                    CircleF halo = new CircleF(pivot, 329);
                    using (Pen pen = new Pen(Colors.Black.WithA(0.2f), 2))
                    {
                        pen.SetDash(2, 4);
                        graphics.DrawCircle(pen, halo);
                    }
                    
                    // Each label names the angle of its position with the sign flipped. For
                    // example, PointAt(−30) carries (30°, +∞).
                    PointF[] positions =
                    {
                        halo.PointAt(-30),
                        halo.PointAt(-60),
                        halo.PointAt(-105),
                        halo.PointAt(-195),
                        halo.PointAt(-240)
                    };
                    string[] labels = { "(30°, +∞)", "(60°, +∞)", "(105°, +∞)", "(195°, +∞)", "(240°, +∞)" };

                    for (int i = 0; i < positions.Length; i++)
                    {
                        graphics.DrawColourPivot(Colors.White, positions[i]);
                        graphics.DrawBalloonLabel(positions[i].Move(0, -3), labels[i], StandardFonts.Sans(FontSize.Large, FontStyle.None), Colors.White);
                    }
                }

                image.Save(path);
            }
        }
        
        /// <summary>
        /// Illustrates a point transform in homogeneous form. (2, 4, −6) gains w = 1 and is
        /// multiplied by the 4 by 4 matrix to give (2, 6, −12, 3). Dividing by w = 3 returns (⅔, 2,
        /// −4). For instance, the first row gives 1.5·2 − 0.5·4 + 0·(−6) + 1·1 = 2, and the last
        /// row 0.5·4 + 1 = 3.
        /// </summary>
        [PainterAttribute]
        private static void HomogeneousMatrixTransformation(string path)
        {
            using (Bitmap image = new Bitmap(1140, 360, PixelFormat.Format32bppRgba))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    graphics.Clear();
                    
                    RectangleF cartesian1 = RectangleF.FromCenter(new PointF(150, 180), new SizeF(60, 180));
                    RectangleF cartesian2 = RectangleF.FromCenter(new PointF(300, 180), new SizeF(60, 240));
                    RectangleF matrix1 = RectangleF.FromCenter(new PointF(540, 180), new SizeF(240, 240));
                    RectangleF matrix2 = RectangleF.FromCenter(new PointF(750, 180), new SizeF(60, 240));
                    RectangleF matrix3 = RectangleF.FromCenter(new PointF(870, 180), new SizeF(60, 240));
                    RectangleF cartesian3 = RectangleF.FromCenter(new PointF(1020, 180), new SizeF(60, 180));

                    // Coloured backing panels extend 15 pixels beyond each block and share a top
                    // of 45 and a bottom of 315. The third panel spans both the matrix and the
                    // vector it multiplies.
                    RectangleF label1 = RectangleF.FromSides(cartesian1.Left - 15, 45, cartesian1.Right + 15, 315);
                    RectangleF label2 = RectangleF.FromSides(cartesian2.Left - 15, label1.Top, cartesian2.Right + 15, label1.Bottom);
                    RectangleF label3 = RectangleF.FromSides(matrix1.Left - 15, label1.Top, matrix2.Right + 15, label1.Bottom);
                    RectangleF label4 = RectangleF.FromSides(matrix3.Left - 15, label1.Top, matrix3.Right + 15, label1.Bottom);
                    RectangleF label5 = RectangleF.FromSides(cartesian3.Left - 15, label1.Top, cartesian3.Right + 15, label1.Bottom);
                    
                    graphics.FillRectangle(Colors.Gold, label1);
                    graphics.FillRectangle(Colors.YellowGreen, label2);
                    graphics.FillRectangle(Colors.SkyBlue, label3);
                    graphics.FillRectangle(Colors.YellowGreen, label4);
                    graphics.FillRectangle(Colors.Gold, label5);
                    
                    Font font = StandardFonts.Sans(FontSize.Normal, FontStyle.None).Resize(15);
                    graphics.DrawBalloonLabel(label1.MiddleTop, "Cartesian", font, Colors.White);
                    graphics.DrawBalloonLabel(label2.MiddleTop, "Homogeneous", font, Colors.White);
                    graphics.DrawBalloonLabel(label3.MiddleTop, "Matrix Multiplication", font, Colors.White);
                    graphics.DrawBalloonLabel(label4.MiddleTop, "Homogeneous", font, Colors.White);
                    graphics.DrawBalloonLabel(label5.MiddleTop, "Cartesian", font, Colors.White);
                    
                    int[][] coordinate1 = 
                    { 
                        new []{  2 }, 
                        new []{  4 }, 
                        new []{ -6 } 
                    };
                    int[][] coordinate2 =
                    {
                        new []{ 2},
                        new []{ 4},
                        new []{-6},
                        new []{ 1}
                    };
                    string[][] butterfly =
                    {
                        new []{ "1½", "-½", "0", "1" },
                        new []{ "-½", "1½", "0", "1" },
                        new []{ "0", "0", "2", "0" },
                        new []{ "0", "½", "0", "1" }
                    };
                    int[][] yValues =
                    {
                        new []{  2 },
                        new []{  6 },
                        new []{-12 },
                        new []{  3  },
                    };
                    string[][] inverse =
                    {
                        new []{ "⅔" },
                        new []{ "2" },
                        new []{"-4"},
                    };

                    Font mathFont = StandardFonts.Sans(FontSize.Normal, FontStyle.None).Resize(24);
                    graphics.DrawMatrix(mathFont, Colors.Maroon, cartesian1, coordinate1);
                    graphics.DrawMatrix(mathFont, Colors.DarkGreen, cartesian2, coordinate2);
                    graphics.DrawMatrix(mathFont, Colors.Navy, matrix1, butterfly);
                    graphics.DrawMatrix(mathFont, Colors.Navy, matrix2, coordinate2);
                    graphics.DrawMatrix(mathFont, Colors.DarkGreen, matrix3, yValues);
                    graphics.DrawMatrix(mathFont, Colors.Maroon, cartesian3, inverse);

                    // Each operator glyph is centred half-way between the facing edges of the two
                    // blocks beside it.
                    graphics.DrawCenteredText(0.5f * cartesian1.MiddleRight + 0.5f * cartesian2.MiddleLeft, mathFont, Colors.Black, "→");
                    graphics.DrawCenteredText(0.5f * cartesian2.MiddleRight + 0.5f * matrix1.MiddleLeft, mathFont, Colors.Black, "→");
                    graphics.DrawCenteredText(0.5f * matrix1.MiddleRight + 0.5f * matrix2.MiddleLeft, mathFont, Colors.Black, "×");
                    graphics.DrawCenteredText(0.5f * matrix2.MiddleRight + 0.5f * matrix3.MiddleLeft, mathFont, Colors.Black, "=");
                    graphics.DrawCenteredText(0.5f * matrix3.MiddleRight + 0.5f * cartesian3.MiddleLeft, mathFont, Colors.Black, "→");
                }
                
                image.Save(path);
            }
        }
        
        /// <summary>
        /// Three 700 pixel panels showing Hilbert curves of depth 2, 3 and 4, each inset by 35
        /// pixels.
        /// </summary>
        [PainterAttribute]
        private static void HilbertCoordinateIterations(string path)
        {
            using (Bitmap image = new Bitmap(700 * 3, 700, PixelFormat.Format32bppRgba))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    graphics.Clear();
                    
                    RectangleF frame = new RectangleF(0, 0, 700, 700);
                    frame = frame.AdjustSides(-35);
                    
                    DrawHilbertCurve(graphics, frame, 2);
                    frame = frame.Move(700, 0);
                    DrawHilbertCurve(graphics, frame, 3);
                    frame = frame.Move(700, 0);
                    DrawHilbertCurve(graphics, frame, 4);
                }
                
                image.Save(path);
            }
        }

        /// <summary>
        /// Draws a dashed frame and caption, then the curve traced by 1000 sample parameters mapped
        /// from the unit square into the frame. Ten labelled markers follow (the ExamplePadding
        /// count), showing where chosen parameters land.
        /// </summary>
        private static void DrawHilbertCurve(Graphics graphics, RectangleF frame, int depth)
        {
            using (Pen pen = new Pen(Colors.Black.WithA(0.3f), 2))
            {
                pen.SetDash(3, 3);
                graphics.DrawRectangle(pen, frame);
                
                // The caption's upper middle is anchored at frame.PointAt(0.5, 1.01), one percent
                // of the frame height past the edge reached at 1.
                graphics.DrawAnchoredText(StandardFonts.Sans(FontSize.Large, FontStyle.None), Colors.Black,
                    $"Hilbert Curve (k={depth})", TextAnchor.UpperMiddle,
                    frame.PointAt(0.5f, 1.01f));
            }

            var framePoints = new List<PointF>();
            foreach (double t in 0.0.ArrayTo(1.0, 1_000))
            {
                Point2d point = Maths.Maps.HilbertParameterToUnitSquare(depth, t);
                PointF framePoint = frame.PointAt((float)point.X, (float)point.Y);
                framePoints.Add(framePoint);
            }

            using (Pen pen = new Pen(Colors.Black, 2))
                graphics.DrawLines(pen, framePoints);
            
            foreach (double t in 0.0.ArrayTo(1.0, ExamplePadding))
            {
                Point2d point = Maths.Maps.HilbertParameterToUnitSquare(depth, t);
                PointF framePoint = frame.PointAt((float)point.X, (float)point.Y);
                
                graphics.DrawColourPivot(Colors.White, framePoint);
                graphics.DrawBalloonLabel(framePoint.Move(0, -2), t.ToString("0.0"), StandardFonts.Sans(FontSize.Large, FontStyle.None), Colors.White);
            }
        }
        
        /// <summary>
        /// Draws two parallel pink lines with slope −300/1800 and nine points between them. The
        /// first and last points are joined by a dashed teal segment and drawn in teal; the rest
        /// are grey.
        /// </summary>
        [PainterAttribute]
        private static void AntipodalPoints(string path)
        {
            using (Bitmap image = new Bitmap(1800, 900, PixelFormat.Format32bppRgba))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    graphics.Clear(Colors.Transparent);
                    PointF[] points =
                    {
                        new (600, 200),
                        new (900, 200),
                        new (1000, 300),
                        new (700, 500),
                        new (1100, 500),
                        new (500, 600),
                        new (1300, 600),
                        new (800, 700),
                        new (1200, 700)
                    };

                    using (Pen pen = new Pen(OpenColor.Pink8, 6))
                    {
                        graphics.DrawLine(pen, 0, 300, 1800, 0);
                        graphics.DrawLine(pen, 0, 900, 1800, 600);
                    }

                    using (Pen pen = new Pen(OpenColor.Teal8, 4))
                    using (SolidBrush brush = new SolidBrush(OpenColor.Teal4))
                    {
                        pen.SetDash(2, 2);
                        graphics.DrawLine(pen, points[0], points[8]);
                        // The dash used for the joining segment is reset to solid before the two
                        // end circles are outlined.
                        pen.DashStyle = DashStyles.Solid;
                        graphics.FillCircle(brush, new CircleF(points[0], 6));
                        graphics.DrawCircle(pen, new CircleF(points[0], 6));
                        graphics.FillCircle(brush, new CircleF(points[8], 6));
                        graphics.DrawCircle(pen, new CircleF(points[8], 6));
                    }

                    using (Pen pen = new Pen(Colors.Black, 4))
                    using (SolidBrush brush = new SolidBrush(Colors.LightGrey))
                    {
                        // The loop skips indices 0 and 8, which already have teal markers.
                        for (int i = 1; i < points.Length - 1; i++)
                        {
                            graphics.FillCircle(brush, new CircleF(points[i], 6));
                            graphics.DrawCircle(pen, new CircleF(points[i], 6));
                        }
                    }
                }

                image.Save(path);
            }
        }
        
        /// <summary>
        /// Placeholder picture: a new transparent bitmap with a red 1 pixel border and dashed red
        /// diagonals from corner to corner.
        /// </summary>
        internal static Bitmap VoidImage(int width, int height)
        {
            Bitmap image = new Bitmap(width, height, PixelFormat.Format32bppRgba);
            using (Graphics graphics = new Graphics(image))
            {
                graphics.Clear(Colors.Transparent);
                
                graphics.DrawRectangle(OpenColor.Red8, new Rectangle(0, 0, width - 1, height - 1));
                using (Pen pen = new Pen(OpenColor.Red8, 1))
                {
                    pen.SetDash(2, 2);
                    graphics.DrawLine(pen, 0, 0, width, height);
                    graphics.DrawLine(pen, 0, height, width, 0);
                }
            }

            return image;
        }
        
        /// <summary>
        /// Centres the banner at the top of a 3000 by 700 transparent canvas, scaled to 800 pixels
        /// wide with its aspect ratio kept, at x = 3000 / 2 − 400 = 1100. Without a banner, a 1000
        /// by 300 placeholder is saved instead.
        /// </summary>
        [PainterAttribute]
        public static void GrasshopperBanner(string path)
        {
            Bitmap banner = Instances.GrasshopperBannerImage;

            if (banner is null)
            {
                VoidImage(1_000, 300).Save(path);
                return;
            }

            Bitmap image = new Bitmap(3_000, 700, PixelFormat.Format32bppRgba);
            using (Graphics graphics = new Graphics(image))
            {
                graphics.Clear(Colors.Transparent);
                graphics.DrawImage(banner, image.Width / 2 - 400, 0, 800, banner.Height * (800f / banner.Width));
            }
            
            image.Save(path);
            image.Dispose();
            // The canvas and the banner bitmap obtained above are both disposed once the image is
            // saved.
            banner.Dispose();
        }
        
        /// <summary>
        /// Renders the word logo as chains of dots along letter curves, coloured with gradients,
        /// over a soft drop shadow. Logo units are multiplied by 10 (ExamplePadding), so the 140 by
        /// 39 unit canvas is 1400 by 390 pixels.
        /// </summary>
        [PainterAttribute]
        public static void GrasshopperLogo(string path)
        {
            int scale = ExamplePadding;

            using (Bitmap image = new Bitmap(140 * scale, 39 * scale, PixelFormat.Format32bppRgba))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    graphics.Clear(Colors.Transparent);
                    
                    Point2d pivot = new Point2d(0, 0);
                    // V captures the pivot variable, not its value, so each call uses whatever
                    // pivot is current at that moment. The Logo_ methods are iterators, so V runs
                    // while their curves are enumerated in the loops below, right after that
                    // letter's pivot is set. For the first letter, pivot (5, 25), V(8, −10) gives
                    // ((5 + 8) · 10, (25 − 10) · 10) = (130, 150).
                    Point3d V(double x, double y) => new Point3d((pivot.X + x) * scale,
                        (pivot.Y + y) * scale, 0);

                    void GraphCurve(Curve c, float r, Color a, Color b)
                    {
                        // Points are taken every unit of length, which is 10 pixels, with both
                        // ends included. Each dot's colour moves from a to b by the parameter's
                        // fraction of the last parameter, giving a gradient along the letter.
                        double[] parameters = c.DivideByLength(1, true);
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            Point3d point = c.PointAt(parameters[i]);
                            Color colour = a.MoveTo(b, (float)(parameters[i] / parameters.Last()), true);
                            graphics.FillCircle(colour, new CircleF(point.ToPointF(), r * scale));
                        }
                    }

                    // The letters share the baseline y = 25 and differ only in x, and Logo_r is
                    // used twice. The two small Logo_2 glyphs are placed later at y = 13, with
                    // thinner dots.
                    pivot.X = 5;
                    pivot.Y = 25;
                    foreach (Curve curve in Logo_g(V))
                        GraphCurve(curve, 2.5f, OpenColor.Yellow9, OpenColor.Yellow7);
                
                    pivot.X = 19;
                    foreach (Curve curve in Logo_r(V))
                        GraphCurve(curve, 2.5f, OpenColor.Yellow8, OpenColor.Yellow6);
                
                    pivot.X = 25;
                    foreach (Curve curve in Logo_a(V))
                        GraphCurve(curve, 2.5f, OpenColor.Yellow7, OpenColor.Yellow5);
                
                    pivot.X = 40;
                    foreach (Curve curve in Logo_s(V))
                        GraphCurve(curve, 2.5f, OpenColor.Yellow4, OpenColor.Yellow6);

                    pivot.X = 59;
                    foreach (Curve curve in Logo_h(V))
                        GraphCurve(curve, 2.5f, OpenColor.Cyan9, OpenColor.Cyan6);

                    pivot.X = 73;
                    foreach (Curve curve in Logo_o(V))
                        GraphCurve(curve, 2.5f, OpenColor.Cyan8, OpenColor.Cyan5);

                    pivot.X = 89;
                    foreach (Curve curve in Logo_p(V))
                        GraphCurve(curve, 2.5f, OpenColor.Cyan7, OpenColor.Cyan4);

                    pivot.X = 106;
                    foreach (Curve curve in Logo_e(V))
                        GraphCurve(curve, 2.5f, OpenColor.Pink9, OpenColor.Pink6);

                    pivot.X = 122;
                    foreach (Curve curve in Logo_r(V))
                        GraphCurve(curve, 2.5f, OpenColor.Pink8, OpenColor.Pink5);

                    pivot.X = 49;
                    pivot.Y = 13;
                    foreach (Curve curve in Logo_2(V))
                        GraphCurve(curve, 1.5f, OpenColor.Gray8, OpenColor.Gray6);
                    
                    pivot.X = 99;
                    foreach (Curve curve in Logo_2(V))
                        GraphCurve(curve, 1.5f, OpenColor.Gray8, OpenColor.Gray6);
                }
                
                // Shadow pass: a copy of the logo is turned black with 40 percent of each pixel's
                // alpha and blurred with a radius of 30. The sharp logo is then drawn back over
                // it, and this combined copy is what gets saved.
                Bitmap blurry = image.Clone();
                using (BitmapData data = blurry.Lock())
                {
                    for (int i = 0; i < blurry.Width; i++)
                    {
                        for (int j = 0; j < blurry.Height; j++)
                            data.SetPixel(i, j, new Color(0, 0, 0, 0.4f * data.GetPixel(i, j).A));
                    }

                    data.Blur(BlurProfile.Gaussian, 30, 30, 1);
                }

                using (Graphics graphics = new Graphics(blurry))
                    graphics.DrawImage(image, 0, 0);
            
                blurry.Save(path);
            }
        }

        /// <summary>
        /// Letter shapes are given in logo units relative to the pivot, with y = 0 on the baseline
        /// and negative y upward on screen. Each method yields one or more curves, which GraphCurve
        /// turns into dots. Here a stroke from −10 down to 5 ends in a hook below the baseline, and
        /// a second curve forms the bowl between −10 and 0.
        /// </summary>
        private static IEnumerable<Curve> Logo_g(Func<double, double, Point3d> V)
        {
            PolyCurve curve = new PolyCurve();
            curve.Append(new Line(V(8, -10), V(8, 5)));
            curve.Append(new Arc(V(8, 5), V(4, 9), V(0, 5)));
            yield return curve;
            
            curve = new PolyCurve();
            curve.Append(new Arc(V(8, -6), V(4, -10), V(0, -6)));
            curve.Append(new Line(V(0, -6), V(0, -4)));
            curve.Append(new Arc(V(0, -4), V(4, 0), V(8, -4)));
            yield return curve;
        }
        
        /// <summary>
        /// A shoulder arc leaves (0, −6) heading in −y, which is upward on screen, and ends at (4,
        /// −10). A stem runs from the baseline up to −10.
        /// </summary>
        private static IEnumerable<Curve> Logo_r(Func<double, double, Point3d> V)
        {
            yield return new ArcCurve(new Arc(V(0, -6), -Vector3d.YAxis, V(4, -10)));
            yield return new LineCurve(V(0, 0), V(0, -10));
        }

        /// <summary>
        /// Three-point polyline: an inverted V with its apex at (5, −10).
        /// </summary>
        private static IEnumerable<Curve> Logo_a(Func<double, double, Point3d> V)
        {
            yield return new PolylineCurve(new[]
            {
                V(0, 0), V(5, -10), V(10, 0)
            });
        }

        /// <summary>
        /// An S made of a short top bar, two arcs bending in opposite directions, and a short
        /// bottom bar.
        /// </summary>
        private static IEnumerable<Curve> Logo_s(Func<double, double, Point3d> V)
        {
            PolyCurve curve = new PolyCurve();
            curve.Append(new Line(V(1, 2), V(3, 2)));
            curve.Append(new Arc(V(3, 2), V(6, -1), V(3, -4)));
            curve.Append(new Arc(V(3, -4), V(0, -7), V(3, -10)));
            curve.Append(new Line(V(3, -10), V(5, -10)));
            yield return curve;
        }

        /// <summary>
        /// A full-height stem from 0 to −20, plus an arch from (0, −6) over to (8, −6) that comes
        /// down to the baseline.
        /// </summary>
        private static IEnumerable<Curve> Logo_h(Func<double, double, Point3d> V)
        {
            yield return new LineCurve(V(0, 0), V(0, -20));
            PolyCurve curve = new PolyCurve();
            curve.Append(new Arc(V(0, -6), V(4, -10), V(8, -6)));
            curve.Append(new Line(V(8, -6), V(8, 0)));
            yield return curve;
        }
        
        /// <summary>
        /// A full circle through three points, with centre (5, −5) and radius 5.
        /// </summary>
        private static IEnumerable<Curve> Logo_o(Func<double, double, Point3d> V)
        {
            yield return new ArcCurve(new Circle(V(0, -5), V(5, 0), V(10, -5)));
        }

        /// <summary>
        /// A stem running from −10 down to 9 below the baseline, plus a bowl closed between −10 and
        /// 0.
        /// </summary>
        private static IEnumerable<Curve> Logo_p(Func<double, double, Point3d> V)
        {
            yield return new LineCurve(V(0, -10), V(0, 9));
            
            PolyCurve curve = new PolyCurve();
            curve.Append(new Arc(V(0, -6), V(4, -10), V(8, -6)));
            curve.Append(new Line(V(8, -6), V(8, -4)));
            curve.Append(new Arc(V(8, -4), V(4, 0), V(0, -4)));
            yield return curve;
        }

        /// <summary>
        /// An arc from (5, 0) through (0, −5) to (10, −5), followed by a crossbar back to (2, −5).
        /// </summary>
        private static IEnumerable<Curve> Logo_e(Func<double, double, Point3d> V)
        {
            PolyCurve curve = new PolyCurve();
            curve.Append(new Arc(V(5, 0), V(0, -5), V(10, -5)));
            curve.Append(new Line(V(10, -5), V(2, -5)));
            yield return curve;
        }

        /// <summary>
        /// An arc from (0, −6) through (5, −6) to (4.23, −4.23), a diagonal down to (0, 0), and a
        /// base to (5, 0).
        /// </summary>
        private static IEnumerable<Curve> Logo_2(Func<double, double, Point3d> V)
        {
            PolyCurve curve = new PolyCurve();
            curve.Append(new Arc(V(0, -6), V(5, -6), V(4.23, -4.23)));
            curve.Append(new Line(V(4.23, -4.23), V(0, 0)));
            curve.Append(new Line(V(0, 0), V(5, 0)));
            yield return curve;
        }

        /// <summary>
        /// Draws an icon filling a 256 by 256 transparent image and saves it. The modifier painters
        /// below differ only in the icon they pass.
        /// </summary>
        private static void PaintModifierIcon(string path, IIcon icon)
        {
            using (Bitmap image = new Bitmap(256, 256, PixelFormat.Format32bppRgba))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    graphics.Clear();
                    IconContext context = new IconContext(Context.CreateFromGraphics(graphics),
                        new RectangleF(0, 0, image.Width, image.Height), Colors.White);
                    icon.Draw(context);
                }
                
                image.Save(path);
            }
        }
        
        [PainterAttribute]
        private static void ModifierFlattenIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierFlatten());
        
        [PainterAttribute]
        private static void ModifierGraftIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierGraft());
        
        [PainterAttribute]
        private static void ModifierExpressionIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierExpression());
        
        [PainterAttribute]
        private static void ModifierRemoveNullsIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierRemoveNulls());
        
        [PainterAttribute]
        private static void ModifierRemoveInvalidsIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierRemoveInvalid());
        
        [PainterAttribute]
        private static void ModifierRemoveEmptyIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierRemoveEmpty());
        
        [PainterAttribute]
        private static void ModifierRenumberIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierRenumber());
        
        [PainterAttribute]
        private static void ModifierRandomiseIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierRandomise());
        
        [PainterAttribute]
        private static void ModifierSortIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierSort());
        
        [PainterAttribute]
        private static void ModifierReverseIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierReverse());
        
        [PainterAttribute]
        private static void ModifierTrimIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierTrim());
        
        [PainterAttribute]
        private static void ModifierSimplifyIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierSimplify());
        
        [PainterAttribute]
        private static void ModifierUppercaseIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierUppercase());
        
        [PainterAttribute]
        private static void ModifierLowercaseIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierLowercase());
        
        [PainterAttribute]
        private static void ModifierNormaliseIcon(string path) => PaintModifierIcon(path, StandardIcons.ModifierNormalise());

        /// <summary>
        /// The text must parse as a GUID belonging to a registered object proxy; otherwise the
        /// method returns false and nothing is written. The proxy draws itself with the arguments 3
        /// and 20.
        /// </summary>
        internal static bool PaintObjectPreview(string textId, string path)
        {
            if (!Guid.TryParse(textId, out Guid id))
                return false;
            
            ObjectProxy proxy = ObjectProxies.FindById(id);
            if (proxy is null)
                return false;
            
            using (Bitmap image = proxy.Draw(3, 20))
                image.Save(path);

            return true;
        }

        /// <summary>
        /// Accepts either a GUID, looked up as an object proxy whose icon may be null, or an icon
        /// name. The size is 96 square, or four times a vector icon's own size, plus 12, so a 24 by
        /// 24 vector icon becomes 96 + 12 = 108. The icon is drawn on a fully transparent version
        /// of the control colour.
        /// </summary>
        internal static bool PaintIconPreview(string textId, string path)
        {
            IIcon icon;
            if (Guid.TryParse(textId, out Guid id))
            {
                ObjectProxy proxy = ObjectProxies.FindById(id);
                icon = proxy?.Icon;
            }
            else
            {
                icon = AbstractIcon.FromName(textId);
            }
            
            if (icon is null)
                return false;

            Size size = new Size(96, 96);
            if (icon is VectorIcon v)
                size = 4 * v.Size;
            
            size += 12;
            
            using (Bitmap image = icon.DrawToBitmap(size, 6, SystemColors.Control.WithA(0)))
                image.Save(path);

            return true;
        }

        /// <summary>
        /// Draws a letter badge. A slab shape is inset 6 pixels inside the 64 pixel image, with the
        /// letter's upper and lower case centred on it, or "#?" for a character that is not a
        /// letter. The text box is inset another 6 pixels, leaving 40 by 40.
        /// </summary>
        internal static bool PaintCharIcon(char c, string path, Color apex, Color text)
        {
            using (Bitmap image = new Bitmap(64, 64, PixelFormat.Format32bppRgba))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    RectangleF border = new RectangleF(0, 0, image.Width, image.Height).AdjustSides(-6);
                    SlabF shape = new SlabF(border, 3, 4);
                    border = border.AdjustSides(-6);
                    
                    graphics.Clear(Colors.Transparent);
                    string t = $"{char.ToUpper(c)}{char.ToLower(c)}";
                    if (!char.IsLetter(c))
                        t = "#?";

                    var font = StandardFonts.Sans(FontSize.Normal, FontStyle.Bold);
                    SizeF textSize = font.MeasureString(t);
                
                    // The font is scaled by the smaller of the two ratios so the text fits both
                    // ways. Text measuring 30 by 20 gives ratios 40/30 ≈ 1.33 and 40/20 = 2, so
                    // the font grows by 1.33.
                    float horizontal = border.Width / textSize.Width;
                    float vertical = border.Height / textSize.Height;
                    float scale = System.Math.Min(vertical, horizontal);
                    
                    font = font.Resize(font.Size * scale);
                    graphics.DrawShape(shape, apex);
                    graphics.DrawCenteredText(border.Center, font, text, t);
                }
            
                image.Save(path);
            }

            return true;
        }

        /// <summary>
        /// Parses a colour descriptor; a parse result equal to its type's default value counts as
        /// failure. The colour is made fully opaque and written to every pixel of a 9 by 9 image.
        /// </summary>
        internal static bool PaintColourPreview(string colourDescriptor, string path)
        {
            if (ColourConversions.TryParseColour(colourDescriptor, out Color colour) == default)
                return false;
            
            colour = colour.WithA(1);
            
            using (Bitmap image = new Bitmap(9, 9, PixelFormat.Format24bppRgb))
            {
                using (BitmapData data = image.Lock())
                {
                    for (int i = 0; i < image.Width; i++)
                    {
                        for (int j = 0; j < image.Height; j++)
                        {
                            data.SetPixel(i, j, colour);
                        }
                    }
                }
                image.Save(path);
            }

            return true;
        }

        /// <summary>
        /// Draws a 50 by 10 gradient strip. Each column samples the gradient at start + (i /
        /// 50)(end − start), and every row of a column gets that colour. With a domain of 0 to 1,
        /// column 25 samples 0.5 and the last column 0.98.
        /// </summary>
        internal static bool PaintGradientPreview(string gradientDescriptor, string path)
        {
            if (!StandardGradients.TryParse(gradientDescriptor, out Gradient gradient))
                return false;

            using (Bitmap image = new Bitmap(50, 10, PixelFormat.Format24bppRgb))
            {
                using (BitmapData data = image.Lock())
                {
                    (double start, double end) = gradient.Domain;
                    
                    for (int i = 0; i < image.Width; i++)
                    {
                        double parameter = i / (double)image.Width;
                        parameter = start + parameter * (end - start);
                        Color colour = gradient.ColourAt(parameter);
                        
                        for (int j = 0; j < image.Height; j++)
                            data.SetPixel(i, j, colour);
                    }
                }
                image.Save(path);
            }

            return true;
        }

        /// <summary>
        /// Renders a document preview at three times its layout size on light grey. The image is 3
        /// × bounds + 60 pixels, and the translation of 10 inside the 3× scale becomes a 30 pixel
        /// margin on each side. For bounds of 200 by 100 at (50, 40), the image is 660 by 360 and
        /// the point (50, 40) lands at (30, 30).
        /// </summary>
        internal static bool PaintFilePreview(string fileName, string path)
        {
            Document document = FindAndLoadDocument(fileName, out var bounds);
            if (document is null)
                return false;

            var skin = Skin.DefaultLit;
            
            using (Bitmap image = new Bitmap(3 * bounds.Width + 60, 3 * bounds.Height + 60, PixelFormat.Format32bppRgb))
            {
                using (Graphics graphics = new Graphics(image))
                {
                    graphics.Clear(Colors.LightGrey);
                    
                    using (graphics.SaveTransformState())
                    {
                        graphics.ScaleTransform(3);
                        graphics.TranslateTransform(-bounds.X, -bounds.Y);
                        graphics.TranslateTransform(10, 10);

                        Context context = Context.CreateFromGraphics(graphics);

                        // Wires are drawn before the object attributes, so the objects are painted
                        // over the wires.
                        WireRepository repository = new WireRepository(document);
                        using (Pen pen = new Pen(Colors.DimGray, 3))
                            repository.DrawWires(context, pen, document.Objects.Attributes);

                        foreach (IAttributes attributes in document.Objects.Attributes)
                        {
                            attributes.Draw(context, skin);
                        }
                    }
                }

                image.Save(path);
            }
            
            return true;
        }

        /// <summary>
        /// Builds clickable regions for a file preview. Each object whose owner type has an IO id
        /// gets a rectangle in normalized 0 to 1 image coordinates, its id and a description.
        /// Objects without an id are skipped, and the three arrays shrink to the number kept. If
        /// the document cannot be found, the method returns false with all outputs null.
        /// </summary>
        internal static bool HotSpotFilePreview(string fileName, out RectangleF[] boxes, out Guid[] guids,
            out string[] words)
        {
            boxes = null;
            guids = null;
            words = null;
            Document document = FindAndLoadDocument(fileName, out Rectangle bounds);
            if (document is null)
                return false;
        
            // Growing the bounds by 10 on each side matches the 10 unit margin PaintFilePreview
            // adds, so 0 and 1 map to the image edges. With bounds from 50 to 250 on x, the
            // interval becomes 40 to 260, and an object edge at 150 maps to 0.5.
            bounds = bounds.AdjustSides(10);
        
            var ix = new Interval(bounds.Left, bounds.Right);
            var iy = new Interval(bounds.Top, bounds.Bottom);
            float DX(float x) => (float)ix.NormalizedParameterAt(x);
            float DY(float y) => (float)iy.NormalizedParameterAt(y);
            
            boxes = new RectangleF[document.Objects.Count];
            guids = new Guid[document.Objects.Count];
            words = new string[document.Objects.Count];
            
            int i = 0;
            Guid id = default;
            foreach (IAttributes attribute in document.Objects.Attributes)
            {
                if (!IO.TryGetIoId(attribute.Owner.GetType(), ref id, false)) continue;
                
                float left = DX(attribute.Bounds.Left);
                float top = DY(attribute.Bounds.Top);
                float right = DX(attribute.Bounds.Right);
                float bottom = DY(attribute.Bounds.Bottom);
                boxes[i] = RectangleF.FromSides(left, top, right, bottom);
                guids[i] = id;
                words[i] = ObjectProxies.Describe(id);
                i++;
            }
            
            Array.Resize(ref guids, i);
            Array.Resize(ref boxes, i);
            Array.Resize(ref words, i);
            
            // Each Sort reorders its second array by keys computed from boxes at that moment:
            // centre x times 100 plus centre y, so x decides and y only breaks near-ties. Boxes
            // must be sorted last; sorting them earlier would change the keys used for words and
            // guids. For example, centres (0.2, 0.5) and (0.2, 0.3) give keys 20.5 and 20.3, so
            // the second comes first.
            Array.Sort(boxes.Convert(b => b.MiddleX * 100 + b.MiddleY), words);
            Array.Sort(boxes.Convert(b => b.MiddleX * 100 + b.MiddleY), guids);
            Array.Sort(boxes.Convert(b => b.MiddleX * 100 + b.MiddleY), boxes);

            return true;
        }

        /// <summary>
        /// On a name match, returns the cached document and clears the cache so that document is
        /// handed out only once. Otherwise it finds the file through the documentation database,
        /// opens it, lays out every attribute with the default lit skin's shape, and caches the
        /// result. Bounds come from the laid-out attributes, so layout must happen before they are
        /// read. Returns null when the file is not found, does not open, or yields no document.
        /// </summary>
        private static Document FindAndLoadDocument(string fileName, out Rectangle bounds)
        {
            bounds = default;
            
            if (_cache.Key is not null && _cache.Value is not null && _cache.Key == fileName)
            {
                bounds = _cache.Value.Objects.AttributeBounds.ToRectangle();
                Document dc = _cache.Value;
                _cache = default;
                return dc;
            }

            string found = Docs.Database.FindFile(fileName);
            if (string.IsNullOrWhiteSpace(found))
                return null;

            var io = new DocumentIO(null);
            
            if (!io.Open(found))
                return null;

            Document document = io.Document;
            if (document is null)
                return null;

            var skin = Skin.DefaultLit;
            
            foreach (IAttributes attributes in document.Objects.Attributes)
                attributes.Layout(skin.Shape);

            bounds = document.Objects.AttributeBounds.ToRectangle();
            _cache = (fileName, document);
            return document;
        }

        /// <summary>
        /// The topology figures share one pattern: build a TopologyDiagram, optionally recolour its
        /// indexed faces, edges and vertices, and call the Draw passes back to front (faces, loops,
        /// edges, vertices). The diagram's Graphics is then disposed before its Bitmap is saved and
        /// disposed, so the drawing is finished on the bitmap before it is written.
        /// </summary>
        [PainterAttribute]
        private static void TopologicalDiagramValid(string path)
        {
            TopologyDiagram diagram = new TopologyDiagram(100);
            diagram.DrawFaces();
            diagram.DrawLoops();
            diagram.DrawEdges();
            diagram.DrawVertices();
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }

        /// <summary>
        /// Hides vertex 6 by clearing its fill, text and id, and highlights face 2 and edges 7 and
        /// 8 in crimson. A cross is then drawn where vertex 6 would be, each arm reaching three
        /// times the edge thickness from the centre. This figure draws no loops.
        /// </summary>
        [PainterAttribute]
        private static void TopologicalDiagramIndexingFault(string path)
        {
            TopologyDiagram diagram = new TopologyDiagram(100);
            diagram.VertexFill[6] = Colors.Transparent;
            diagram.VertexText[6] = Colors.Transparent;
            diagram.VertexId[6] = string.Empty;
            
            diagram.FaceFill[2] = Colors.Pink;
            diagram.FaceText[2] = Colors.Crimson;
            
            diagram.EdgeFill[7] = Colors.Crimson;
            diagram.EdgeFill[8] = Colors.Crimson;
            diagram.EdgeText[7] = Colors.Crimson;
            diagram.EdgeText[8] = Colors.Crimson;
            
            diagram.DrawFaces();
            diagram.DrawEdges();
            diagram.DrawVertices();

            float s = diagram.Thickness * 3;
            diagram.Graphics.DrawLine(Colors.Crimson, diagram.Thickness * 2, new LineF(diagram.Vertex(6) + new SizeF(-s, -s), diagram.Vertex(6) + new SizeF(s, s)));
            diagram.Graphics.DrawLine(Colors.Crimson, diagram.Thickness * 2, new LineF(diagram.Vertex(6) + new SizeF(s, -s), diagram.Vertex(6) + new SizeF(-s, s)));
            
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }

        [PainterAttribute]
        private static void TopologicalDiagramNakedEdges(string path)
        {
            TopologyDiagram diagram = new TopologyDiagram(100);

            for (int i = 0; i < diagram.EdgeFill.Length; i++)
            {
                // Edges 2 and 5 keep their default colours; every other edge and every vertex
                // turns crimson.
                if (i is 2 or 5) continue;
                
                diagram.EdgeFill[i] = Colors.Crimson;
                diagram.EdgeText[i] = Colors.Crimson;
            }
            diagram.VertexFill.SetAll(Colors.Crimson);
            diagram.VertexText.SetAll(Colors.Pink);

            diagram.DrawFaces();
            diagram.DrawEdges();
            diagram.DrawVertices();
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }
        
        /// <summary>
        /// A soft halo behind faces D and E is built by stroking one closed spline many times at 5
        /// percent opacity, with widths from 1 up to 20 × thickness in steps of 2. The strokes
        /// overlap most near the outline, so the colour is densest there. A thick dotted green
        /// stroke, covered by a slightly narrower pale stroke, leaves a dotted rim around edges 0,
        /// 3, 7, 8, 4 and 1. A circle labelled ε is added.
        /// </summary>
        [PainterAttribute]
        private static void TopologicalDiagramNakedEdgesFixed(string path)
        {
            TopologyDiagram diagram = new TopologyDiagram(100);

            using (GraphicsPath path0 = new GraphicsPath())
            {
                Color colour = Colors.PaleGreen.SetSaturation(0.15f);
                PointF[] boundary =
                {
                    diagram.Position(2.5f, 3.5f),
                    diagram.Position(3.0f, 1.5f),
                    diagram.Position(6.0f, 1.5f),
                    diagram.Position(8.0f, 0.5f),
                    diagram.Position(10, 1),
                    diagram.Position(14.5f, 0.5f),
                    diagram.Position(16.5f, 1.5f),
                    diagram.Position(19, 2.5f),
                    diagram.Position(18.8f, 5.5f),
                    diagram.Position(19, 8.5f),
                    diagram.Position(17, 8.5f),
                    diagram.Position(13, 9.5f),
                    diagram.Position(10, 9),
                    diagram.Position(8, 9.5f),
                    diagram.Position(5, 9),
                    diagram.Position(4, 7.5f),
                    diagram.Position(1.5f, 7),
                    diagram.Position(1, 5),
                    diagram.Position(2.5f, 3.5f),
                };
                // The spline has tension 0.5 and passes through 19 points, the last repeating the
                // first, so it closes on itself.
                path0.AddCurve(boundary, 0.5f);
                for (float w = 1f; w < diagram.Thickness * 20; w += 2)
                {
                    using (Pen pen = new Pen(colour.WithA(0.05f), w))
                        diagram.Graphics.DrawPath(pen, path0);
                }

                diagram.DrawFace(path0, colour, Colors.ForestGreen, diagram.Position(4, 2.5f), "D");
                diagram.DrawFace(path0, Colors.Transparent, Colors.ForestGreen, diagram.ArcEdge(6).Centre, "E");
            }

            using (GraphicsPath path1 = new GraphicsPath())
            {
                path1.AddLine(diagram.LineEdge(0));
                path1.AddLine(diagram.LineEdge(3));
                path1.AddArc(diagram.ArcEdge(7));
                path1.AddArc(diagram.ArcEdge(8));
                path1.AddLine(diagram.LineEdge(4));
                path1.AddLine(diagram.LineEdge(1));
                path1.CloseFigure();

                // A very short dash pattern on a pen 26 × thickness wide gives closely spaced
                // dots. The pale 24 × thickness stroke drawn next covers all but a rim of about
                // one thickness on each side.
                using (Pen pen = new Pen(Colors.ForestGreen, diagram.Thickness * 26) { LineJoin = PenLineJoin.Round, LineCap = PenLineCap.Square })
                {
                    pen.SetDash(0.1f, 0.1f);
                    diagram.Graphics.DrawPath(pen, path1);
                }

                using (Pen pen = new Pen(Colors.PaleGreen.SetSaturation(0.15f), diagram.Thickness * 24)
                    { LineJoin = PenLineJoin.Round })
                {
                    diagram.Graphics.DrawPath(pen, path1);
                }
                
                diagram.Graphics.FillCircle(Colors.PaleGreen.SetSaturation(0.15f), new CircleF(diagram.Position(1.5f, 5), 20));
                diagram.Graphics.DrawCenteredText(diagram.Position(1.5f, 5), diagram.Font, Colors.ForestGreen, "ε");
            }
            
            diagram.DrawFaces();
            diagram.DrawLoops();
            diagram.DrawEdges();
            diagram.DrawVertices();
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }
        
        /// <summary>
        /// Adds two redundant crimson edges, j and k, running from vertex 2 through b to c, and
        /// draws the usual faces, edges and vertices over them. A thinner dashed crimson line then
        /// goes over k, and markers 7, 8 and 9 are placed at the new points; a at (13, 1) gets only
        /// marker 7.
        /// </summary>
        [PainterAttribute]
        private static void TopologicalDiagramRedundancyFault(string path)
        {
            TopologyDiagram diagram = new TopologyDiagram(100);

            PointF a = diagram.Position(13, 1);
            PointF b = diagram.Position(4, 9);
            PointF c = diagram.Position(2.5f, 3.5f);
            diagram.DrawEdge(new LineF(diagram.Vertex(2), b), Colors.Crimson, "j");
            diagram.DrawEdge(new LineF(b, c), Colors.Crimson, "k");
            
            diagram.DrawFaces();
            diagram.DrawEdges();
            diagram.DrawVertices();

            // Drawn after DrawEdges, so this dashed line lies on top of the default edges.
            using (Pen pen = new Pen(Colors.Crimson, diagram.Thickness - 0.5f))
            {
                pen.SetDash(2,2);
                diagram.Graphics.DrawLine(pen, new LineF(b, c));
            }

            diagram.DrawVertexMarker(a, Colors.Crimson, Colors.Pink, "7");
            diagram.DrawVertexMarker(b, Colors.Crimson, Colors.Pink, "8");
            diagram.DrawVertexMarker(c, Colors.Crimson, Colors.Pink, "9");
            
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }

        /// <summary>
        /// Shows an extra face D attached where edge 2 lies, bounded by three new edges j, k and m
        /// through a and b at x = 8.5, with a gradient shadow. Edge 2 is hidden in the first edge
        /// pass. All other edges are then made transparent and edge 2 alone is redrawn in crimson,
        /// so it ends up above the new edges. Vertices 1 and 2, where the new face attaches, are
        /// crimson.
        /// </summary>
        [PainterAttribute]
        private static void TopologicalDiagramNonManifoldFault(string path)
        {
            TopologyDiagram diagram = new TopologyDiagram(100);
            
            PointF a = diagram.Position(8.5f, 0.5f);
            PointF b = diagram.Position(8.5f, 9.5f);
            
            diagram.DrawFaces();
            
            diagram.EdgeFill[2] = Colors.Transparent;
            diagram.EdgeText[2] = Colors.Transparent;
            diagram.DrawEdges();
            
            using (GraphicsPath path0 = new GraphicsPath())
            {
                path0.AddLines(diagram.Vertex(1), a, b, diagram.Vertex(2));
                diagram.DrawFace(path0, diagram.FaceFill[0].Lighten(0.4f), diagram.FaceText[0], diagram.Position(7.75f, 5), "D");
                
                PointF from = diagram.Position(8.5f, 2);
                PointF to = diagram.Position(10, 2);
                PointF end = diagram.Position(10, 8);
                // The shadow brush fades from 20 percent dark blue at x = 8.5 to transparent at x
                // = 10, across the rectangle from (8.5, 2) to (10, 8).
                using (LinearGradientBrush brush = new LinearGradientBrush(new Color(0, 0, 0.5f, 0.2f), new Color(0, 0, 0.5f, 0), from, to))
                {
                    diagram.Graphics.FillRectangle(brush, RectangleF.FromSides(from.X, from.Y, end.X, end.Y));
                }
            }
            
            diagram.DrawEdge(new LineF(diagram.Vertex(1), a), diagram.EdgeFill[0], "j");
            diagram.DrawEdge(new LineF(a, b), diagram.EdgeFill[0], "k");
            diagram.DrawEdge(new LineF(b, diagram.Vertex(2)), diagram.EdgeFill[0], "m");
            diagram.EdgeFill.SetAll(Colors.Transparent);
            diagram.EdgeText.SetAll(Colors.Transparent);
            diagram.EdgeFill[2] = Colors.Crimson;
            diagram.EdgeText[2] = Colors.Crimson;
            diagram.DrawEdges();
            
            diagram.VertexFill[1] = Colors.Crimson;
            diagram.VertexText[1] = Colors.Pink;
            diagram.VertexFill[2] = Colors.Crimson;
            diagram.VertexText[2] = Colors.Pink;
            diagram.DrawVertices();
            
            diagram.DrawVertexMarker(a, diagram.VertexFill[0], diagram.VertexText[0], "7");
            diagram.DrawVertexMarker(b, diagram.VertexFill[0], diagram.VertexText[0], "8");
            
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }

        /// <summary>
        /// Draws two separate shapes, A and B, on one diagram, without the diagram's default faces
        /// and edges.
        /// </summary>
        [PainterAttribute]
        private static void TopologicalDiagramNonManifoldNonFault(string path)
        {
            TopologyDiagram diagram = new TopologyDiagram(100);

            DrawATopology(diagram);
            DrawBTopology(diagram);
            
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }

        /// <summary>
        /// Sixteen points in diagram units outline shape A. Five quadrilaterals are filled, two of
        /// them darker, and hidden edges are dashed at half opacity, one in crimson. Then come
        /// twenty labelled edges from a to u (there is no l) and twelve vertex markers. Edges c and
        /// d and vertices 2, 3, 8 and 9 are crimson.
        /// </summary>
        private static void DrawATopology(TopologyDiagram diagram)
        {
            PointF[] points =
            {
                diagram.Position(1, 8),
                diagram.Position(1, 6),
                diagram.Position(4, 3.5f),
                diagram.Position(7, 1),
                diagram.Position(10, 2),
                diagram.Position(10, 4),
                diagram.Position(7, 6.5f),
                diagram.Position(4, 9),
                diagram.Position(2.714f, 6.571f),
                diagram.Position(4, 5.5f),
                diagram.Position(5.714f, 4.071f),
                diagram.Position(7, 3),
                diagram.Position(8.286f, 3.429f),
                diagram.Position(7, 4.5f),
                diagram.Position(5.286f, 5.929f),
                diagram.Position(4, 7)
            };

            diagram.Graphics.FillPolygon(diagram.FaceFill[0].Darken(0.1f), new[] { points[1], points[3], points[11], points[8] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], new[] { points[3], points[4], points[12], points[11] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], new[] { points[2], points[13], points[14], points[9] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], new[] { points[1], points[15], points[7], points[0] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0].Darken(0.1f), new[] { points[15], points[4], points[5], points[7] });
            
            using (Pen pen = new Pen(Colors.Crimson.WithA(0.5f), diagram.Thickness))
            {
                pen.SetDash(2, 2);
                diagram.Graphics.DrawLine(pen, points[14], points[6]);
            }
            
            using (Pen pen = new Pen(diagram.EdgeFill[0].WithA(0.5f), diagram.Thickness))
            {
                pen.SetDash(2, 2);
                diagram.Graphics.DrawLine(pen, points[0], points[8]);
                diagram.Graphics.DrawLine(pen, points[9], points[10]);
                diagram.Graphics.DrawLine(pen, points[12], points[5]);
            }
            
            diagram.DrawEdge(new LineF(points[0], points[1]), diagram.EdgeFill[0], "a");
            diagram.DrawEdge(new LineF(points[7], points[15]), diagram.EdgeFill[0], "b");
            diagram.DrawEdge(new LineF(points[9], points[2]), Colors.Crimson, "c");
            diagram.DrawEdge(new LineF(points[6], points[13]), Colors.Crimson, "d");
            diagram.DrawEdge(new LineF(points[11], points[3]), diagram.EdgeFill[0], "e");
            diagram.DrawEdge(new LineF(points[5], points[4]), diagram.EdgeFill[0], "f");
            diagram.DrawEdge(new LineF(points[1], points[2]), diagram.EdgeFill[0], "g");
            diagram.DrawEdge(new LineF(points[2], points[3]), diagram.EdgeFill[0], "h");
            diagram.DrawEdge(new LineF(points[3], points[4]), diagram.EdgeFill[0], "i");
            diagram.DrawEdge(new LineF(points[13], points[4]), diagram.EdgeFill[0], "j");
            diagram.DrawEdge(new LineF(points[15], points[13]), diagram.EdgeFill[0], "k");
            diagram.DrawEdge(new LineF(points[1], points[15]), diagram.EdgeFill[0], "m");
            diagram.DrawEdge(new LineF(points[8], points[9]), diagram.EdgeFill[0], "n");
            diagram.DrawEdge(new LineF(points[10], points[11]), diagram.EdgeFill[0], "o");
            diagram.DrawEdge(new LineF(points[11], points[12]), diagram.EdgeFill[0], "p");
            diagram.DrawEdge(new LineF(points[5], points[6]), diagram.EdgeFill[0], "q");
            diagram.DrawEdge(new LineF(points[6], points[7]), diagram.EdgeFill[0], "r");
            diagram.DrawEdge(new LineF(points[7], points[0]), diagram.EdgeFill[0], "s");
            diagram.DrawEdge(new LineF(points[2], points[13]), diagram.EdgeFill[0], "t");
            diagram.DrawEdge(new LineF(points[9], points[14]), diagram.EdgeFill[0], "u");
            
            diagram.DrawVertexMarker(points[0], diagram.VertexFill[0], diagram.VertexText[0], "0");
            diagram.DrawVertexMarker(points[7], diagram.VertexFill[0], diagram.VertexText[0], "1");
            diagram.DrawVertexMarker(points[9], Colors.Crimson, Colors.Pink, "2");
            diagram.DrawVertexMarker(points[6], Colors.Crimson, Colors.Pink, "3");
            diagram.DrawVertexMarker(points[11], diagram.VertexFill[0], diagram.VertexText[0], "4");
            diagram.DrawVertexMarker(points[5], diagram.VertexFill[0], diagram.VertexText[0], "5");
            diagram.DrawVertexMarker(points[1], diagram.VertexFill[0], diagram.VertexText[0], "6");
            diagram.DrawVertexMarker(points[15], diagram.VertexFill[0], diagram.VertexText[0], "7");
            diagram.DrawVertexMarker(points[2], Colors.Crimson, Colors.Pink, "8");
            diagram.DrawVertexMarker(points[13], Colors.Crimson, Colors.Pink, "9");
            diagram.DrawVertexMarker(points[3], diagram.VertexFill[0], diagram.VertexText[0], "10");
            diagram.DrawVertexMarker(points[4], diagram.VertexFill[0], diagram.VertexText[0], "11");
        }
        
        /// <summary>
        /// Twenty-one points outline shape B. Three quadrilaterals are filled darker and three at
        /// the normal face colour. Three more quadrilaterals are combined into one path as separate
        /// closed figures and filled lighter in a single call. The outlines are drawn last with
        /// round joins and caps, and there are no labels.
        /// </summary>
        private static void DrawBTopology(TopologyDiagram diagram)
        {
            PointF[] points =
            {
                diagram.Position(9.596f, 8.076f), // 0
                diagram.Position(9.596f, 6.076f), // 1
                diagram.Position(15.958f, 0.775f), // 2
                diagram.Position(19.404f, 1.924f), // 3 
                diagram.Position(19.404f, 3.924f), // 4
                diagram.Position(13.042f, 9.225f), // 5 
                diagram.Position(13.042f, 7.225f), // 6
                diagram.Position(10f, 6f), // 7 
                diagram.Position(12.923f, 3.564f), // 8
                diagram.Position(15.923f, 4.564f),
                diagram.Position(13f, 7f),
                diagram.Position(11.714f, 6.571f), // 11 
                diagram.Position(12.923f, 5.564f), // 12
                diagram.Position(14.209f, 5.993f),
                diagram.Position(13.077f, 3.436f),
                diagram.Position(16f, 1f), // 15 
                diagram.Position(19f, 2f),
                diagram.Position(16.077f, 4.436f),
                diagram.Position(14.791f, 4.007f), // 18 
                diagram.Position(16f, 3f), // 19 
                diagram.Position(17.286f, 3.429f)
            };

            diagram.Graphics.FillPolygon(diagram.FaceFill[0].Darken(0.1f), new[] { points[7], points[8], points[12], points[11] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0].Darken(0.1f), new[] { points[14], points[15], points[19], points[18] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0].Darken(0.1f), new[] { points[5], points[6], points[3], points[4] });
            
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], new[] { points[0], points[1], points[6], points[5] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], new[] { points[8], points[9], points[13], points[12] });
            diagram.Graphics.FillPolygon(diagram.FaceFill[0], new[] { points[15], points[16], points[20], points[19] });
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddLines(points[1], points[2], points[3], points[6]);
                path.CloseFigure();

                path.AddLines(points[7], points[8], points[9], points[10]);
                path.CloseFigure();
                
                path.AddLines(points[14], points[15], points[16], points[17]);
                path.CloseFigure();
                
                diagram.Graphics.FillPath(diagram.FaceFill[0].Lighten(0.5f), path);
            }

            using (Pen pen = new Pen(diagram.EdgeFill[0], diagram.Thickness) { LineJoin = PenLineJoin.Round, LineCap = PenLineCap.Round })
            {
                diagram.Graphics.DrawLines(pen, points[0], points[1], points[2], points[3], points[4], points[5], points[0]);
                diagram.Graphics.DrawLines(pen, points[11], points[12], points[13]);
                diagram.Graphics.DrawLines(pen, points[18], points[19], points[20]);
                diagram.Graphics.DrawLines(pen, points[7], points[10], points[9]);
                diagram.Graphics.DrawLines(pen, points[14], points[17], points[16]);
            }
        }

        /// <summary>
        /// Face 1 is removed and edge 3 hidden. Face 0's fill is extended over a path that reaches
        /// a loose end point at (14, 1), plus the area of arc edge 6 as a second closed figure. The
        /// loose end gets a crimson marker numbered 3, ringed by a dashed circle centred at (14.5,
        /// 1.5) with a radius of 1.2 times the distance from that centre to the end point.
        /// </summary>
        [PainterAttribute]
        private static void TopologicalOpenLoopFault(string path)
        {
            TopologyDiagram diagram = new TopologyDiagram(100);

            PointF end = diagram.Position(14, 1);

            diagram.FaceFill[1] = Colors.Transparent;

            diagram.EdgeFill[3] = Colors.Transparent;
            diagram.EdgeText[3] = Colors.Transparent;
            
            diagram.DrawFaces();
            using (GraphicsPath path0 = new GraphicsPath())
            {
                path0.AddLines(diagram.Vertex(1), end, diagram.Vertex(3), diagram.Vertex(4), diagram.Vertex(2));
                path0.CloseFigure();
                
                path0.AddArc(diagram.ArcEdge(6));
                path0.CloseFigure();
                
                // Both closed figures belong to one path and are filled together in a single call.
                diagram.Graphics.FillPath(diagram.FaceFill[0], path0);
            }
            
            diagram.DrawEdges();
            diagram.DrawEdge(new LineF(diagram.Vertex(1), end), diagram.EdgeFill[0], "d");

            diagram.VertexFill[3] = Colors.Crimson;
            diagram.VertexText[3] = Colors.Pink;
            diagram.DrawVertices();
            diagram.DrawVertexMarker(end, Colors.Crimson, Colors.Pink, "3");

            using (Pen pen = new Pen(Colors.Crimson, diagram.Thickness))
            {
                pen.SetDash(2,2);
                pen.LineCap = PenLineCap.Round;
                PointF s = diagram.Position(14.5f, 1.5f);
                diagram.Graphics.DrawCircle(pen, new CircleF(s, s.Distance(end) * 1.2f));
            }

            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }

        /// <summary>
        /// Rows of pointers trace two loops: a counterclockwise run in the edge colour and a
        /// clockwise run in crimson. Each tuple is (x, y, angle in degrees, opacity) in diagram
        /// units, and the opacity ramps at the ends of each run so it fades in and out. The pointer
        /// size is 10 × thickness, and the offset is −0.55 times that size.
        /// </summary>
        [PainterAttribute]
        private static void TopologicalLoopOrientationFault(string path)
        {
            TopologyDiagram diagram = new TopologyDiagram(100);

            // Edge labels are hidden so the pointers are the only marks along the edges.
            diagram.EdgeText.SetAll(Colors.Transparent);

            diagram.FaceFill[2] = Colors.Pink;
            diagram.FaceText[2] = Colors.Crimson;
            
            diagram.DrawFaces();
            diagram.DrawEdges();
            diagram.DrawVertices();

            float r = diagram.Thickness * 10;
            float offset = -r * 0.55f;

            var counterClockwise = new[]
            {
                ( 12f, 2.25f,   0, 0.20f),
                (12.5f, 2.25f,  0, 0.40f),
                ( 13f, 2.25f,   0, 0.60f),
                (13.5f, 2.25f,  0, 0.80f),
                ( 14f, 2.25f,   0, 1.00f),
                (14.5f, 2.5f,  45, 1.00f),
                (14.75f, 3f,   90, 1.00f),
                (14.75f, 3.5f, 90, 1.00f),
                (14.75f, 4f,   90, 1.00f),
                (14.75f, 4.5f, 90, 1.00f),
                (14.75f, 5f,   90, 1.00f),
                (14.75f, 5.5f, 90, 1.00f),
                (14.75f, 6f,   90, 1.00f),
                (14.75f, 6.5f, 90, 1.00f),
                (14.75f, 7f,   90, 1.00f),
                (14.5f, 7.5f, 135, 1.00f),
                ( 14f, 7.75f, 180, 1.00f),
                (13.5f, 7.75f, 180, 0.8f),
                ( 13f, 7.75f, 180, 0.6f),
                (12.5f, 7.75f, 180, 0.4f),
                ( 12f, 7.75f, 180, 0.2f)
            };
            
            for (int i = 0; i < counterClockwise.Length; i++)
            {
                Color colour = diagram.EdgeFill[0].WithA(counterClockwise[i].Item4);
                PointF point = diagram.Position(counterClockwise[i].Item1, counterClockwise[i].Item2);
                diagram.Graphics.DrawPointer(colour, point, r, counterClockwise[i].Item3, offset);
            }

            var clockwise = new[]
            {
                (16.924f, 3.035f,   225, 0.2f),
                (16.511f, 2.702f,   215, 0.5f),
                (16.058f, 2.462f,   205, 0.7f),
                (15.5f,  2.5f,      135, 1f),
                (15.25f, 3f,         90, 1f),
                (15.25f, 3.5f,       90, 1f),
                (15.25f, 4f,         90, 1f),
                (15.25f, 4.5f,       90, 1f),
                (15.25f, 5f,         90, 1f),
                (15.25f, 5.5f,       90, 1f),
                (15.25f, 6f,         90, 1f),
                (15.25f, 6.5f,       90, 1f),
                (15.25f, 7f,         90, 1f),
                (15.5f, 7.5f,        45, 1f),
                (16.058f, 7.538f,   -25, 0.7f),
                (16.511f, 7.298f,   -35, 0.5f),
                (16.924f, 6.965f,   -45, 0.2f)
            };
            
            for (int i = 0; i < clockwise.Length; i++)
            {
                Color colour = Colors.Crimson.WithA(clockwise[i].Item4);
                PointF position = diagram.Position(clockwise[i].Item1, clockwise[i].Item2);
                diagram.Graphics.DrawPointer(colour, position, r, clockwise[i].Item3, offset);
            }
            
            diagram.Graphics.Dispose();
            diagram.Bitmap.Save(path);
            diagram.Bitmap.Dispose();
        }

    }
}
