/*
 * Samples the wrapped value shader at ray coordinates moved through a 2D transform, so the basis
 * field appears transformed. The ray index and stack are passed through as received.
 */
namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public sealed class ValueShaderTransform : ValueShaderModifier
    {
        private readonly Transform2D _transform;

        public ValueShaderTransform(ValueShader basisShader, Transform2D transform)
            : base(basisShader)
        {
            _transform = transform;
        }

        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            _transform.Apply(ray.X, ray.Y, out double x, out double y);

            return _basis.ValueAt(new Ray(x, y, ray.Index), stack);
        }
    }
}
