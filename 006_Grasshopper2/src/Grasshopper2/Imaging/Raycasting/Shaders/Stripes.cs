/*
 * Alternates two shaders in stripes along the rotated x axis, with separate widths for each
 * colour. The pattern repeats with period width0 + width1.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public sealed class Stripes : ColourShader
    {
        private readonly ColourShader _colour0;
        private readonly ColourShader _colour1;
        private readonly double _width0;
        private readonly double _width1;
        private readonly Transform2D _transform;

        public Stripes(ColourShader colour0, ColourShader colour1, Types.Numeric.Angle angle, int width)
            : this(colour0, colour1, angle, width, width) { }

        public Stripes(ColourShader colour0, ColourShader colour1, Types.Numeric.Angle angle, int width0, int width1)
        {
            _colour0 = colour0;
            _colour1 = colour1;
            _transform = Transform2D.Rotate(angle);
            _width0 = width0;
            _width1 = width1;
        }

        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            _transform.Apply(ray.X, ray.Y, out double x, out double _);

            Color c;
            // With widths 3 and 5 the period is 8. x = 10 wraps to 2 and takes colour0, while x =
            // 13 wraps to 5 and takes colour1.
            if (x.Wrap(0d, _width0 + _width1) < _width0)
                c = _colour0.ColourAt(ray, stack);
            else
                c = _colour1.ColourAt(ray, stack);

            return c;
        }
    }
}
