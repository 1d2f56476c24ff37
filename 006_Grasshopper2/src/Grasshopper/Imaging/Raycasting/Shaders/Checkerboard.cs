using Grasshopper.Types.Colour;
using Grasshopper.Types.Numeric;
using Eto.Drawing;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    /// <summary>
    /// The checkerboard shader alternates between two colour shaders in a grid formation.
    /// </summary>
    public sealed class Checkerboard : ColourShader
    {
        private readonly ColourShader _colour0;
        private readonly ColourShader _colour1;
        private readonly Transform2D _transform;

        /// <summary>
        /// Initialises a new instance of the <see cref="Checkerboard"/> class.
        /// </summary>
        /// <param name="colour0">Shader to apply to even tiles.</param>
        /// <param name="colour1">Shader to apply to odd tiles.</param>
        /// <param name="size">Tile size.</param>
        public Checkerboard(ColourShader colour0, ColourShader colour1, int size)
            : this(colour0, colour1, size, size)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Checkerboard"/> class.
        /// </summary>
        /// <param name="colour0">Shader to apply to even tiles.</param>
        /// <param name="colour1">Shader to apply to odd tiles.</param>
        /// <param name="sizeX">Width of tiles.</param>
        /// <param name="sizeY">Height of tiles.</param>
        public Checkerboard(ColourShader colour0, ColourShader colour1, int sizeX, int sizeY)
        {
            // Scaling by the reciprocal of the tile size turns one tile into one unit. For
            // example, sizeX=8 maps x=20 to 2.5. A size of zero gives an infinite scale.
            _transform = Transform2D.Scale(1.0 / sizeX, 1.0 / sizeY);
            _colour0 = colour0;
            _colour1 = colour1;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Checkerboard"/> class.
        /// </summary>
        /// <param name="colour0">Shader to apply to even tiles.</param>
        /// <param name="colour1">Shader to apply to odd tiles.</param>
        /// <param name="size">Tile size.</param>
        /// <param name="angle">Angle.</param>
        public Checkerboard(ColourShader colour0, ColourShader colour1, int size, Angle angle)
            : this(colour0, colour1, size, size, angle)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Checkerboard"/> class.
        /// </summary>
        /// <param name="colour0">Shader to apply to even tiles.</param>
        /// <param name="colour1">Shader to apply to odd tiles.</param>
        /// <param name="sizeX">Width of tiles.</param>
        /// <param name="sizeY">Height of tiles.</param>
        /// <param name="angle">Angle.</param>
        public Checkerboard(ColourShader colour0, ColourShader colour1, int sizeX, int sizeY, Angle angle)
        {
            // The rotation is chained before the scale, so tiles are sized along the rotated axes.
            _transform = Transform2D.Chain(
                Transform2D.Rotate(angle),
                Transform2D.Scale(1.0 / sizeX, 1.0 / sizeY)
            );
            _colour0 = colour0;
            _colour1 = colour1;
        }

        /// <inheritdoc />
        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            _transform.Apply(ray.X, ray.Y, out double tx, out double ty);
            // The transformed coordinates are wrapped in a Ray only to read its pixel indices. The
            // child shaders still receive the original ray.
            var tray = new Ray(tx, ty, ray.Index);
            int tx0 = tray.PixelX;
            int ty0 = tray.PixelY;
            Color colour;
            // Tile parity decides the colour: an even sum of the tile indices selects colour0.
            if ((tx0 + ty0) % 2 == 0) {
                colour = _colour0.ColourAt(ray, stack);
            }
            else {
                colour = _colour1.ColourAt(ray, stack);
            }
            return colour;
        }
    }
}
