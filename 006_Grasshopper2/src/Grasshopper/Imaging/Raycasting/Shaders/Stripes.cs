/*
 * Colour shader alternating two shaders in stripes. The ray's X is rotated by the angle and
 * wrapped into one period of width0 plus width1.
 */
using Eto.Drawing;
using Grasshopper.Types.Numeric;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class Stripes : ColourShader
  {
    private readonly ColourShader _colour0;
    private readonly ColourShader _colour1;
    private readonly double _width0;
    private readonly double _width1;
    private readonly Transform2D _transform;

    public Stripes(ColourShader colour0, ColourShader colour1, Angle angle, int width) : this(colour0, colour1, angle, width, width)
    { }

    public Stripes(ColourShader colour0, ColourShader colour1, Angle angle, int width0, int width1)
    {
      _colour0 = colour0;
      _colour1 = colour1;
      _transform = Transform2D.Rotate(angle);
      _width0 = width0;
      _width1 = width1;
    }

    public override Color ColourAt(Ray ray, IObjectStack stack)
    {
      _transform.Apply(ray.X, ray.Y, out var x, out _);

      Color colour;
      // For example, widths 3 and 5 give a period of 8. A rotated x of 10 wraps to 2, which is
      // below 3, so colour0 is used.
      if (Maths.Wrap(x, 0, (_width0 + _width1)) < _width0)
        colour = _colour0.ColourAt(ray, stack);
      else
        colour = _colour1.ColourAt(ray, stack);

      return colour;
    }
  }
}
