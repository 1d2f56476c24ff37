using System;

using Grasshopper2.Types.Functions;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

/// <summary>
/// A <see cref="ValueShader"/> which passes the return value of a reference shader into a <see cref="Func{T, TResult}"/>.
/// Multiple <see cref="DelegateValueShader"/> instances can be chained together with the <see cref="_basis"/> variable.
/// </summary>
public class DelegateValueShader : ValueShader
{
   /// <summary>
   /// Applied to every value produced by the basis shader, after that shader has been evaluated.
   /// </summary>
   private readonly Func<float, float> _method;
   private readonly ValueShader       _basis;

   /// <summary>
   /// Initializes a new instance of the <see cref="DelegateValueShader"/> class.
   /// </summary>
   /// <param name="basis">Input <see cref="ValueShader"/> to evaluate.</param>
   /// <param name="method">Method to evaluate.</param>
   public DelegateValueShader(ValueShader basis, Func<float, float> method)
   {
      // Both arguments are required, so neither field is ever null in ValueAt.
      _method = method ?? throw new ArgumentNullException(nameof(method));
      _basis  = basis  ?? throw new ArgumentNullException(nameof(basis));
   }

   /// <inheritdoc />
   public override float ValueAt(Ray ray, IObjectStack stack)
   {
      float value = _basis.ValueAt(ray, stack);
      return _method.Invoke(value);
   }
}
