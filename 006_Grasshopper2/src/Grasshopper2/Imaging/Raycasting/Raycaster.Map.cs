using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.Imaging.Raycasting
{
  partial class Raycaster
  {
    public Pixel this[int indexX, int indexY] => _map[indexX][indexY];

    /// <summary>
    /// Lets a finished raycaster be resumed with ContinueImage for extra samples.
    /// </summary>
    public void ResurrectAllPixels()
    {
      // This method will remove the Completed flag from all pixels in the map.
      // It does not wipe colour data.
      // This effectively allows the same raycaster to perform additional sampling if needed.

      for (int x = 0; x < _map.Length; x++)
      {
        for (int y = 0; y < _map[0].Length; y++)
        {
          _map[x][y].Completed = false;
          _map[x][y].Consistency = 0;
        }
      }
    }

    public void ResurrectAllPixels(Func<Pixel, bool> filter)
    {
      // This method will remove the Completed flag from all pixels in the map which pass the filter.
      // It does not wipe colour data.
      // This effectively allows the same raycaster to perform additional sampling if needed.

      if (filter == null)
        throw new ArgumentNullException(nameof(filter));

      for (int x = 0; x < _map.Length; x++)
      {
        for (int y = 0; y < _map[0].Length; y++)
        {
          var pixel = _map[x][y];
          // Pixels that are still active are left alone, so the filter only ever sees completed
          // pixels.
          if (!pixel.Completed)
            continue;
          if (filter(pixel))
          {
            _map[x][y].Completed = false;
            _map[x][y].Consistency = 0;
          }
        }
      }
    }
    #region output

    /// <summary>
    /// Reads pixels while a worker may still be writing them, so the image can mix states from
    /// different passes.
    /// </summary>
    public Bitmap ToBitmap()
    {
      // Generates a bitmap of the top-down rendering, based on the precomputed DrawingMap.
      // If a high-quality raycasting process is currently in progress, you can call this
      // method from the calling thread while the raycasting is happening on another thread.
      // In this case, you'll only receive the data that has been computed at the instant this
      // method is called.
      var bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppRgba);
      ToBitmap(bitmap);
      return bitmap;
    }

    public void ToBitmap(Bitmap bitmap)
    {
      if (bitmap == null)
        throw new ArgumentNullException(nameof(bitmap));
      if (bitmap.Width != Width)
        throw new ArgumentException("Bitmap width must be identical to raycaster width.");
      if (bitmap.Height != Height)
        throw new ArgumentException("Bitmap height must be identical to raycaster height.");

      // Obtain RGBA bitmap pixel data.
      using (BitmapData data = bitmap.Lock())
      {
        for (int i = 0; i < Width; i++)
        {
          for (int j = 0; j < Height; j++)
            data.SetPixel(i, j, _map[i][j].Colour);
        }
      }
    }

    public Bitmap ToBucketMap()
    {
      // Return a colour-coded drawing of how many objects are within each
      // bucket. Helpful to identify performance hotspots on your raycaster.
      Gradient gradient = StandardGradients.Rainbow18.Remap(0, 18);
      var bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
      using (var g = new Graphics(bitmap))
      {
        foreach (var bucket in _buckets.Buckets)
        {
          Color colour = gradient.ColourAt(bucket.Count);
          RectangleF rectangle = (RectangleF)bucket.Box;

          g.FillRectangle(colour, rectangle);
          g.DrawRectangle(colour.Contrast(0.8f), rectangle);
          g.DrawCenteredText(rectangle.Center, StandardFonts.Sans(FontSize.Large, FontStyle.None), colour.Contrast(0.8f), bucket.Count.ToString());
        }
      }

      return bitmap;
    }

    public Bitmap ToCompletionMap(Gradient gradient, Color? liveColour)
    {
      // Return a colour-coded drawing of how many rays have been cast into each pixel.
      var bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppRgba);
      ToCompletionMap(bitmap, gradient, liveColour);
      return bitmap;
    }

    public void ToCompletionMap(Bitmap bitmap, Gradient gradient, Color? liveColour)
    {
      // This method can be called to turn an internal state into a visual representation of
      // the progress the raycaster has made. It is colour-codes each individual pixel,
      // and will indicate how many rays were cast into this pixel over time.

      // In case the raycaster is still in progress by a second thread, this method will return
      // settings from the ACTIVE raycasting process, not necessarily those of the latest update.

      if (gradient == null)
        gradient = StandardGradients.Fire;

      // Falls back to 1..1024 when no process is active, because _settings is null outside
      // ContinueImage.
      int? min = _settings?.MinimumSamples;
      int? max = _settings?.MaximumSamples;

      if (!min.HasValue)
        min = 1;
      if (!max.HasValue)
        max = 1024;

      gradient = gradient.Remap(min.Value, max.Value);

      using (BitmapData data = bitmap.Lock())
      {
        if (liveColour == null)
        {
          for (int i = 0; i < Width; i++)
          {
            for (int j = 0; j < Height; j++)
              data.SetPixel(i, j, gradient.ColourAt(_map[i][j].N));
          }
        }
        else
        {
          Color unfinishedColour = liveColour.Value;
          for (int i = 0; i < Width; i++)
          {
            for (int j = 0; j < Height; j++)
            {
              Pixel pixel = _map[i][j];
              // Unfinished pixels are painted with liveColour, so ongoing work stands out from
              // converged areas.
              if (!pixel.Completed)
                data.SetPixel(i, j, unfinishedColour);
              else
                data.SetPixel(i, j, gradient.ColourAt(pixel.N));
            }
          }
        }
      }
    }
    #endregion output
  }
}
