/*
 * Builds a preview image of a semblance by compositing pre-rendered per-pixel layers, which are an
 * optional surrounding context plus a shape's diffuse, shine and illumination maps, over a
 * background colour. CreateFromFolder reads fixed file names from a folder and passes them to the
 * constructor. The constructor flattens every bitmap into per-pixel float or colour arrays that
 * share one column-major layout (index = x * Height + y) and are all sized by the diffuse image.
 * DrawThumbnail then fills a colour buffer in that same order, draws the context, then the shape,
 * copies the buffer into a new bitmap, and finally calls DrawEdges on that bitmap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;

using Eto.Drawing;

using Grasshopper.Extensions;
using Grasshopper.Preview;

using Rhino.Geometry;

using Point = System.Drawing.Point;

namespace Grasshopper.UI.Preview
{
  /// <summary>
  /// Represents a visual, pre-determined thumbnail showing how geometry with a particular <see cref="Semblance"/> looks.
  /// This will typically be a shape with many visual qualities, plus shadow and other 'space objects', not related to the geometry itself.
  /// </summary>
  public class MaterialThumbnail
  {
    #region Fields

    /// <summary>
    /// Per-pixel arrays of Width * Height entries in column-major order; any of the context arrays
    /// is null when its bitmap was not supplied, and the draw methods check for that before use.
    /// </summary>
    private readonly float[] _diffuseMask;
    private readonly float[] _diffuseValue;
    private readonly float[] _shineMask;
    private readonly float[] _shineThreshold;
    private readonly float[] _contextMask;
    private readonly Color[] _contextColours;
    private readonly float[] _contextDirect;
    private readonly float[] _contextIndirect;

    /// <summary>
    /// Polylines in image coordinates; each is null when no input polyline had at least two points.
    /// </summary>
    private readonly PointF[][] _silhouetteEdges;
    private readonly PointF[][] _visibleEdges;
    private readonly PointF[][] _hiddenEdges;

    #endregion

    #region Static factory

    /// <summary>Creates a thumbnail using resources from a folder.</summary>
    /// <param name="folder">The folder containing data.</param>
    /// <returns>The new MaterialThumbnail object.</returns>
    public static MaterialThumbnail CreateFromFolder(string folder)
    {
      // Files that are merely missing do not throw; only a missing folder does, and a missing
      // Diffuse.png later surfaces as an ArgumentNullException from the constructor.
      if (!Directory.Exists(folder))
        throw new DirectoryNotFoundException();

      if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
        folder += Path.DirectorySeparatorChar;

      string diffusePath = folder + "Shine.png";
      string layerPath = folder + "Diffuse.png";
      string contextPath = folder + "Context.png";
      string contextDirectPath = folder + "ContextDirect.png";
      string contextIndirectPath = folder + "ContextIndirect.png";

      string silhouettes = folder + "SilhouetteEdges.txt";
      string visibleEdges = folder + "VisibleEdges.txt";
      string hiddenEdges = folder + "HiddenEdges.txt";

      var diffuse = FileToBitmap(layerPath);
      // The shine image falls back to Diffuse.png when Shine.png is missing or unreadable, so a
      // folder with only Diffuse.png still yields a valid thumbnail.
      var shine = FileToBitmap(diffusePath, layerPath);
      var context = FileToBitmap(contextPath);
      var directIllumination = FileToBitmap(contextDirectPath);
      var indirectIllumination = FileToBitmap(contextIndirectPath);
      var s = FileToEdges(silhouettes);
      var ve = FileToEdges(visibleEdges);
      var he = FileToEdges(hiddenEdges);

      return new MaterialThumbnail(diffuse, shine, context, directIllumination, indirectIllumination, s, ve, he);
    }

    /// <summary>
    /// Tries each path in order and returns the first one that loads; missing files and load
    /// exceptions both move on to the next path, and null means none loaded.
    /// </summary>
    private static Bitmap FileToBitmap(params string[] paths)
    {
      if (paths == null || paths.Length == 0)
        throw new ArgumentNullException(nameof(paths));

      foreach (string path in paths)
      {
        try
        {
          if (!File.Exists(path))
            continue;

          return new Bitmap(path);
        }
        catch { }
      }

      return null;
    }

    /// <summary>
    /// Reads one polyline per line as space-separated "x,y" tokens, optionally wrapped in
    /// parentheses and parsed with invariant culture, e.g. "(0,0) (10,0) (10,10)". Blank lines,
    /// lines starting with '#' and single-token lines are skipped. A malformed token such as "(1,"
    /// from "(1, 2)" throws, and the outer catch turns that into null for the whole file.
    /// </summary>
    private static List<PointF[]> FileToEdges(string path)
    {
      try
      {
        if (!File.Exists(path))
          return null;

        string[] lines = File.ReadAllLines(path);
        var polylines = new List<PointF[]>();

        foreach (string line in lines)
        {
          if (string.IsNullOrWhiteSpace(line))
            continue;

          string trimmedline = line.Trim();

          if (trimmedline.StartsWith("#"))
            continue;

          string[] parts = trimmedline.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
          if (parts.Length < 2)
            continue;

          var points = new List<PointF>();

          foreach (string part in parts)
          {
            string coordinate = part.Trim();
            coordinate = coordinate.Replace("(", string.Empty);
            coordinate = coordinate.Replace(")", string.Empty);

            string[] values = coordinate.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (values.Length != 2)
              throw new InvalidDataException(coordinate + " is not a valid coordinate.");

            if (!float.TryParse(values[0], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out float x) ||
              !float.TryParse(values[1], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out float y))
            {
              throw new InvalidDataException(coordinate + " is not a valid coordinate.");
            }

            points.Add(new PointF(x, y));
          }

          // Only polylines with three or more points are kept, so a two-point line is parsed but
          // dropped.
          if (points.Count > 2)
            polylines.Add(points.ToArray());
        }

        if (polylines.Count > 0)
          return polylines;

        return null;
      }
      catch
      {
        return null;
      }
    }

    #endregion

    #region Construct

    /// <summary>
    /// Initializes a new instance of the <see cref="MaterialThumbnail"/> class.
    /// </summary>
    /// <param name="diffuse">Layer bitmap that provides diffuse colours.</param>
    /// <param name="shapeShine">Shine bitmap. This bitmap must be the same size as <paramref name="diffuse"/>.</param>
    public MaterialThumbnail(Bitmap diffuse, Bitmap shapeShine)
      : this(diffuse, shapeShine, null, null, null, null, null, null)
    {

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MaterialThumbnail"/> class.
    /// </summary>
    /// <param name="diffuse">Layer bitmap that provides diffuse colours.</param>
    /// <param name="shine">Shine bitmap. This bitmap must be the same size as <paramref name="diffuse"/>.</param>
    /// <param name="silhouettes">Silhouette edge polylines.</param>
    /// <param name="visibleEdges">Visible edge polylines.</param>
    /// <param name="hiddenEdges">Hidden edge polylines.</param>
    public MaterialThumbnail(Bitmap diffuse, Bitmap shine,
      IEnumerable<PointF[]> silhouettes, IEnumerable<PointF[]> visibleEdges, IEnumerable<PointF[]> hiddenEdges)
      : this(diffuse, shine, null, null, null, silhouettes, visibleEdges, hiddenEdges)
    {

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MaterialThumbnail"/> class.
    /// </summary>
    /// <param name="diffuse">Layer bitmap that provides diffuse colours.</param>
    /// <param name="shine">Shine bitmap. This bitmap must be the same size as <paramref name="diffuse"/>.</param>
    /// <param name="context">Optional context bitmap.</param>
    /// <param name="directIllumination">Optional direct illumination bitmap.</param>
    /// <param name="indirectIllumination">Optional indirect illumination bitmap.</param>
    /// <param name="silhouettes">Silhouette edge polylines.</param>
    /// <param name="visibleEdges">Visible edge polylines.</param>
    /// <param name="hiddenEdges">Hidden edge polylines.</param>
    public MaterialThumbnail(Bitmap diffuse, Bitmap shine,
      Bitmap context, Bitmap directIllumination, Bitmap indirectIllumination,
      IEnumerable<PointF[]> silhouettes, IEnumerable<PointF[]> visibleEdges, IEnumerable<PointF[]> hiddenEdges)
    {
      // Diffuse and shine are required; every other input may be null and simply leaves its arrays
      // null.
      if (diffuse == null)
        throw new ArgumentNullException(nameof(diffuse));
      if (shine == null)
        throw new ArgumentNullException(nameof(shine));

      // Diffuse sets the thumbnail size, and every other bitmap must match it because all
      // per-pixel arrays share a single index.
      Size = diffuse.Size;

      if (shine.Size != Size)
        throw new ArgumentException("[shine] must have the same size as the [diffuse]");
      if (context != null && context.Size != Size)
        throw new ArgumentException("[context] must have the same size as the [diffuse]");
      if (directIllumination != null && directIllumination.Size != Size)
        throw new ArgumentException("[directIllumination] must have the same size as the [diffuse]");
      if (indirectIllumination != null && indirectIllumination.Size != Size)
        throw new ArgumentException("[indirectIllumination] must have the same size as the [diffuse]");

      // Each image is reduced to an alpha mask and/or a luminance map; context keeps full colours
      // because its pixels are drawn with their own hue.
      _diffuseMask = ImageAlphaToFloatArray(diffuse);
      _diffuseValue = ImageLuminanceToFloatArray(diffuse);

      _shineMask = ImageAlphaToFloatArray(shine);
      _shineThreshold = ImageLuminanceToFloatArray(shine);

      _contextMask = ImageAlphaToFloatArray(context);
      _contextColours = ImageToColorArray(context);
      _contextDirect = ImageLuminanceToFloatArray(directIllumination);
      _contextIndirect = ImageLuminanceToFloatArray(indirectIllumination);

      _silhouetteEdges = EdgesToPointArray(silhouettes);
      _visibleEdges = EdgesToPointArray(visibleEdges);
      _hiddenEdges = EdgesToPointArray(hiddenEdges);
    }

    /// <summary>
    /// Uses HDTV photometric luminance per pixel, with x as the outer loop, which produces the
    /// column-major order shared by all arrays.
    /// </summary>
    private static float[] ImageLuminanceToFloatArray(Bitmap image)
    {
      if (image == null)
        return null;

      var lumas = new float[image.Width * image.Height];

      using (var data = image.Lock())
      {
        int index = -1;

        for (int x = 0; x < image.Width; x++)
        {
          for (int y = 0; y < image.Height; y++)
          {
            index++;
            var pt = data.GetPixel(x, y);
            lumas[index] = pt.GetLuminance(LuminanceMetric.HdtvPhotometric);
          }
        }
      }

      return lumas;
    }

    /// <summary>
    /// Stores the float alpha of each pixel, using the same column-major order as the luminance
    /// arrays.
    /// </summary>
    private static float[] ImageAlphaToFloatArray(Bitmap image)
    {
      if (image == null)
        return null;

      var alphas = new float[image.Width * image.Height];

      using (var data = image.Lock())
      {
        int index = -1;

        for (int x = 0; x < image.Width; x++)
        {
          for (int y = 0; y < image.Height; y++)
          {
            index++;
            var pt = data.GetPixel(x, y);
            alphas[index] = pt.A;
          }
        }
      }

      return alphas;
    }

    private static Color[] ImageToColorArray(Bitmap image)
    {
      if (image == null)
        return null;

      var cols = new Color[image.Width * image.Height];

      using (var data = image.Lock())
      {
        int index = -1;

        for (int x = 0; x < image.Width; x++)
        {
          for (int y = 0; y < image.Height; y++)
          {
            index++;
            var pt = data.GetPixel(x, y);
            cols[index] = pt;
          }
        }
      }

      return cols;
    }

    /// <summary>
    /// Drops null polylines and polylines with fewer than two points, and returns null rather than
    /// an empty array when nothing remains.
    /// </summary>
    private static PointF[][] EdgesToPointArray(IEnumerable<PointF[]> edges)
    {
      if (edges == null)
        return null;

      var poly = new List<PointF[]>();

      foreach (var p in edges)
      {
        if (p == null || p.Length < 2)
          continue;

        poly.Add(p.Duplicate());
      }

      if (poly.Count > 0)
        return poly.ToArray();

      return null;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The size of the thumbnail. All components of the thumbnail must have the same size.
    /// </summary>
    public Size Size { get; }

    #endregion

    #region Drawing

    /// <summary>
    /// Draws a preview thumbnail of a semblance into a new bitmap.
    /// </summary>
    /// <param name="semblance">Face semblance object where semblance setting live.</param>
    /// <param name="background">Preview background.</param>
    /// <param name="layers">Preview layer flags.</param>
    /// <returns>The thumbnail bitmap.</returns>
    public Bitmap DrawThumbnail(Semblance semblance, Color background, PreviewLayer layers)
    {
      // The buffer is indexed column-major like the source arrays, so index i refers to the same
      // pixel in every layer.
      var linedata = new Color[Size.Width * Size.Height];
      linedata.SetAll(background);

      // Context is drawn first so the shape composites over it; the context step does not consult
      // the layer flags.
      DrawContext(linedata, layers, semblance);
      DrawShape(linedata, layers, semblance);

      var bitmap = new Bitmap(Size.Width, Size.Height, PixelFormat.Format32bppRgba);

      using (var data = bitmap.Lock())
      {
        int index = -1;
        // Width is the outer loop here as well, keeping the buffer order consistent with how the
        // arrays were filled.
        for (int w = 0; w < Size.Width; ++w)
        {
          for (int h = 0; h < Size.Height; ++h)
          {
            index++;
            data.SetPixel(w, h, linedata[index]);
          }
        }
      }

      DrawEdges(bitmap, layers);
      return bitmap;
    }

    /// <summary>
    /// Per pixel, the context colour is darkened where direct light is low, tinted and lit by the
    /// semblance where indirect light is present, and finally composited over the buffer using the
    /// context alpha as coverage.
    /// </summary>
    private void DrawContext(Color[] pixels, PreviewLayer layers, Semblance semblance)
    {
      if (_contextMask == null)
        return;

      if (_contextColours == null)
        return;


      // Colours
      float diffuseA = semblance.PlanarNatural.Diffuse.A;
      var emission = FaceSemblance.EmissionFromDiffuse(semblance.PlanarNatural.Diffuse.ToGdi(),
        semblance.PlanarNatural.Glow).ToEto();

      float emlum = emission.GetLuminance();

      // Pixels with no context coverage or a fully transparent context colour leave the background
      // untouched.
      for (int i = _contextMask.Length - 1; i >= 0; --i)
      {
        float a = _contextMask[i];
        if (a <= 0) continue;

        var c = _contextColours[i];

        if (c.A <= 0) continue;

        if (_contextDirect != null)
        {
          // Darkness from missing direct light is scaled by coverage and diffuse alpha, e.g.
          // direct 0.25, mask 1, diffuse alpha 0.5 gives a black overlay of (1 - 0.25) * 1 * 0.5 =
          // 0.375.
          float aa = (1 - _contextDirect[i]);
          if (aa > 0)
          {
            aa *= a * diffuseA;
            c = c.Composite(new Color(0, 0, 0, aa));
          }
        }

        if (_contextIndirect != null)
        {
          float g = _contextIndirect[i];
          if (g > 0)
          {
            // Indirect light bounces a faint share of the diffuse colour onto the context, up to
            // 20% at full indirect and opaque diffuse.
            c = c.Composite(new Color(semblance.PlanarNatural.Diffuse, 0.2f * g * diffuseA));

            if (emlum > 0)
            {
              // Plus emission!
              float r = c.R + (g * diffuseA) * emission.R;
              // Emission is added in proportion to indirect light and diffuse alpha, clipped to
              // 0..1, and the alpha is reset to 1 because coverage is applied later by the final
              // composite.
              float gc = c.G + (g * diffuseA) * emission.G; ;
              float b = c.B + (g * diffuseA) *emission.B;

              r = r.Clip(0, 1);
              gc = gc.Clip(0, 1);
              b = b.Clip(0, 1);

              c = new Color(r, gc, b, 1);
            }
          }

        }

        pixels[i] = pixels[i].Composite(new Color(c, a));
      }
    }

    /// <summary>
    /// Diffuse is drawn before emission so emission adds light on top of the shaded shape colour;
    /// each step runs only when its layer flag is set.
    /// </summary>
    private void DrawShape(Color[] pixels, PreviewLayer layers, Semblance semblance)
    {
      if (_diffuseMask == null)
        return;

      if (layers.HasFlag(PreviewLayer.ShapeDiffuse))
        DrawDiffuse(pixels, semblance.PlanarNatural.Diffuse);

      if (layers.HasFlag(PreviewLayer.ShapeEmission))
        DrawEmission(pixels, FaceSemblance.EmissionFromDiffuse(semblance.PlanarNatural.Diffuse.ToGdi(),
          semblance.PlanarNatural.Glow).ToEto());
    }

    /// <summary>
    /// Shades the diffuse colour by the pre-rendered luminance and uses diffuse alpha times the
    /// shape mask as opacity, e.g. diffuse (0.8, 0.4, 0.2, 1), luminance 0.5 and mask 0.5 give
    /// (0.4, 0.2, 0.1, 0.5).
    /// </summary>
    private void DrawDiffuse(Color[] pixels, Color diffuse)
    {
      if (_diffuseMask == null || _diffuseValue == null)
        return;

      float dA = diffuse.A;
      if (dA <= 0)
        return;

      for (int i = pixels.Length - 1; i >= 0; --i)
      {
        float mask = _diffuseMask[i];
        if (mask <= 0)
          continue;

        float val = _diffuseValue[i];

        var colour = diffuse;
        colour.R *= val;
        colour.G *= val;
        colour.B *= val;
        colour.A = dA * mask;

        pixels[i] = pixels[i].Composite(colour);
      }
    }

    /// <summary>
    /// Adds the emission colour to every pixel covered by the diffuse mask and clips each channel
    /// to 1, leaving alpha unchanged; a black emission returns early.
    /// </summary>
    private void DrawEmission(Color[] pixels, Color emission)
    {
      if (emission.GetLuminance() <= 0)
        return;

      for (int i = pixels.Length - 1; i >= 0; --i)
      {
        var mask = _diffuseMask[i];
        if (mask <= 0)
          continue;

        var c = pixels[i];
        c.R = (c.R + emission.R).Clip(0, 1);
        c.G = (c.G + emission.G).Clip(0, 1);
        c.B = (c.B + emission.B).Clip(0, 1);

        pixels[i] = c;
      }
    }

    /// <summary>
    /// Inverts the shine amount into a threshold and ramps a white overlay across a 0.3-wide band
    /// above it. For shine 0.8 the band is [0.2, 0.5]: a mask of 0.35 gives (0.15 / 0.3) * 0.35 =
    /// 0.175 opacity, and a mask of 0.6 clamps the ramp to 1 and gives 0.6.
    /// </summary>
    private void DrawShine(Color[] pixels, float shine)
    {
      if (_shineMask == null || _shineThreshold == null)
        return;
      shine = 1.0f - shine;

      var ivl = new Interval(shine, shine + 0.3);
      for (int i = pixels.Length - 1; i >= 0; --i)
      {

        float mask = _shineMask[i];
        if (mask <= shine)
          continue;

        double pFac = Math.Min(1.0, ivl.NormalizedParameterAt(mask)) * mask;
        // Near-invisible overlays at or below 1% opacity are skipped.
        if (pFac <= 0.01)
          continue;

        Color col = new Color(1.0f, 1.0f, 1.0f, (float)pFac);

        pixels[i] = pixels[i].Composite(col);
      }
    }

    private void DrawEdges(Bitmap bitmap, PreviewLayer layers)
    {
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Applies a weighted cross-shaped blur in place, reading from a copy so that already blurred
    /// values do not feed into their neighbours. The weights are 0.3 centre, 0.1 for each direct
    /// neighbour, 0.05 for each diagonal and 0.02 for each neighbour two steps away, summing to
    /// 0.98. The array is indexed as w + h * Width, and a two-pixel border is left unchanged so
    /// every neighbour index stays in range.
    /// </summary>
    private void BlurMatrix(float[] array)
    {
      float[] local = array.Duplicate();
      int dim = Size.Width;

      for (int h = 2; h < dim - 2; ++h)
      {
        for (int w = 2; w < dim - 2; ++w)
        {
          int index = w + h * Size.Width;
          float v = local[index] * 0.3f;
          v += local[index - 1] * 0.1f;
          v += local[index + 1] * 0.1f;
          v += local[index - dim] * 0.1f;
          v += local[index + dim] * 0.1f;
          v += local[index - 1 - dim] * 0.05f;
          v += local[index + 1 - dim] * 0.05f;
          v += local[index - 1 + dim] * 0.05f;
          v += local[index + 1 + dim] * 0.05f;
          v += local[index - 2] * 0.02f;
          v += local[index + 2] * 0.02f;
          v += local[index - 2 * dim] * 0.02f;
          v += local[index + 2 * dim] * 0.02f;

          array[index] = v;
        }
      }
    }

    #endregion
  }
}
