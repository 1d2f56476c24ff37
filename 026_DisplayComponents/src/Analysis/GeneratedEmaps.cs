/*
 * Produces the two environment map images offered alongside Rhino's maps. Each is written as a PNG
 * into the Emaps resource folder unless a file of that name is already there. Every image is a
 * 512-pixel square in which each pixel stands for a sphere normal seen from +z, and a shading
 * function turns that normal into a colour. The file list is built once under a lock and then
 * reused.
 */
using System;
using System.IO;
using Eto.Drawing;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;

namespace DisplayComponents.Analysis
{
  /// <summary>Environment maps generated here rather than shipped with Rhino.</summary>
  internal static class GeneratedEmaps
  {
    public static string[] GetFileNames()
    {
      lock (_lock)
        return _files ??= Generate();
    }

    private static string[] Generate()
    {
      try
      {
        var folder = Grasshopper2.Folders.ResourceFolder(Grasshopper2.ResourceFolder.Emaps);

        return new[]
        {
          Ensure(folder, "Normal Map.png", NormalMap),
          Ensure(folder, "Fresnel.png", CandleWax),
        };
      }
      catch (Exception exception)
      {
        Logger.Add(exception, "Generating the environment maps.");
        return new string[0];
      }
    }

    private static string Ensure(string folder, string name, Func<double, double, double, Color> shader)
    {
      var path = System.IO.Path.Combine(folder, name);
      if (File.Exists(path)) return path;

      using (var bitmap = Render(shader))
        bitmap.Save(path, ImageFormat.Png);

      return path;
    }

    private static Bitmap Render(Func<double, double, double, Color> shader)
    {
      var bitmap = new Bitmap(Size, Size, PixelFormat.Format32bppRgb);

      using (var data = bitmap.Lock())
        for (var row = 0; row < Size; row++)
        {
          // Pixel centres map to -1..1 with y pointing up: row 0 gives y≈0.998 and column 0 gives
          // x≈-0.998.
          var y = 1.0 - (row + 0.5) * 2.0 / Size;

          for (var column = 0; column < Size; column++)
          {
            var x = (column + 0.5) * 2.0 / Size - 1.0;
            var r2 = x * x + y * y;

            double nx, ny, nz;
            // Outside the unit disc the normal is flattened to the rim, e.g. the corner (-0.998,
            // 0.998) becomes about (-0.707, 0.707, 0).
            if (r2 >= 1.0)
            {
              var flat = Math.Sqrt(r2);
              nx = x / flat; ny = y / flat; nz = 0;
            }
            else
            {
              nx = x; ny = y; nz = Math.Sqrt(1.0 - r2);
            }

            data.SetPixel(column, row, shader(nx, ny, nz));
          }
        }

      return bitmap;
    }

    /// <summary>A normal as a colour.</summary>
    private static Color NormalMap(double nx, double ny, double nz)
    {
      // Each component is mapped from -1..1 to 0..1, so a normal facing the viewer, (0,0,1),
      // becomes (0.5, 0.5, 1).
      return ToColour(nx * 0.5 + 0.5, ny * 0.5 + 0.5, nz * 0.5 + 0.5);
    }

    /// <summary>A wax-like shade with a fresnel rim and a soft highlight.</summary>
    private static Color CandleWax(double nx, double ny, double nz)
    {
      var ndotL = nx * Light[0] + ny * Light[1] + nz * Light[2];

      // Wrapped lighting gives 0 for n·L of -0.5 or less and 1 for n·L of 1. At the centre
      // n·L≈0.577, so lit≈0.718 and shade≈0.817.
      var lit      = Math.Max(0.0, (ndotL + Wrap) / (1.0 + Wrap));
      var shade    = Ambient + (1.0 - Ambient) * lit;
      var subsurface = SubsurfaceStrength * (1.0 - lit);

      var ndotH      = Math.Max(0.0, nx * Half[0] + ny * Half[1] + nz * Half[2]);
      var highlight  = SpecularStrength * Math.Pow(ndotH, SpecularPower);
      // Here 1-nz stands in for one minus the view cosine, so fresnel is 0.04 facing the viewer
      // and 1 at the rim, where the colour clips to white.
      var fresnel    = Fresnel0 + (1.0 - Fresnel0) * Math.Pow(1.0 - nz, FresnelPower);

      var colour = new double[3];
      for (var i = 0; i < 3; i++)
      {
        var body = Diffuse[i] * shade + Subsurface[i] * subsurface;

        colour[i] = body * (1.0 - fresnel) + fresnel + highlight;
      }

      return ToColour(colour[0], colour[1], colour[2]);
    }

    private static Color ToColour(double r, double g, double b)
    {
      return new Color((float)r.Clip(0, 1), (float)g.Clip(0, 1), (float)b.Clip(0, 1), 1f);
    }

    private static double[] Unit(double x, double y, double z)
    {
      var length = Math.Sqrt(x * x + y * y + z * z);
      return new[] { x / length, y / length, z / length };
    }

    private static readonly double[] Diffuse     = { 0.93, 0.87, 0.73 };
    private static readonly double[] Subsurface  = { 0.55, 0.28, 0.08 };

    private static readonly double[] Light = Unit(-1, 1, 1);
    //Half way between the light and a viewer at +z.
    private static readonly double[] Half  = Unit(Light[0], Light[1], Light[2] + 1);

    private const int Size = 512;
    private const double SubsurfaceStrength = 0.4;
    private const double Ambient       = 0.35;
    private const double Wrap          = 0.5;
    private const double Fresnel0      = 0.04;  //F0 of a non-metal.
    private const double FresnelPower  = 3.0;
    private const double SpecularPower = 40.0;
    private const double SpecularStrength = 0.12;

    private static string[] _files;
    private static readonly object _lock = new object();
  }
}
