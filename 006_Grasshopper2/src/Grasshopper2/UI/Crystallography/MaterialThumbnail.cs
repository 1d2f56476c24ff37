/*
 * Builds material preview thumbnails by compositing precomputed per-pixel masks with a material's
 * colours. Loading turns each image into a flat array once, indexed column-major (index = x·Height
 * + y), and DrawThumbnail writes pixels back in that same order. A thumbnail is drawn onto a
 * background-filled buffer in a fixed order: surrounding context shaded by direct and indirect
 * illumination maps, then the shape's diffuse colour and additive emission, then the buffer is
 * copied into a bitmap and passed to DrawEdges. Diffuse and shine images are required and fix
 * Size. All other layers are optional, and a null array makes its step a no-op.
 */
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Eto.Drawing;

namespace Grasshopper2.UI.Crystallography
{
  public class MaterialThumbnail
  {
    private readonly float[] _diffuseMask;
    private readonly float[] _diffuseValue;
    private readonly float[] _shineMask;
    private readonly float[] _shineThreshold;
    private readonly float[] _contextMask;
    private readonly Color[] _contextColours;
    private readonly float[] _contextDirect;
    private readonly float[] _contextIndirect;
    private readonly PointF[][] _silhouetteEdges;
    private readonly PointF[][] _visibleEdges;
    private readonly PointF[][] _hiddenEdges;

    public static MaterialThumbnail CreateFromFolder(string folder)
    {
      if (!Directory.Exists(folder))
      {
        throw new DirectoryNotFoundException();
      }

      // Ensures a trailing separator so the file names below can be appended directly.
      if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        folder += Path.DirectorySeparatorChar;
      }

      var shinePath = folder + "Shine.png";
      var diffusePath = folder + "Diffuse.png";
      var contextPath = folder + "Context.png";
      var directContextPath = folder + "ContextDirect.png";
      var indirectContextPath = folder + "ContextIndirect.png";
      var silhouettesPath = folder + "SilhouetteEdges.txt";
      var visibleEdgesPath = folder + "VisibleEdges.txt";
      var hiddenEdgesPath = folder + "HiddenEdges.txt";

      var diffuse = FileToBitmap(diffusePath);
      // Falls back to the diffuse image when Shine.png is missing or unreadable.
      var shine = FileToBitmap(shinePath, diffusePath);
      var context = FileToBitmap(contextPath);
      var directIlluminationContext = FileToBitmap(directContextPath);
      var indirectContext = FileToBitmap(indirectContextPath);
      var silhouettes = FileToEdges(silhouettesPath);
      var visibleEdges = FileToEdges(visibleEdgesPath);
      var hiddenEdges = FileToEdges(hiddenEdgesPath);

      return new MaterialThumbnail(diffuse, shine, context, directIlluminationContext, indirectContext, silhouettes, visibleEdges, hiddenEdges);
    }

    /// <summary>
    /// Returns the first path that exists and loads as a bitmap. Load failures are swallowed and
    /// the next path is tried, and null is returned if none succeed. A null diffuse result later
    /// makes the constructor throw.
    /// </summary>
    private static Bitmap FileToBitmap(params string[] paths)
    {
      if (paths == null || paths.Length == 0)
      {
        throw new ArgumentNullException(nameof(paths));
      }

      foreach (var path in paths)
      {
        try
        {
          if (!File.Exists(path))
          {
            continue;
          }

          return new Bitmap(path);
        }
        catch
        {
          // assume the image is invalid
        }
      }
      return null;
    }

    /// <summary>
    /// Reads polylines, one per line, as space-separated coordinates written as "x,y" or "(x,y)"
    /// and parsed with invariant culture. Blank lines and lines starting with # are skipped. A
    /// malformed coordinate throws InvalidDataException, but the outer catch turns it into null for
    /// the whole file, as does a missing file or one with no usable polylines.
    /// </summary>
    private static List<PointF[]> FileToEdges(string path)
    {
      try
      {
        if (!File.Exists(path))
        {
          return null;
        }

        var lines = File.ReadAllLines(path);

        var polylines = new List<PointF[]>();
        foreach (var line in lines)
        {
          if (string.IsNullOrWhiteSpace(line))
          {
            continue;
          }

          var text = line.Trim();
          if (text.StartsWith("#"))
          {
            continue;
          }

          var coordinates = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
          if (coordinates.Length < 2)
          {
            continue;
          }

          var points = new List<PointF>();
          foreach (var coordinate in coordinates)
          {
            var pair = coordinate.Trim();
            pair = pair.Replace("(", string.Empty);
            pair = pair.Replace(")", string.Empty);
            var items = pair.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length != 2)
            {
              throw new InvalidDataException($"{pair} is not a valid coordinate.");
            }

            if (!float.TryParse(items[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var x)
              || !float.TryParse(items[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var y))
            {
              throw new InvalidDataException($"{pair} is not a valid coordinate.");
            }

            points.Add(new PointF(x, y));
          }

          // Only lines with three or more points are kept.
          if (points.Count > 2)
          {
            polylines.Add(points.ToArray());
          }
        }

        if (polylines.Count > 0)
        {
          return polylines;
        }
        return null;
      }
      catch
      {
        return null;
      }
    }

    public MaterialThumbnail(Bitmap diffuse, Bitmap shapeShine)
      :this(diffuse, shapeShine, null, null, null, null, null, null)
    {
    }

    public MaterialThumbnail(Bitmap diffuse, Bitmap shine,
      IEnumerable<PointF[]> silhouettes, IEnumerable<PointF[]> visibleEdges, IEnumerable<PointF[]> hiddenEdges)
      : this(diffuse, shine, null, null, null, silhouettes, visibleEdges, hiddenEdges)
    {
    }

    public MaterialThumbnail(Bitmap diffuse, Bitmap shine, Bitmap context, Bitmap directIllumination, Bitmap indirectIllumination,
      IEnumerable<PointF[]> silhouettes, IEnumerable<PointF[]> visibleEdges, IEnumerable<PointF[]> hiddenEdges)
    {
      if (diffuse is null)
      {
        throw new ArgumentNullException(nameof(diffuse));
      }

      if (shine is null)
      {
        throw new ArgumentNullException(nameof(shine));
      }

      // Every other bitmap must match this size, because all per-pixel arrays share one index
      // space.
      Size = diffuse.Size;

      if (shine.Size != Size)
      {
        throw new ArgumentException($"[{nameof(shine)}] must have the same size as the [{nameof(diffuse)}]");
      }

      if (context != null && context.Size != Size)
      {
        throw new ArgumentException($"[{nameof(context)}] must have the same size as the [{nameof(diffuse)}]");
      }

      if (directIllumination != null && directIllumination.Size != Size)
      {
        throw new ArgumentException($"[{nameof(directIllumination)}] must have the same size as the [{nameof(diffuse)}]");
      }

      if (indirectIllumination != null && indirectIllumination.Size != Size)
      {
        throw new ArgumentException($"[{nameof(indirectIllumination)}] must have the same size as the [{nameof(diffuse)}]");
      }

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

    private static float[] ImageLuminanceToFloatArray(Bitmap image)
    {
      if (image is null)
      {
        return null;
      }

      var result = new float[image.Width * image.Height];
      using (var pixels = image.Lock())
      {
        var index = -1;
        for (var x = 0; x < image.Width; x++)
        {
          for (var y = 0; y < image.Height; y++)
          {
            index++;
            var pixel = pixels.GetPixel(x, y);
            // Stores HDTV photometric luminance, so colour images reduce to a single intensity per
            // pixel.
            result[index] = pixel.GetLuminance(LuminanceMetric.HdtvPhotometric);
          }
        }
      }

      return result;
    }

    private static float[] ImageAlphaToFloatArray(Bitmap image)
    {
      if (image is null)
      {
        return null;
      }

      var result = new float[image.Width * image.Height];
      using (var pixels = image.Lock())
      {
        var index = -1;
        for (var x = 0; x < image.Width; x++)
        {
          for (var y = 0; y < image.Height; y++)
          {
            index++;
            var pixel = pixels.GetPixel(x, y);
            // Eto colour channels are floats, so the stored alpha is in the 0 to 1 range rather
            // than 0 to 255.
            result[index] = pixel.A;
          }
        }
      }

      return result;
    }

    private static Color[] ImageToColorArray(Bitmap image)
    {
      if (image is null)
      {
        return null;
      }

      var result = new Color[image.Width * image.Height];
      using (var pixels = image.Lock())
      {
        var index = -1;
        for (var x = 0; x < image.Width; x++)
        {
          for (var y = 0; y < image.Height; y++)
          {
            index++;
            var pixel = pixels.GetPixel(x, y);
            result[index] = pixel;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Keeps edges with at least two points and stores duplicates, so later changes to the caller's
    /// arrays do not reach this instance. Returns null when nothing survives.
    /// </summary>
    private static PointF[][] EdgesToPointArray(IEnumerable<PointF[]> edges)
    {
      if (edges is null)
      {
        return null;
      }

      var result = new List<PointF[]>();
      foreach (var edge in edges)
      {
        if (edge is null || edge.Length < 2)
        {
          continue;
        }
        result.Add(edge.Duplicate());
      }

      if (result.Count > 0)
      {
        return result.ToArray();
      }
      return null;
    }

    public Size Size { get; }

    public Bitmap DrawThumbnail(Guise guise, Color background, PreviewLayer layers)
    {
      var pixels = new Color[Size.Width * Size.Height];
      pixels.SetAll(background);

      // Context goes in before the shape, so the shape composites over it.
      DrawContext(pixels, layers, guise);
      DrawShape(pixels, layers, guise);

      var image = new Bitmap(Size.Width, Size.Height, PixelFormat.Format32bppRgba);
      using (var bitmap = image.Lock())
      {
        var index = -1;
        for (var x = 0; x < Size.Width; x++)
        {
          for (var y = 0; y < Size.Height; y++)
          {
            index++;
            bitmap.SetPixel(x, y, pixels[index]);
          }
        }
      }
      DrawEdges(image, layers);
      return image;
    }

    private void DrawContext(Color[] pixels, PreviewLayer layers, Guise guise)
    {
      if (_contextMask is null)
      {
        return;
      }

      if (_contextColours is null)
      {
        return;
      }

      // The material's alpha scales both the occlusion darkening and the reflected tint. A fully
      // transparent material leaves the context colour unshaded but still blended by its mask.
      var alpha = (float)guise.PlanarNatural.Colour.A;

      var emission = GuiseFacet.EmissionFromDiffuse(guise.PlanarNatural.Colour.ToGdi(), guise.PlanarNatural.Luster)
        .ToEto();

      var emissionLuminance = emission.GetLuminance();

      for (var index = _contextMask.Length - 1; index >= 0; --index)
      {
        var mask = _contextMask[index];
        if (mask <= 0)
        {
          continue;
        }

        var pixel = _contextColours[index];
        if (pixel.A <= 0)
        {
          continue;
        }

        if (_contextDirect != null)
        {
          // unoccluded condition
          var darken = 1 - _contextDirect[index];
          if (darken > 0)
          {
            darken *= mask * alpha;
            pixel = pixel.Composite(new Color(0, 0, 0, darken));
          }
        }

        if (_contextIndirect != null)
        {
          // exposed condition
          var reflect = _contextIndirect[index];
          if (reflect > 0)
          {
            reflect *= alpha;
            // Tints the pixel with the material colour at up to 20% opacity in proportion to the
            // indirect exposure, then adds emission scaled the same way. The added emission is
            // clipped per channel and alpha is forced to 1.
            pixel = pixel.Composite(new Color(guise.PlanarNatural.Colour, 0.2f * reflect));
            if (emissionLuminance > 0)
            {
              var r = pixel.R + (reflect * emission.R);
              var g = pixel.G + (reflect * emission.G);
              var b = pixel.B + (reflect * emission.B);

              r = r.Clip(0, 1);
              g = g.Clip(0, 1);
              b = b.Clip(0, 1);

              pixel = new Color(r, g, b, 1);
            }
          }
        }

        // The context mask becomes the final opacity when compositing over the background.
        var blend = new Color(pixel, mask);
        pixels[index] = pixels[index].Composite(blend);
      }
    }

    private void DrawShape(Color[] pixels, PreviewLayer layers, Guise guise)
    {
      if (_diffuseMask is null)
      {
        return;
      }

      if (layers.HasFlag(PreviewLayer.ShapeDiffuse))
      {
        DrawDiffuse(pixels, guise.PlanarNatural.Colour);
      }

      if (layers.HasFlag(PreviewLayer.ShapeEmission))
      {
        var emission = GuiseFacet.EmissionFromDiffuse(guise.PlanarNatural.Colour.ToGdi(), guise.PlanarNatural.Luster)
          .ToEto();

        DrawEmission(pixels, emission);
      }
    }

    private void DrawDiffuse(Color[] pixels, Color diffuse)
    {
      if (_diffuseMask is null || _diffuseValue is null)
      {
        return;
      }

      var alpha = diffuse.A;
      if (alpha <= 0)
      {
        return;
      }

      // The material colour is scaled by the per-pixel diffuse luminance and its alpha by the
      // mask. For example, colour (1, 0.5, 0, 1), value 0.5 and mask 0.8 give (0.5, 0.25, 0, 0.8).
      for (var index = pixels.Length - 1; index >= 0; --index)
      {
        var mask = _diffuseMask[index];
        if (mask <= 0)
        {
          continue;
        }

        var value = _diffuseValue[index];
        var pixel = diffuse;
        pixel.R *= value;
        pixel.G *= value;
        pixel.B *= value;
        pixel.A = alpha * mask;

        pixels[index] = pixels[index].Composite(pixel);
      }
    }

    /// <summary>
    /// Additive and clipped per channel, so it must run after the diffuse pass. Only pixels inside
    /// the diffuse mask are affected. It relies on DrawShape having already checked that
    /// _diffuseMask is non-null.
    /// </summary>
    private void DrawEmission(Color[] pixels, Color emission)
    {
      var luminance = emission.GetLuminance();
      if (luminance <= 0)
      {
        return;
      }

      for (var index = pixels.Length - 1; index >= 0; --index)
      {
        if (_diffuseMask[index] <= 0)
        {
          continue;
        }

        var pixel = pixels[index];
        pixel.R = (pixel.R + emission.R).Clip(0, 1);
        pixel.G = (pixel.G + emission.G).Clip(0, 1);
        pixel.B = (pixel.B + emission.B).Clip(0, 1);
        pixels[index] = pixel;
      }
    }

    private void DrawShine(Color[] pixels, float shine)
    {
      if (_shineMask == null || _shineThreshold == null)
      {
        return;
      }

      // Higher shine lowers the threshold, and the mask fades in over a 0.3 range above it. For
      // example, shine 0.8 gives threshold 0.2; a mask of 0.35 normalises to 0.5, so the white
      // overlay has alpha 0.5 · 0.35 = 0.175.
      shine = 1 - shine;
      var blend = new Interval(shine, shine + 0.3);
      for (var index = pixels.Length - 1; index >= 0; --index)
      {
        var mask = _shineMask[index];
        if (mask <= shine)
        {
          continue;
        }

        var alpha = Math.Min(1, blend.NormalizedParameterAt(mask)) * mask;
        // Overlays at or below 1% opacity are skipped as invisible.
        if (alpha <= 0.01)
        {
          continue;
        }

        var pixel = new Color(1, 1, 1, (float)alpha);
        pixels[index] = pixels[index].Composite(pixel);
      }
    }

    private void DrawEdges(Bitmap bitmap, PreviewLayer layers)
    {
      _ = _hiddenEdges;
      _ = _visibleEdges;
      _ = _silhouetteEdges;
    }

    /// <summary>
    /// Weighted 5×5 cross kernel: centre 0.3, direct neighbours 0.1, diagonals 0.05, and two-step
    /// neighbours 0.02. It reads from a copy so already-updated values never feed into later
    /// pixels, and leaves a two-pixel border unchanged so every neighbour index stays in range.
    /// </summary>
    private void BlurMatrix(float[] array)
    {
      var copy = array.Duplicate();
      var width = Size.Width;
      for (var y = 2; y < width - 2; y++)
      {
        for (var x = 2; x < width - 2; x++)
        {
          var i = x + (y * Size.Width);
          var erode = copy[i] * 0.3f;
          erode += copy[i - 1] * 0.1f;
          erode += copy[i + 1] * 0.1f;
          erode += copy[i - width] * 0.1f;
          erode += copy[i + width] * 0.1f;
          erode += copy[i - 1 - width] * 0.05f;
          erode += copy[i + 1 - width] * 0.05f;
          erode += copy[i - 1 + width] * 0.05f;
          erode += copy[i + 1 + width] * 0.05f;
          erode += copy[i - 2] * 0.02f;
          erode += copy[i + 2] * 0.02f;
          erode += copy[i - 2 * width] * 0.02f;
          erode += copy[i + 2 * width] * 0.02f;
          array[i] = erode;
        }
      }
    }
  }
}
