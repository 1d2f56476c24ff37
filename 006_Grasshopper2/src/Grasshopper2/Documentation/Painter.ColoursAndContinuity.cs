/*
 * Generates documentation images about colour models and curve continuity, each through a static
 * method tagged with a Painter attribute that receives an output file path, draws into an Eto
 * bitmap and saves it there. The colour images come from colour-model icons laid in a row,
 * per-pixel hue gradients, a blurred halftone shader, an OpenColor swatch grid, and colour picker
 * controls rendered through the shared DrawColourPicker helper. The continuity images share
 * ContinuityBitmap, which draws fixed segments A and B plus an optional connecting segment C
 * through DrawCurve and DrawLabel; each caller then crops away the transparent margin before
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.ColourPicker.Models;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Color = Eto.Drawing.Color;
using FontStyle = Eto.Drawing.FontStyle;

namespace Grasshopper2.Documentation;
internal static partial class Painter
{
    /// <summary>
    /// Builds a closed outline from five straight vertices, then an arc from (262,110) through
    /// (290,90) to (319,113); the arc starts at the last line point and ends at the first, so the
    /// outline has no gap before CloseFigure.
    /// </summary>
    static GraphicsPath RgbRegion2()
    {
        GraphicsPath path = new GraphicsPath();
        path.AddLines(
          [
            new PointF(319, 113),
            new PointF(325, 135),
            new PointF(283, 183),
            new PointF(254, 130),
            new PointF(262, 110),
          ]);
        path.AddArc(ArcF.CreateThreePoint(new PointF(262, 110), new PointF(290, 90), new PointF(319, 113)));
        path.CloseFigure();
        return path;
    }
    /// <summary>
    /// Same construction as RgbRegion2, with four line vertices and an arc from (337,120) through
    /// (360,110) back to the first vertex (390,141).
    /// </summary>
    static GraphicsPath RgbRegion3()
    {
        GraphicsPath path = new GraphicsPath();
        path.AddLines(
          [
            new PointF(390, 141),
            new PointF(380, 360),
            new PointF(325, 135),
            new PointF(337, 120),
          ]);
        path.AddArc(ArcF.CreateThreePoint(new PointF(337, 120), new PointF(360, 110), new PointF(390, 141)));
        path.CloseFigure();
        return path;
    }
    /// <summary>
    /// These triangles reuse vertices of the rounded regions so the shapes tile: the edge
    /// (254,130)-(283,183) is shared with RgbRegion2, and the edge (325,135)-(380,360) is shared
    /// between RgbRegion23 and RgbRegion3.
    /// </summary>
    static PointF[] RgbRegion12() => [
      new PointF(254, 130),
        new PointF(283, 183),
        new PointF(200, 280),
        ];
    static PointF[] RgbRegion23() =>
      [
          new PointF(325, 135),
          new PointF(380, 360),
          new PointF(283, 183),
      ];
    static PointF[] RgbRegion123() =>
      [
          new PointF(283, 183),
          new PointF(380, 360),
          new PointF(300, 280),
          new PointF(200, 280),
      ];
    /// <summary>
    /// RegionTarget and RegionBlend are two quadrilaterals that meet along x = 200 between y = 280
    /// and 360; their union is exactly the outline returned by RegionPlane.
    /// </summary>
    static PointF[] RegionTarget() =>
      [
          new PointF(200, 280),
          new PointF(200, 360),
          new PointF(20, 360),
          new PointF(100, 280),
      ];
    static PointF[] RegionBlend() =>
      [
          new PointF(200, 280),
          new PointF(300, 280),
          new PointF(380, 360),
          new PointF(200, 360)
      ];
    static PointF[] RegionPlane() =>
      [
        new PointF(300, 280),
          new PointF(380, 360),
          new PointF(20, 360),
          new PointF(100, 280)
      ];

    /// <summary>
    /// Nine icons are drawn into 200-pixel cells, so the 1800-pixel width holds 9 × 200 with no
    /// room left over.
    /// </summary>
    [Painter("GrasshopperColourModels")]
    static void GrasshopperColourModels(string path)
    {
        using (Bitmap bitmap = new Bitmap(1800, 200, PixelFormat.Format32bppRgba))
        {
            using (Graphics graphics = new Graphics(bitmap))
            {
                graphics.Clear();
                // The first cell is 200 × 200 with its sides adjusted by -ExamplePadding, which
                // keeps each icon clear of its neighbours.
                RectangleF location = new RectangleF(0, 0, 200, 200).AdjustSides(-ExamplePadding);
                IconContext context = new IconContext(Context.CreateFromGraphics(graphics, Colors.Transparent), location, SystemColors.Control);
                AbstractIcon.FromName("RgbColourModel").Draw(context);
                // Each Modify shifts the frame 200 pixels to the right, so the call order sets the
                // left-to-right order of the icons.
                context = context.Modify(context.Frame.Move(200, 0));
                AbstractIcon.FromName("RgbLinearColourModel").Draw(context);
                context = context.Modify(context.Frame.Move(200, 0));
                AbstractIcon.FromName("CmyColourModel").Draw(context);
                context = context.Modify(context.Frame.Move(200, 0));
                AbstractIcon.FromName("HsvColourModel").Draw(context);
                context = context.Modify(context.Frame.Move(200, 0));
                AbstractIcon.FromName("HslColourModel").Draw(context);
                context = context.Modify(context.Frame.Move(200, 0));
                AbstractIcon.FromName("HspColourModel").Draw(context);
                context = context.Modify(context.Frame.Move(200, 0));
                AbstractIcon.FromName("XyzColourModel").Draw(context);
                context = context.Modify(context.Frame.Move(200, 0));
                AbstractIcon.FromName("LabColourModel").Draw(context);
                context = context.Modify(context.Frame.Move(200, 0));
                AbstractIcon.FromName("YxyColourModel").Draw(context);
            }
            // The save happens after the Graphics is disposed, so all drawing has been applied to
            // the bitmap first.
            bitmap.Save(path);
        }
    }

    [Painter("sRgbGamut")]
    static void sRgbGamut(string path)
    {
        //does nothing
    }

    [Painter("CmykAbsorption")]
    static void CmykAbsorption(string path)
    {
        // The model's ShaderDelegate computes every pixel of a 1000 × 500 colour map, which is
        // then converted to a bitmap.
        CmyHalftone model = new CmyHalftone(30, -10, 25, 55) { MagentaNorm = 0.2f };
        Bitmap bitmap = ColourMap.CreateFromDelegate(1000, 500, model.ShaderDelegate).ToBitmap();
        using (BitmapData data = bitmap.Lock())
        {
            // The blur runs on locked pixel data; the bitmap is disposed by hand after saving
            // instead of through a using block.
            data.Blur(Imaging.Shaders.BlurProfileType.Gaussian, 2, 2, 1);
        }
        bitmap.Save(path);
        bitmap.Dispose();
    }

    [Painter("HueSlices")]
    static void HueSlices(string path)
    {
        // Both sizes follow _scale, and the bitmap is two bands tall: HSL in the top band and HSP
        // in the lower band.
        int height = (int)(80 * _scale);
        int width = (int)(400 * _scale);
        using (Bitmap bitmap = new Bitmap(width, 2 * height, PixelFormat.Format32bppRgba))
        {
            using (BitmapData data = bitmap.Lock())
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        // apply some power function to make the change less linear in looks
                        double fv = 1 - (double)(y) / height;
                        fv = 0.3 * fv + 0.7 * Maths.SmoothStepInverse(fv);
                        float v = (float)fv;

                        // draw hsl colour
                        float h = 360f * x / width;
                        float r, g, b;
                        ColourConversions.Hsl_Rgb(h, 0.8f, v, out r, out g, out b);
                        Color c = new Color(r, g, b, 1f);
                        data.SetPixel(x, y, c);

                        // draw hsp colour
                        ColourConversions.Hsp_Rgb(h, 0.8f, 1f - v, out r, out g, out b);
                        c = new Color(r, g, b, 1f);
                        // Shifting by height puts the HSP pixel in the lower band at the same
                        // column.
                        data.SetPixel(x, y + height, c);
                    }
                }
            }
            using (Graphics graphics = new Graphics(bitmap))
            {
                // fudge is a scaled margin: the "HSL" label sits near the top-left, and the "H*SP"
                // label sits 4 × fudge above the bottom edge.
                float fudge = 5 * _scale;
                Font font = StandardFonts.Sans(FontSize.Normal);
                font = font.Resize(font.Size * _scale);
                graphics.DrawText(font, Colors.DimGray, fudge, fudge, "HSL");
                graphics.DrawText(font, Colors.DimGray, fudge, 2 * height - 4 * fudge, "H*SP");
                // A dashed grey line at y = height marks the border between the two bands.
                using (Pen p = new Pen(Colors.Gray, 2))
                {
                    p.SetDash([2, 2]);
                    graphics.DrawLine(p, 0, height, width, height);
                }
            }
            bitmap.Save(path);
        }
    }

    [Painter("CmyColourPicker")]
    static void CmyColourPicker(string path)
    {
        // DrawColourPicker returns a new bitmap that the caller owns, so the using block disposes
        // it after saving.
        using (Bitmap bitmap = DrawColourPicker(Colors.RosyBrown, Space.Cmy))
        {
            bitmap.Save(path);
        }
    }

    [Painter("RgbColourPicker")]
    static void RgbColourPicker(string path)
    {
        using (Bitmap bitmap = DrawColourPicker(Colors.SeaGreen, Space.Rgb))
        {
            bitmap.Save(path);
        }
    }

    [Painter("CieYxyColourPicker")]
    static void CieYxyColourPicker(string path)
    {
        using (Bitmap bitmap = DrawColourPicker(Colors.HotPink, Space.Yxy))
        {
            bitmap.Save(path);
        }
    }

    [Painter("CieLabColourPicker")]
    static void CieLabColourPicker(string path)
    {
        using (Bitmap bitmap = DrawColourPicker(Colors.Orange, Space.Lab))
        {
            bitmap.Save(path);
        }
    }

    [Painter("HueColourPickers")]
    static void HueColourPickers(string path)
    {
        // Both picker bitmaps are disposed by hand after they have been composed.
        Bitmap hsv = DrawColourPicker(Colors.MediumVioletRed, Space.Hsv);
        Bitmap hsp = DrawColourPicker(Colors.PaleGreen, Space.Hsp);

        // The two pickers sit side by side with an ExampleBottom gap between them, and the height
        // fits the taller one; the 24-bit canvas is cleared to white so the gap is visible.
        int width = hsv.Width + hsp.Width + ExampleBottom;
        int height = Math.Max(hsv.Height, hsp.Height);
        using (Bitmap composition = new Bitmap(width, height, PixelFormat.Format24bppRgb))
        {
            using (Graphics graphics = new Graphics(composition))
            {
                graphics.Clear(Colors.White);
                graphics.DrawImage(hsv, 0, 0);
                graphics.DrawImage(hsp, 0 + hsv.Width + ExampleBottom, 0);
            }
            composition.Save(path);
        }

        hsv.Dispose();
        hsp.Dispose();
    }

    /// <summary>
    /// Builds a picker with channel sliders, model buttons, model name and colour code, starting
    /// from the given colour and space, and renders it at double scale inside a one-pixel black
    /// frame.
    /// </summary>
    private static Bitmap DrawColourPicker(Color colour, Space space)
    {
        // example colour picker
        ColourPicker colourPicker = new ColourPicker(
          PickerLayout.ChannelSliders
            | PickerLayout.ModelButtons
            | PickerLayout.ModelName
            | PickerLayout.ColourCode,
            Colour.FromEto(colour),
            space,
            ColourPicker.MostRecentPalette,
            false);
        colourPicker.Format = ColourPickerFormat.ModelCoordinates;
        // Width and Height are read only after this layout call.
        colourPicker.PerformLayout(new PointF(1, 1)); // lay out the controls etc.
        // The bitmap is twice the picker size plus 4 pixels; a 200 × 150 picker gives 404 × 304.
        int width = 2 * colourPicker.Width + 4;
        int height = 2 * colourPicker.Height + 4;

        Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
        using (Graphics graphics = new Graphics(bitmap))
        {
            graphics.Clear(SystemColors.Control);
            // The 2× transform is saved and restored so that the border below is drawn in unscaled
            // bitmap pixels.
            using (graphics.SaveTransformState())
            {
                graphics.ScaleTransform(2);
                colourPicker.Draw(Context.CreateFromGraphics(graphics, SystemColors.Control), PointF.Empty);
            }
            // Subtracting 1 from the width and height keeps the outline on the last pixel row and
            // column instead of just outside them.
            graphics.DrawRectangle(Colors.Black, 0, 0, bitmap.Width - 1, bitmap.Height - 1);
        }

        return bitmap;
    }

    [Painter("OpenColorTable")]
    static void OpenColorTable(string path)
    {
        // 12 family rows by 10 shade columns in 100 × 50 cells fill the 1000 × 600 bitmap exactly.
        Bitmap bitmap = new Bitmap(1000, 600, PixelFormat.Format32bppRgba);
        OpenColor.Family[] familyOrder =
        [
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
            OpenColor.Family.Lime,
        ];
        using (Graphics graphics = new Graphics(bitmap))
        {
            graphics.Clear();
            // The loop bounds of 12 and 10 match the length of familyOrder and the bitmap size, so
            // a family added to the array also needs a larger bitmap and a new bound.
            for (int family = 0; family < 12; family++)
            {
                OpenColor.Family familyName = familyOrder[family];
                for (int shade = 0; shade < 10; shade++)
                {
                    Color colour = OpenColor.Create(familyName, shade);
                    // Column position comes from the shade and row position from the family; shade
                    // 3 of the third family starts at (300, 100).
                    Rectangle rectangle = new Rectangle(shade * 100, family * 50, 100, 50);
                    // Each cell is adjusted by -1 on every side, which separates neighbouring
                    // swatches.
                    rectangle = rectangle.AdjustSides(-1);
                    using (GraphicsPath shape = rectangle.ToRoundedRectangle(1))
                    {
                        graphics.FillPath(colour, shape);
                    }
                    // The shade index is written in a contrasting colour derived from the swatch,
                    // so it stays readable on both light and dark shades.
                    graphics.DrawCenteredText(rectangle.Center, StandardFonts.Sans(FontSize.Large, FontStyle.Bold), colour.Contrast(0.2f), shade.ToString());
                }
            }
        }
        bitmap.Save(path);
        bitmap.Dispose();
    }

    /// <summary>
    /// Every continuity image joins A's end point (500,500) to B's end point (1280,500) with its
    /// segment C.
    /// </summary>
    static Curve SegmentA() => new LineCurve(new Point2d(200, 800), new Point2d(500, 500));
    static Curve SegmentB() => new ArcCurve(new Arc(new Point3d(1540, 760, 0), Vector3d.XAxis, new Point3d(1280, 500, 0)));

    /// <summary>
    /// Curves that are linear within 0.5 are drawn as one thick line. Any other curve is sampled
    /// span by span at Degree × 50 + 1 parameters (a degree-5 span gives 251 points), and its
    /// curvature graph can be added as an option.
    /// </summary>
    static void DrawCurve(Graphics graphics, Curve curve, Color colour, bool drawCurvature)
    {
        if (curve.IsLinear(0.5))
        {
            using (Pen pen = new Pen(colour, 6))
            {
                graphics.DrawLine(pen, curve.PointAtStart.ToPointF(), curve.PointAtEnd.ToPointF());
            }
            return;
        }

        for (int i = 0; i < curve.SpanCount; i++)
        {
            List<PointF> normalPoints = new List<PointF>();
            List<PointF> curvaturePoints = new List<PointF>();
            Interval in1 = curve.SpanDomain(i);
            for (int j = 0; j <= curve.Degree * 50; j++)
            {
                double param = (double)j / (curve.Degree * 50);
                param = in1.ParameterAt(param);
                // Nudging each parameter 1e-8 toward the span centre keeps evaluations at the span
                // ends inside the current span, so each span uses its own side of the knot, where
                // curvature may jump.
                if (param < in1.Mid)
                {
                    param += 0.00000001;
                }
                else
                {
                    param -= 0.00000001;
                }
                Point3d point = curve.PointAt(param);
                // The curvature vector is scaled by -10 000 and added to the curve point,
                // producing a comb that is plotted on the side opposite to the curvature
                // direction.
                Vector3d vector = curve.CurvatureAt(param) * -10_000;
                normalPoints.Add(point.ToPointF());
                curvaturePoints.Add((point + vector).ToPointF());
            }
            if (drawCurvature)
            {
                // Reversing the comb points makes the path run out along the curve and back along
                // the comb, forming a closed band for the motif fill.
                curvaturePoints.Reverse();
                using (GraphicsPath shape = new GraphicsPath())
                {
                    shape.AddLines(normalPoints);
                    shape.AddLines(curvaturePoints);
                    shape.CloseFigure();
                    graphics.FillMotif(shape, new Motif(MotifFlavour.Lines, MotifStrength.Weak, colour));
                }
                using (Pen pen = new Pen(colour, 3))
                {
                    pen.SetDash([3, 2]);
                    graphics.DrawLines(pen, curvaturePoints.ToArray());
                }
            }
            // The curve is drawn after the fill and the comb, so it appears on top.
            using (Pen pen = new Pen(colour, 6))
            {
                graphics.DrawLines(pen, normalPoints.ToArray());
            }
        }
    }

    static void DrawLabel(Graphics graphics, PointF point, string text, Color colour)
    {
        Font font = OsFonts.Bold(18);
        // The radius is 35 % of the Length() of the measured text size, rounded up; the outer disc
        // is 4 pixels larger, which leaves a ring in the full colour around the lightened inner
        // fill.
        float radius = (float)Math.Ceiling(graphics.MeasureString(font, text).Length() * 0.35f);
        CircleF disc = new CircleF(point, radius + 4);
        CircleF halo = new CircleF(point, radius);
        graphics.FillCircle(colour, disc);
        graphics.FillCircle(colour.Lighten(0.8f), halo);
        // The text is raised 2 pixels so that it looks centred in the disc.
        graphics.DrawCenteredText(point.Move(0, -2), font, colour, text);
    }

    /// <summary>
    /// Draws A without a curvature graph, draws B with one when includeGraph is set, and draws C in
    /// pink only when segment is not null.
    /// </summary>
    private static Bitmap ContinuityBitmap(Curve segment, bool includeGraph)
    {
        Bitmap bitmap = new Bitmap(2_000, 1_000, PixelFormat.Format32bppRgba);
        using (Graphics graphics = new Graphics(bitmap))
        {
            graphics.Clear();

            // draw segment A
            using (Pen pen = new Pen(Colors.DimGray, 6))
            {
                DrawCurve(graphics, SegmentA(), Colors.DimGray, false);
                DrawLabel(graphics, new PointF(360, 640), "A", Colors.DimGray);
            }

            // draw segment B
            using (Pen pen = new Pen(Colors.DimGray, 6))
            {
                DrawCurve(graphics, SegmentB(), Colors.DimGray, includeGraph);
                DrawLabel(graphics, new PointF(1740, 340), "B", Colors.DimGray);
            }

            // draw segment C
            if (segment is not null)
            {
                DrawCurve(graphics, segment, OpenColor.Pink8, includeGraph);
                // The C label is placed halfway along the curve's length rather than at half its
                // parameter.
                Point3d midpoint = segment.PointAtNormalizedLength(0.5);
                DrawLabel(graphics, midpoint.ToPointF(), "C", OpenColor.Pink8);
            }
        }
        return bitmap;
    }

    [Painter("ContinuityDiscontinuous")]
    static void ContinuityDiscontinuous(string path)
    {
        // Passing a null segment leaves only A and B, so the gap between them shows; TrimEdges
        // crops away the empty transparent border.
        using (Bitmap bitmap = ContinuityBitmap(null, false))
        {
            using (Bitmap trimmed = bitmap.TrimEdges(Colors.Transparent))
            {
                trimmed.Save(path);
            }
        }
    }

    [Painter("ContinuityG0")]
    static void ContinuityG0(string path)
    {
        // A straight line joins the two end points; only their positions are shared, and the graph
        // is turned off.
        using (Bitmap bitmap = ContinuityBitmap(new LineCurve(new Point2d(500, 500), new Point2d(1280, 500)), false))
        {
            using (Bitmap trimmed = bitmap.TrimEdges(Colors.Transparent))
            {
                trimmed.Save(path);
            }
        }
    }

    [Painter("ContinuityG1")]
    static void ContinuityG1(string path)
    {
        PolyCurve segment = new PolyCurve();
        // The first arc starts at A's end with tangent (1,-1), the same direction in which A runs
        // from (200,800) to (500,500); the second arc begins where the first one ends.
        segment.Append(new Arc(new Point3d(500, 500, 0), new Vector3d(1, -1, 0), new Point3d(880, 578, 0)));
        segment.Append(new Arc(new Point3d(880, 578, 0), new Vector3d(32, 79, 0), new Point3d(1280, 500, 0)));
        using (Bitmap bitmap = ContinuityBitmap(segment, true))
        {
            using (Bitmap trimmed = bitmap.TrimEdges(Colors.Transparent))
            {
                trimmed.Save(path);
            }
        }
    }

    [Painter("ContinuityG2")]
    static void ContinuityG2(string path)
    {
        // A degree-5 curve with six control points forms a single span; its last three control
        // points share x = 1280 above B's end point.
        Curve segment = NurbsCurve.Create(periodic: false,
          degree: 5,
          [
            new Point3d(500, 500, 0),
              new Point3d(640, 358, 0),
              new Point3d(756, 244, 0),
              new Point3d(1374, 1280, 0),
              new Point3d(1280, 640, 0),
              new Point3d(1280, 500, 0),
          ]);
        using (Bitmap bitmap = ContinuityBitmap(segment, true))
        {
            using (Bitmap trimmed = bitmap.TrimEdges(Colors.Transparent))
            {
                trimmed.Save(path);
            }
        }
    }

    [Painter("ContinuityG3")]
    static void ContinuityG3(string path)
    {
        // The first four control points are evenly spaced on A's 45° line, and the last two share
        // x = 1280.
        Curve segment = NurbsCurve.Create(periodic: false,
          degree: 7,
          [
            new Point3d(500, 500, 0),
              new Point3d(585, 415, 0),
              new Point3d(670, 330, 0),
              new Point3d(755, 245, 0),
              new Point3d(1218, 914, 0),
              new Point3d(1460, 714, 0),
              new Point3d(1280, 700, 0),
              new Point3d(1280, 500, 0),
          ]);
        using (Bitmap bitmap = ContinuityBitmap(segment, true))
        {
            using (Bitmap trimmed = bitmap.TrimEdges(Colors.Transparent))
            {
                using (BitmapData data = trimmed.Lock())
                {
                    // The fade runs on locked data of the trimmed bitmap, before it is saved.
                    data.FadeEdges(0, 0, 0, 150);
                }
                trimmed.Save(path);
            }
        }
    }
}
