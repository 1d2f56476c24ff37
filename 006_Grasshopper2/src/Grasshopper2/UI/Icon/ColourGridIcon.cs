/*
 * Paints a 7 by 7 mosaic sampled from a colour function. Each cell takes the function's colour at
 * a pseudo-random parameter, nudged slightly darker or lighter. The outer two rings are faded,
 * alpha included. The bitmap is allocated once and every pixel is rewritten on each draw.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Icon
{
  [SuppressMessage("Performance", "CA1812", Justification = "Used in the Skinning Class")]
  internal class ColourGridIcon : AbstractIcon
  {
    private readonly Func<double, Color> _sampler;
    /// <summary>
    /// Allocated in the constructor and reused; each draw overwrites all 49 pixels before blitting.
    /// </summary>
    private readonly Bitmap _texture;

    private const int Samples = 7;

    public ColourGridIcon(Func<double, Color> function)
      : base(IconType.Code)
    {
      this._sampler = function ?? throw new ArgumentNullException(nameof(function));
      this._texture = new Bitmap(Samples, Samples, PixelFormat.Format32bppRgba);
    }

    protected override void DrawInternal(IconContext context)
    {
      // Fill bitmap with sampling points
      using (var lock1 = this._texture.Lock())
      {
        // A fixed seed yields the same sequence on every call, so each redraw produces identical
        // cells.
        var random = new Random(1);
        for (int c = 0; c < Samples; ++c)
        {
          for (int r = 0; r < Samples; ++r)
          {
            // Sample colour at a random parameter
            var value = random.NextDouble();
            var colour = this._sampler(value);

            // ... random additional darkening or lightening
            if (random.NextBool())
              colour = colour.Darken((float) (random.NextDouble() * 0.1));
            else
              colour = colour.Lighten((float) (random.NextDouble() * 0.1));

            // ... border points are faded the most
            if (c == 0 || c == (Samples - 1) || r == 0 || r == (Samples - 1))
            {
              // The outermost ring keeps a fifth of every channel, so an opaque sample ends at
              // alpha 0.2.
              colour.R *= 0.2f;
              colour.G *= 0.2f;
              colour.B *= 0.2f;
              colour.A *= 0.2f;
            }

            // ... points next to the border are faded halfway
            else if (c == 1 || c == (Samples - 2) || r == 1 || r == (Samples - 2))
            {
              // The second ring, indices 1 and 5, keeps half of every channel.
              colour.R *= 0.5f;
              colour.G *= 0.5f;
              colour.B *= 0.5f;
              colour.A *= 0.5f;
            }

            lock1.SetPixel(c, r, colour);
          }
        }
      }

      // Borrow spare graphics object
      var graphics = context.Context.Graphics;

      // Push settings
      var interpolation = graphics.ImageInterpolation;

      // Blit bitmap into graphics
      graphics.ImageInterpolation = ImageInterpolation.None;
      // With interpolation off, each sample scales up as a hard-edged block; the target is the
      // frame after AdjustSides(-2).
      graphics.DrawImage(this._texture, context.Frame.AdjustSides(-2));

      // Pop settings
      graphics.ImageInterpolation = interpolation;
    }
  }
}
