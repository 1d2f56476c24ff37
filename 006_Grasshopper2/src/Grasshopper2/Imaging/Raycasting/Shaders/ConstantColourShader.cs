using Eto.Drawing;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

/// <summary>
/// Returns the same colour regardless of intersection point.
/// </summary>
public sealed class ConstantColourShader : ColourShader
{
   /// <summary>
   /// Passed through ResolveColour on every sample, so this colour can still combine with what lies
   /// behind it.
   /// </summary>
   private readonly Color _colour;

   /// <summary>
   /// Initializes a new instance of the <see cref="ConstantColourShader"/> class.
   /// </summary>
   /// <param name="colour"></param>
   public ConstantColourShader(Color colour)
   {
      _colour = colour;
   }

   /// <inheritdoc />
   public override Color ColourAt(Ray ray, IObjectStack stack) => ResolveColour(_colour, ray, stack);
}
