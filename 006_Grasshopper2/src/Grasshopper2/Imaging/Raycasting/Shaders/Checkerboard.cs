/*
 * Alternates between two colour shaders in a grid of cells sized sizeX by sizeY, optionally
 * rotated. The ray position is transformed into cell units, and the parity of the resulting pixel
 * indices picks which child to evaluate. The child receives the original ray, so it sees
 * untransformed coordinates.
 */
using Eto.Drawing;

using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class Checkerboard : ColourShader
{
   private readonly ColourShader _colour0;
   private readonly ColourShader _colour1;
   private readonly Transform2D _transform;

   public Checkerboard(ColourShader colour0, ColourShader colour1, int size)
      : this(colour0, colour1, size, size)
   {
   }

   public Checkerboard(ColourShader colour0, ColourShader colour1, int sizeX, int sizeY)
   {
      _transform = Transform2D.Scale(1.0 / sizeX, 1.0 / sizeY);
      _colour0 = colour0;
      _colour1 = colour1;
   }

   public Checkerboard(ColourShader colour0, ColourShader colour1, int size, Angle angle)
      : this(colour0, colour1, size, size, angle)
   {
   }

   public Checkerboard(ColourShader colour0, ColourShader colour1, int sizeX, int sizeY, Angle angle)
   {
      _transform = Transform2D.Chain(Transform2D.Rotate(angle), Transform2D.Scale(1.0 / sizeX, 1.0 / sizeY));
      _colour0 = colour0;
      _colour1 = colour1;
   }

   public override Color ColourAt(Ray ray, IObjectStack stack)
   {
      _transform.Apply(ray.X, ray.Y, out double x, out double y);
      var rst = new Ray(x, y, ray.Index);

      // Cells whose x and y indices sum to an even number take _colour0. For example, cell (2,3)
      // sums to 5 and takes _colour1. A negative odd sum gives a remainder of -1, which also
      // selects _colour1.
      int sum = rst.PixelX + rst.PixelY;
      Color colour;
      if (sum % 2 == 0)
         colour = _colour0.ColourAt(ray, stack);
      else
         colour = _colour1.ColourAt(ray, stack);

      return colour;
   }
}
