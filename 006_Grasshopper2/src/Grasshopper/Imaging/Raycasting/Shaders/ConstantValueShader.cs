/*
 * Returns the same float for every ray, ignoring the ray position and the object stack entirely.
 */
#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class ConstantValueShader : ValueShader
    {
        private readonly float _value;

        /// <inheritdoc />
        public ConstantValueShader(float value)
        {
            _value = value;
        }

        /// <inheritdoc />
        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            return _value;
        }
    }
}
