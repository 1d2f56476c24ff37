namespace Grasshopper2.Imaging.Raycasting.Shaders;

/// <summary>
/// Returns the same value raw everywhere.
/// </summary>
public sealed class ConstantValueShader : ValueShader
{
   /// <summary>
   /// Returned as is for every ray. The basis shader and the object stack are ignored.
   /// </summary>
   private readonly float _value;

   /// <summary>
   /// Initializes a new instance of the <see cref="ConstantValueShader"/> class.
   /// </summary>
   /// <param name="value"></param>
   public ConstantValueShader(float value)
   {
      _value = value;
   }

   /// <inheritdoc />
   public override float ValueAt(Ray ray, IObjectStack stack) => _value;
}
