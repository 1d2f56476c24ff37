using Grasshopper.Types.Numeric;

namespace Grasshopper.Imaging.Raycasting
{
    /// <summary>
    /// Base class for calculating scalar values for Rays.
    /// </summary>
    /// <since>2.0</since>
    public abstract class ValueShader
    {
        #region Methods
        /// <summary>
        /// Calculates the value of this shader for the specified ray.
        /// </summary>
        /// <param name="ray">The ray for which to calculate a value.</param>
        /// <param name="stack">An active object stack to use for calculating the ray.</param>
        /// <returns>A floating-point value, whose range is determined by the shader.</returns>
        /// <since>2.0</since>
        public abstract float ValueAt(Ray ray, IObjectStack stack);
        #endregion Methods

        #region Conversions
        /// <summary>
        /// Implicitly converts a float value into a <see cref="Shaders.ConstantValueShader"/> class.
        /// </summary>
        /// <param name="value">The value to use in a new ConstantValueShader instance.</param>
        /// <returns>A new ConstantValueShader instance.</returns>
        /// <since>2.0</since>
        public static implicit operator ValueShader(float value)
        {
            // Any float can be passed where a ValueShader is expected, and each conversion
            // allocates a new constant shader.
            return new Shaders.ConstantValueShader(value);
        }
        #endregion Conversions

        #region Functions
        /// <summary>
        /// Flips incoming values so 2x limit == 0 indefinitely in both directions.
        /// </summary>
        /// <param name="value">The value to flip.</param>
        /// <param name="limit">The limit above which to flip.</param>
        /// <returns>A value between zero and limit.</returns>
        /// <since>2.0</since>
        protected float Flip(float value, float limit)
        {
            // The modulo keeps the sign of the value, so negative inputs are shifted up into [0,
            // 2*limit) before mirroring. For example, with limit 1 the value -0.5 becomes 1.5,
            // which mirrors to 0.5.
            value %= 2.0f * limit;
            // A limit of zero makes the modulo return NaN.
            if (value < 0) value += 2.0f * limit;
            if (value > limit) value = 2.0f * limit - value;
            return value;
        }
        /// <summary>
        /// Flips incoming values so 2x limit == 0 indefinitely in both directions.
        /// </summary>
        /// <param name="value">The value to flip.</param>
        /// <param name="limit">The limit above which to flip.</param>
        /// <returns>A value between zero and limit.</returns>
        /// <since>2.0</since>
        protected double Flip(double value, double limit)
        {
            // The double overload behaves the same as the float one: 3.2 with limit 1 gives 1.2,
            // which mirrors to 0.8.
            value %= 2.0 * limit;
            if (value < 0) value += 2.0 * limit;
            if (value > limit) value = 2.0 * limit - value;
            return value;
        }
        #endregion Functions

        #region Transforms
        /// <summary>
        /// Creates a new <see cref="Shaders.ValueShaderTransform"/> instance for another value shader, which translates all output.
        /// </summary>
        /// <param name="dx">The translation distance along the X axis.</param>
        /// <param name="dy">The translation distance along the Y axis.</param>
        /// <returns>A new ValueShaderTransform instance.</returns>
        /// <since>2.0</since>
        public ValueShader Translate(double dx, double dy)
        {
            // Each call wraps the shader in a new transform object and leaves this instance
            // unchanged.
            return new Shaders.ValueShaderTransform(this, Transform2D.Move(dx, dy));
        }
        /// <summary>
        /// Creates a new <see cref="Shaders.ValueShaderTransform"/> instance for another value shader, which scales all output.
        /// </summary>
        /// <param name="sx">The distance to scale along the X axis.</param>
        /// <param name="sy">The distance to scale along the Y axis.</param>
        /// <returns>A new ValueShaderTransform instance.</returns>
        /// <since>2.0</since>
        public ValueShader Dilate(double sx, double sy)
        {
            return new Shaders.ValueShaderTransform(this, Transform2D.Scale(sx, sy));
        }
        /// <summary>
        /// Creates a new <see cref="Shaders.ValueShaderTransform"/> instance for another value shader, which rotates all output.
        /// </summary>
        /// <param name="angle">The angle to use for rotation.</param>
        /// <returns>A new ValueShaderTransform instance.</returns>
        /// <since>2.0</since>
        public ValueShader Rotate(Angle angle)
        {
            return new Shaders.ValueShaderTransform(this, Transform2D.Rotate(angle));
        }
        /// <summary>
        /// Creates a new <see cref="Shaders.ValueShaderTransform"/> instance for another value shader, which applies a transform.
        /// </summary>
        /// <param name="transform">The transform to use.</param>
        /// <returns>A new ValueShaderTransform instance.</returns>
        public ValueShader Transform(Transform2D transform)
        {
            return new Shaders.ValueShaderTransform(this, transform);
        }
        #endregion Transforms
    }
}
