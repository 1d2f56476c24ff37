using System;

using Grasshopper2.Types.Functions;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

/// <summary>
/// A <see cref="ValueShader"/> which passes the return value of a reference shader into an <see cref="Function"/>.
/// Multiple <see cref="EquationValueShader"/> instances can be chained together with the <see cref="_basis"/> variable.
/// </summary>
public class EquationValueShader : ValueShader
{
   private readonly Function  _function;
   private readonly ValueShader _basis;

   /// <summary>
   /// Initializes a new instance of the <see cref="EquationValueShader"/> class.
   /// </summary>
   /// <param name="basis"><see cref="ValueShader"/> to evaluate.</param>
   /// <param name="function"><see cref="Function"/> to evaluate.
   /// If the function does not define a value for a given input, the input
   /// value yields the same result as a bypass.</param>
   public EquationValueShader(ValueShader basis, Function function)
   {
      _basis    = basis    ?? throw new ArgumentNullException(nameof(basis));
      _function = function ?? throw new ArgumentNullException(nameof(function));
   }

   /// <inheritdoc />
   public override float ValueAt(Ray ray, IObjectStack stack)
   {
      float input = _basis.ValueAt(ray, stack);
      // When the function returns NaN for this input, the input is passed through unchanged
      // instead of propagating NaN.
      double output = _function.Y(input);

      if (double.IsNaN(output)) return input;
      return (float) output;
   }
}
