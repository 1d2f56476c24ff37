/*
 * Maps the value of a basis shader through a Function object, evaluating in double and casting the
 * result back to float; both arguments must be non-null.
 */
using System;
using Grasshopper.Types.Functions;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public class EquationValueShader : ValueShader
    {
        private readonly Function _function;
        private readonly ValueShader _basis;

        /// <inheritdoc />
        public EquationValueShader(ValueShader basis, Function function)
        {
            _basis = basis ?? throw new ArgumentNullException(nameof(basis));
            _function = function ?? throw new ArgumentNullException(nameof(function));
        }

        /// <inheritdoc />
        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            float basis = _basis.ValueAt(ray, stack);
            double y = _function.Y(basis);
            // A NaN from the function returns the untouched basis value, so NaN is never produced
            // by the mapping step.
            if (double.IsNaN(y)) {
                return basis;
            }
            return (float)y;
        }
    }
}
