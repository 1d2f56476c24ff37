/*
 * Renders documentation images and writes them to file paths. The entry methods either take a name
 * and return false when it maps to nothing drawable, or carry a Painter attribute and just take
 * the output path. Function previews become still images. Distribution previews become a still
 * image or, for several frames, an animated PNG written through PaintInBackground. The remaining
 * methods build example pictures from bitmaps, graphics paths, colour maps and function UIs. Every
 * bitmap they create is disposed once it has been saved or copied into a larger image.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

using Eto.Forms;
using Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Imaging;
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Doc;

using Rhino.Geometry;

using Types = Grasshopper2.Types;
using FunctionArguments = System.ArraySegment<Grasshopper2.Eto.Forms.DomainF>;
using CancellationToken = System.Threading.CancellationToken;
using Grasshopper2.Types.Random;
using System.Threading;

namespace Grasshopper2.Documentation
{
internal static partial class Painter
{
  /// <summary>
  /// These static fields are declared non-nullable but set to null with the null-forgiving
  /// operator, so reading one before it is assigned yields null.
  /// </summary>
  internal static Skin PreviewSkin = null!;
  internal static Func<int, int, float, Action<Graphics>, Bitmap> PreviewRasterizer = null!;

  private const int ExamplePadding    = 10;
  /// <summary>
  /// Used as the chequer cell size in pixels and as the size unit for the blurring example: 42 by
  /// 12 cells gives an 840 by 240 map.
  /// </summary>
  private const int ExampleBottom     = 20;

  internal static Action<string>     OverlapReport = null!;

  internal const float               SketchFigurePadding = 16f;

  /// <summary>
  /// Returns false without writing anything when the name gives no bundle or a bundle with no
  /// functions; otherwise draws at 1000 by 400 and saves to the path.
  /// </summary>
  internal static bool PaintFunctionPreview(string name, string path)
  {
    var bundle = FxBundle.CreateStandardFunction(name);
    if (bundle is null || bundle.Functions.Count == 0)
      return false;
    // The using declaration disposes the bitmap when the method returns, which is after Save.
    using var bitmap = bundle.Draw(1000, 400);
    bitmap.Save(path);
    return true;
  }
  internal static bool PaintDistributionPreview(string name, string path)
  {
    // An unknown name returns false before any frames are built.
    if (!TryResolveDistribution(name, out var distribution))
      return false;
    var (frames, delayMs) = FxBundle.CreateStandardPdfCdfAnimation(distribution);
    if (frames is null || frames.Length == 0)
      return false;
    // A single frame is saved as a plain still image; only two or more frames go through the
    // animated encoder.
    if (frames.Length == 1)
    {
      using var bitmap = frames[0].Draw(1000, 400);
      bitmap.Save(path);
      return true;
    }
    // The callback writes to the target it is given, and the result of PaintInBackground is
    // returned as the method's result.
    return PaintInBackground(path, target =>
    {
        using var enc = new ApngEncoder(target, 0);
        // Each frame is drawn at the same 1000 by 400 size, added with the same delay, and
        // disposed right after it is added.
        foreach (var f in frames)
            using (var bmp = f.Draw(1000, 400))
                enc.AddFrame(bmp, delayMs);
        // Finish comes after the last AddFrame and before the encoder is disposed at the end of
        // the lambda.
        enc.Finish();
    });

  }

  /// <summary>
  /// Resolves a stem-style distribution name (e.g. "chisquare", "conway-maxwell-poisson",
  /// "foldednormal", "irwin-hall") to its <see cref="DistributionType"/>.
  /// </summary>
  private static bool TryResolveDistribution(string name, out DistributionType distribution)
  {
    // Matching is case-insensitive, so "ChiSquare" resolves, but hyphens are kept as written:
    // "irwinhall" fails while "irwin-hall" matches.
    switch (name.ToLowerInvariant())
    {
      case "bernoulli":                    distribution = DistributionType.Bernoulli;     return true;
      case "beta":                         distribution = DistributionType.Beta;          return true;
      case "binomial":                     distribution = DistributionType.Binomial;      return true;
      case "cauchy":                       distribution = DistributionType.Cauchy;        return true;
      case "chi":                          distribution = DistributionType.Chi;           return true;
      case "chisquare":                    distribution = DistributionType.ChiSquare;     return true;
      case "conway-maxwell-poisson":       distribution = DistributionType.ConwayMaxwell; return true;
      case "erlang":                       distribution = DistributionType.Erlang;        return true;
      case "foldednormal":                 distribution = DistributionType.FoldedNormal;  return true;
      case "gamma":                        distribution = DistributionType.Gamma;         return true;
      case "geometric":                    distribution = DistributionType.Geometric;     return true;
      case "gompertz":                     distribution = DistributionType.Gompertz;      return true;
      case "hypergeometric":               distribution = DistributionType.HyperGeometric;return true;
      case "irwin-hall":                   distribution = DistributionType.IrwinHall;     return true;
      case "laplace":                      distribution = DistributionType.Laplace;       return true;
      case "lognormal":                    distribution = DistributionType.LogNormal;     return true;
      case "normal":                       distribution = DistributionType.Normal;        return true;
      case "pareto":                       distribution = DistributionType.Pareto;        return true;
      case "poisson":                      distribution = DistributionType.Poisson;       return true;
      case "rayleigh":                     distribution = DistributionType.Rayleigh;      return true;
      case "student":                      distribution = DistributionType.StudentT;      return true;
      case "triangular":                   distribution = DistributionType.Triangular;    return true;
      case "uniform":                      distribution = DistributionType.Uniform;       return true;
      case "upower":                       distribution = DistributionType.UPower;        return true;
      case "weibull":                      distribution = DistributionType.Weibull;       return true;
      case "wigner":                       distribution = DistributionType.Wigner;        return true;
      case "zipf":                         distribution = DistributionType.Zipf;          return true;
      // The out parameter must be assigned on every path, so a failed lookup still sets None along
      // with returning false.
      default:
        distribution = DistributionType.None;
        return false;
    }
  }


  /// <summary>
  /// The bitmap size is the frame boundary truncated to whole pixels, and the caller owns and
  /// disposes it.
  /// </summary>
  private static Bitmap FunctionInteraction(FrameF frame, params FunctionUi[] uis)
  {
    var bitmap = new Bitmap((int)frame.Boundary.Width,
                            (int)frame.Boundary.Height, PixelFormat.Format32bppRgba);
    using (var g = new Graphics(bitmap))
    {
      g.Clear(null);

      var context = Eto.Drawing.Context.CreateFromGraphics(g, Colors.Transparent);
      var grid = OrthoGrid.DefaultTight;
      // The grid maps the frame's pixel boundary onto the X and Y value ranges, so the axes and
      // lines match the functions' coordinates.
      grid.Setup(frame.Boundary, (frame.X.Min, frame.X.Max), (frame.Y.Min, frame.Y.Max));
      grid.Draw(context, GridElements.Axes | GridElements.Lines);


      var graphics = new FunctionGraphics(context, frame);
      graphics.Thickness = 6;
      // Each pass runs over all UIs before the next pass starts. Hints, graphs, flourishes and
      // grip shapes are therefore stacked in layers: for example, every grip is painted above
      // every graph.
      foreach (var ui in uis)
        ui.SetupDrawing(graphics, false);
      foreach (var ui in uis)
        ui.DrawHints(graphics);
      foreach (var ui in uis)
        ui.DrawGraph(graphics);
      foreach (var ui in uis)
        ui.DrawGripFlourishes(graphics);
      foreach (var ui in uis)
        ui.DrawGripShapes(graphics);
    }
    return bitmap;
  }
  [Painter("PolynomialFunctions")]
  private static void PolynomialFunctions(string path)
  {
    // One domain per axis; FunctionInteraction sizes the bitmap from the frame boundary and sets
    // the grid to the frame's X and Y ranges.
    var frame = new FrameF(new DomainF(0, 2000, -10, 10), new DomainF(0, 1000, -5, 5));
    var fns = new FunctionUi[4] { new ConstantFunction().Ui, new LinearFunction().Ui, new ParabolaFunction().Ui, new PolynomialFunction(1, 1, 1, 1).Ui };
    // Point arguments are set by index. The constant gets one point, the linear and parabola
    // functions get two each, and the polynomial gets five, at indices 0 to 4.
    fns[0].Arguments.FindVector(0).TryAssignValue(new Point2d(-6, 3));
    fns[0].Tint = OpenColor.Family.Pink;
    fns[1].Arguments.FindVector(0).TryAssignValue(new Point2d(0, 1));
    fns[1].Arguments.FindVector(1).TryAssignValue(new Point2d(3, 4));
    fns[1].Tint = OpenColor.Family.Violet;
    fns[2].Arguments.FindVector(0).TryAssignValue(new Point2d(-6, -2));
    fns[2].Arguments.FindVector(1).TryAssignValue(new Point2d(-2, 1));
    fns[2].Tint = OpenColor.Family.Cyan;
    fns[3].Arguments.FindVector(0).TryAssignValue(new Point2d(-2, -3));
    fns[3].Arguments.FindVector(1).TryAssignValue(new Point2d(1, -1.5));
    fns[3].Arguments.FindVector(2).TryAssignValue(new Point2d(3, -2));
    fns[3].Arguments.FindVector(3).TryAssignValue(new Point2d(5, 0));
    fns[3].Arguments.FindVector(4).TryAssignValue(new Point2d(8, 0));
    fns[3].Tint = OpenColor.Family.Yellow;
    // OnArgumentsChanged runs only after all of a function's points are assigned, so the
    // notification sees the final values.
    foreach (var ui in fns)
    {
      ui.GripsOn  = true;
      ui.Rank     = Rank.Important;
      ui.Selected = false;
      ui.Arguments.OnArgumentsChanged();
    }
    using var bitmap = FunctionInteraction(frame, fns);
    bitmap.Save(path);
  }
  private static Function BaseFunction()
  {
    var knots = new [] {
      new Point2d( 0.0,  0.0), new Point2d(0.6,  0.4), new Point2d(1.2,  0.7), new Point2d(1.8, -0.5), new Point2d(2.0, -0.1), new Point2d(2.2, -0.5),
      new Point2d( 2.4, -0.1), new Point2d(2.6, -0.5), new Point2d(2.8, -0.1), new Point2d(3.0, -0.5), new Point2d(4.0,  0.5), new Point2d(4.2,  0.1),
      new Point2d( 4.4,  0.5), new Point2d(4.6,  0.1), new Point2d(4.8,  0.5), new Point2d(5.0,  0.1), new Point2d(5.2,  0.5), new Point2d(6.0,  0.1),
      new Point2d( 7.0,  0.8), new Point2d(8.0, -1.0), new Point2d(9.0,  0.0), new Point2d(10.0, 1.0),
    };
    return new InterpolationFunction(InterpolationAlgorithm.Cubic, knots);
  }
  [Painter("ApproximateFunctionsPrimary")]
  private static void ApproximateFunctionsPrimary(string path)
  {
  }
  [Painter("LinearVersusStandardRgbComparison")]
  private static void LinearVersusStandardRgbComparison(string path)
  {
    // Both sizes scale with _scale; at a scale of 1 the image is two 400-pixel squares with a
    // 20-pixel gap, 820 pixels wide.
    int bitmapSize = (int)(400 * _scale);
    int spaceBetween = (int)(20 * _scale);

    using var bitmap = new Bitmap(2 * bitmapSize + spaceBetween, bitmapSize, PixelFormat.Format32bppRgba);
    using (var data = bitmap.Lock())
    {
      // The gap between the two panels is cleared to transparent.
      data.ClearRectangle(new Rectangle(bitmapSize, 0, spaceBetween, bitmapSize - 1), Colors.Transparent);
      for (var j = 0; j < bitmapSize; j++)
      {
        for (var i = 0; i < bitmapSize; i++)
        {
        // Red rises from 0 at the left edge, green falls from 1 at the top row, and blue stays at
        // 0.3; for example, column 200 of 400 gives r = 0.5.
        var r = 0 + (float)i / (float)bitmapSize;
        var g = 1 - (float)j / (float)bitmapSize;
        var b = 0.3f;
        // The same sRGB triple is converted to linear values; the left panel shows those linear
        // values, and the right panel shows the unconverted ones.
        ColourConversions.RgbStandard_RgbLinear(r, g, b, out var cr, out var cg, out var cb);

        var standard = new Color(r,  g, b, 1);
        var linear   = new Color(cr, cg, cb, 1);

        data.SetPixel(i, j, linear);
        // The right panel's pixels are offset by the panel width plus the gap.
        data.SetPixel(i + bitmapSize + spaceBetween, j, standard);
        }
      }
    }

    // The labels are drawn with Graphics only after the locked pixel data has been disposed.
    using (var g = new Graphics(bitmap))
    {
      float textLeft = 10 * _scale;
      float textTop = textLeft;
      var font = StandardFonts.Sans(FontSize.Large);
      // The font is resized by the same _scale as the bitmap, so the labels keep their size
      // relative to the panels.
      font = font.Resize(font.Size * _scale);
      g.DrawText(font, Colors.DarkGreen, textLeft, textTop, @"Linear RGB");
      g.DrawText(font, Colors.DarkGreen, bitmapSize + spaceBetween + textLeft, textTop, @"sRGB");
    }
    bitmap.Save(path);
  }

  [Painter("LinearVersusStandardRgbBlurring")]
  private static void LinearVersusStandardRgbBlurring(string path)
  {
    var colourMap = ColourMap.CreateFromDelegate(ExampleBottom * 42, ExampleBottom * 12, MagentaCyanChequerShader);
    // A second copy is ungamma'd so the same blur also runs on linearised colours, for comparison
    // with blurring the encoded values.
    var colourMapUngamma = ColourMap.Ungamma(colourMap);

    // The radius map has the colour map's dimensions, so every pixel has its own blur radius.
    var radiusMap = NumberMap.CreateFromDelegate(colourMap.Width, colourMap.Height, BlurRadiusShader);

    colourMap      = colourMap.Blur(SamplerTiling.Tile, SamplerTiling.Tile, BlurProfileType.Gaussian, radiusMap);
    colourMapUngamma = colourMapUngamma.Blur(SamplerTiling.Tile, SamplerTiling.Tile, BlurProfileType.Gaussian, radiusMap);

    // The arguments work out to 20, 820, 20 and 220, which lie one 20-pixel cell in from the edges
    // of the 840 by 240 map.
    colourMap        = colourMap.SubMap(1 * ExampleBottom, (42 - 1) * ExampleBottom, ExampleBottom, (12 - 1) * ExampleBottom);
    colourMapUngamma = colourMapUngamma.SubMap(1 * ExampleBottom, (42 - 1) * ExampleBottom, ExampleBottom, (12 - 1) * ExampleBottom);

    // The linear copy is gamma-encoded again so that both strips are shown in the same encoding.
    colourMapUngamma = ColourMap.Gamma(colourMapUngamma);

    using var bitmapStandard      = colourMap.ToBitmap(PixelFormat.Format32bppRgba);
    using var bitmapStandardLinear = colourMapUngamma.ToBitmap(PixelFormat.Format32bppRgba);
    // The directly blurred map is on top and the linearly blurred one below.
    using var buffer = bitmapStandard.StackVertical(bitmapStandardLinear);
    buffer.Save(path);
  }

  private static Color MagentaCyanChequerShader(int x, int y, double u, double v)
  {
    // Integer division gives cell indices, and even rows shift their column index by one. For
    // example, pixel (25, 5) gives fx 1, bumped to 2, so it is magenta; pixel (25, 25) gives fx 1,
    // fy 1, so it is cyan.
    var fx = x / ExampleBottom;
    var fy = y / ExampleBottom;
    if (fy % 2 == 0) fx++;

    return (fx % 2 == 0) ? Colors.Magenta : Colors.Cyan;
  }

  /// <summary>
  /// The radius is 30 times SmoothStep(u), so it follows u rather than the integer pixel indices.
  /// </summary>
  private static double BlurRadiusShader(int x, int y, double u, double v) => Maths.SmoothStep(u) * 30;

  [Painter("CIE1920Experiments")]
  private static void CIE1920Experiments(string path)
  {
    var font = StandardFonts.Sans(FontSize.Large, FontStyle.Bold);

    using var positive = CIE1920ExperimentPositive(font);
    using var negative = CIE1920ExperimentNegative(font);
    // The two 800 by 600 panels are joined side by side, positive on the left.
    using var bitmap   = positive.StackHorizontal(negative);

    bitmap.Save(path);
  }

  private static Bitmap CIE1920ExperimentPositive(Font font)
  {
    var red   = Colors.Crimson;
    var green = Colors.SeaGreen;
    var blue  = Colors.RoyalBlue;

    // Mixed colours are made by adding the ungamma'd primaries and gamma-encoding the sum.
    var yellow = red.Ungamma(2.2f).Add(green.Ungamma()).Gamma(2.2f);
    var cyan   = green.Ungamma().Add(blue.Ungamma()).Gamma();
    var white  = red.Ungamma().Add(green.Ungamma().Add(blue.Ungamma())).Gamma(2.2f);

    var iconRed   = StandardIcons.LightBulb(Colors.White, red);
    var iconGreen = StandardIcons.LightBulb(Colors.White, green);
    var iconBlue  = StandardIcons.LightBulb(Colors.White, blue);
    iconRed.SetState(1);
    iconGreen.SetState(1);
    iconBlue.SetState(1);
    var iconSize  = new SizeF(40, 40);

    var bitmap = new Bitmap(800, 600, PixelFormat.Format32bppRgba);
    using (var graphics = new Graphics(bitmap))
    {
      graphics.Clear(Colors.DimGray);

      // The scale is set before the translation, so the region coordinates below are in a doubled
      // space that is moved up by 75 units.
      graphics.ScaleTransform(2);
      graphics.TranslateTransform(0, -75);

      // The primaries are drawn at 0.8 alpha, and the overlap polygons after them cover the areas
      // where the primaries meet.
      graphics.FillPath(red.WithA(0.8f), RgbRegion1());
      graphics.FillPath(green.WithA(0.8f), RgbRegion2());
      graphics.FillPath(blue.WithA(0.8f), RgbRegion3());

      graphics.FillPolygon(yellow.WithA(0.8f), RgbRegion12());
      graphics.FillPolygon(cyan.WithA(0.8f), RgbRegion23());
      graphics.FillPolygon(white.WithA(0.8f), RgbRegion123());

      // The blend and target regions are drawn opaque, so they hide anything beneath them.
      graphics.FillPolygon(white, RegionBlend());
      graphics.FillPolygon(white, RegionTarget());

      using (var pen = new Pen(Colors.Black, 2))
      {
        PointF[] points;

        points = RegionPlane();
        graphics.DrawPolygon(pen, points);

        // The dash is set after the outline is drawn, so only the middle line is dashed.
        pen.SetDash(2, 2);
        // The line joins the midpoints of edges 0–3 and 1–2, so RegionPlane must return at least
        // four points.
        graphics.DrawLine(pen, 0.5f * points[0] + 0.5f * points[3], 0.5f * points[1] + 0.5f * points[2]);
      }

      graphics.DrawCenteredText(new PointF(150, 330), font, Colors.Black, "Sample");
      graphics.DrawCenteredText(new PointF(250, 330), font, Colors.Black, "R+G+B");


      // The icon context wraps the same Graphics, so the icons are drawn under the same scale and
      // translation.
      var context = Eto.Drawing.Context.CreateFromGraphics(graphics, Colors.DimGray);
      #pragma warning disable CA1416
      iconRed.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(220, 130), iconSize), Colors.White));
      iconGreen.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(290, 120), iconSize), Colors.White));
      iconBlue.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(360, 140), iconSize), Colors.White));
      #pragma warning restore CA1416
    }
    return bitmap;
  }

  private static Bitmap CIE1920ExperimentNegative(Font font)
  {
    var red   = Colors.Crimson;
    var green = Colors.MediumSeaGreen;
    var blue  = Colors.RoyalBlue;

    var constraint = Color.FromArgb(55, 196, 207, 255);

    var iconRed   = StandardIcons.LightBulb(Colors.White, red);
    var iconGreen = StandardIcons.LightBulb(Colors.White, green);
    var iconBlue  = StandardIcons.LightBulb(Colors.White, blue);
    iconRed.SetState(1);
    iconGreen.SetState(1);
    iconBlue.SetState(1);
    var iconSize  = new SizeF(40, 40);

    var bitmap = new Bitmap(800, 600, PixelFormat.Format32bppRgba);
    using (var graphics = new Graphics(bitmap))
    {
      graphics.Clear(Colors.DimGray);

      graphics.ScaleTransform(2);
      graphics.TranslateTransform(0, -75);

      // Unlike the positive panel, red gets its own alternative region at 0.2 alpha, and the 1–2
      // overlap is filled green.
      graphics.FillPath(red.WithA(0.2f), RgbRegion1Alternative());
      graphics.FillPath(green.WithA(0.8f), RgbRegion2());
      graphics.FillPolygon(green.WithA(0.8f), RgbRegion12());
      graphics.FillPath(blue.WithA(0.8f), RgbRegion3());

      graphics.FillPolygon(constraint.WithA(0.8f), RgbRegion23());
      graphics.FillPolygon(constraint.WithA(0.8f), RgbRegion123());

      graphics.FillPolygon(constraint, RegionBlend());

      var path = new GraphicsPath();
      path.AddLines(RegionTarget());
      // The target region is filled with a line motif that uses cyan and the colour halfway from
      // crimson to cyan, instead of a solid fill.
      graphics.FillMotif(path, new Motif(MotifFlavour.Lines, 0.5f, Colors.Cyan, red.MoveTo(Colors.Cyan, 0.5f)));

      using (var pen = new Pen(Colors.Black, 2))
      {
        PointF[] points;

        points = RegionPlane();
        graphics.DrawPolygon(pen, points);

        pen.SetDash(2, 2);
        graphics.DrawLine(pen, 0.5f * points[0] + 0.5f * points[3], 0.5f * points[1] + 0.5f * points[2]);
      }

      graphics.DrawCenteredText(new PointF(150, 330), font, Colors.Black, "Sample-R");
      graphics.DrawCenteredText(new PointF(250, 330), font, Colors.Black, "G+B");

      var context = Eto.Drawing.Context.CreateFromGraphics(graphics, Colors.DimGray);
      #pragma warning disable CA1416
      // The red bulb sits at (130, 130), above the alternative red region; the green and blue
      // bulbs keep their positions from the positive panel.
      iconRed.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(130, 130), iconSize), Colors.White));
      iconGreen.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(290, 120), iconSize), Colors.White));
      iconBlue.Draw(new IconContext(context, RectangleF.FromCenter(new PointF(360, 140), iconSize), Colors.White));
      #pragma warning restore CA1416
    }
    return bitmap;
  }

  private static GraphicsPath RgbRegion1()
  {
    var path = new GraphicsPath();
    // The lines start at (246, 116) and end at (190, 132), and the arc runs from the last of these
    // back to the first. CloseFigure then only has to seal a joint that already meets.
    path.AddLines(new[]  { new PointF(246, 116), new PointF(254, 130), new PointF(200, 280), new PointF(190, 132), });
    path.AddArc(ArcF.CreateThreePoint(new PointF(190, 132), new PointF(220, 100), new PointF(246, 116)));
    path.CloseFigure();
    return path;
  }

  private static GraphicsPath RgbRegion1Alternative()
  {
    var path = new GraphicsPath();
    // This follows the same scheme as RgbRegion1: the arc runs from the last line point (102, 120)
    // back to the first (159, 122).
    path.AddLines(new[]  { new PointF(159, 122), new PointF( 200, 280), new PointF(100, 280), new PointF(20, 360), new PointF(102, 120), });
    path.AddArc(ArcF.CreateThreePoint(new PointF(102, 120), new PointF(130, 100), new PointF(159, 122)));
    path.CloseFigure();
    return path;
  }
}
}
