/*
 * Fills a 7 by 7 bitmap with colours sampled from the supplied function. Each colour is nudged a
 * little lighter or darker, and the cells fade out toward the border. The bitmap is then stretched
 * over the icon frame with no interpolation, so each sample stays a hard-edged block.
 */
namespace Grasshopper.UI.Icon;

internal class ColourGridIcon : AbstractIcon
{
  private readonly Func<double, Color> _sampler;
  private readonly Bitmap              _texture;

  private const int Samples = 7;

  public ColourGridIcon(Func<double, Color> function)
    : base(IconType.Code)
  {
    _sampler = function ?? throw new ArgumentNullException(nameof(function));
    _texture = new Bitmap(Samples, Samples, PixelFormat.Format32bppRgba);
  }

  protected override void DrawInternal(IconContext context)
  {
    using (var texLock = _texture.Lock())
    {
      // A fixed seed of 1 gives the same random sequence on every draw, so the grid looks
      // identical each time rather than changing between repaints.
      var deals = new Random(1);

      for (int i = 0; i < Samples; i++)
      {
        for (int j = 0; j < Samples; j++)
        {
          var newC = _sampler(deals.NextDouble());

          if (deals.NextBool())
            newC = newC.Darken((float)(deals.NextDouble() * 0.1));
          else
            newC = newC.Lighten((float)(deals.NextDouble() * 0.1));

          // The outer ring of cells is scaled to 20 percent in every channel, alpha included, and
          // the next ring in to 50 percent, which softens the grid's edge.
          if (i is 0 or Samples - 1 || j is 0 or Samples - 1)
          {
            newC.R *= 0.2f;
            newC.G *= 0.2f;
            newC.B *= 0.2f;
            newC.A *= 0.2f;
          }
          else if (i is 1 or Samples - 2 || j is 1 or Samples - 2)
          {
            newC.R *= 0.5f;
            newC.G *= 0.5f;
            newC.B *= 0.5f;
            newC.A *= 0.5f;
          }

          texLock.SetPixel(i, j, newC);
        }
      }
    }

    // Draw picture.
    var graph = context.Context.Graphics;

    var oldMode = graph.ImageInterpolation;
    // Interpolation is turned off so the tiny texture scales up as blocks. The previous mode is
    // restored afterwards so later drawing on the shared graphics is not affected.
    graph.ImageInterpolation = ImageInterpolation.None;

    graph.DrawImage(_texture, context.Frame.AdjustSides(-2));

    graph.ImageInterpolation = oldMode;
  }
}
