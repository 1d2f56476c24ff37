/*
 * Post-processes another value shader: each ray is evaluated by the basis shader and that value is
 * passed through a caller-supplied float function. Both arguments are required and throw
 * ArgumentNullException when null.
 */
using System;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public class DelegateValueShader : ValueShader
    {
        private readonly Func<float, float> _method;
        private readonly ValueShader _basis;

        /// <inheritdoc />
        public DelegateValueShader(ValueShader basis, Func<float, float> method)
        {
            _method = method ?? throw new ArgumentNullException(nameof(method));
            _basis = basis ?? throw new ArgumentNullException(nameof(basis));
        }

        /// <inheritdoc />
        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            float basis = _basis.ValueAt(ray, stack);
            return _method(basis);
        }
    }
}
