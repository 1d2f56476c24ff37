namespace Grasshopper.Imaging.Raycasting
{
   /// <summary>
   /// Stores a ColourShader with a corresponding Shape.
   /// </summary>
   /// <since>2.0</since>
   public sealed class ShapeShaderPair
   {
      #region Constructors
      /// <summary>
      /// Creates a new instance of the ShapeShaderPair class.
      /// </summary>
      /// <param name="shape">The shape of the shader, cannot be null.</param>
      /// <param name="shader">The parent shader to use, cannot be null.</param>
      /// <exception cref="System.ArgumentNullException">When either <paramref name="shape"/> or <paramref name="shader"/> are null.</exception>
      /// <since>2.0</since>
      public ShapeShaderPair(Shape shape, ColourShader shader)
      {
         // The shader is checked before the shape, so when both are null the exception names the
         // shader.
         Shader = shader ?? throw new System.ArgumentNullException(nameof(shader));
         // Both members are read-only and never null after construction, so callers can use them
         // without checks.
         Shape = shape ?? throw new System.ArgumentNullException(nameof(shape));
      }
      #endregion Constructors

      #region Properties
      /// <summary>
      /// Gets the ColourShader used by this pair.
      /// </summary>
      /// <value>A <see cref="ColourShader"/> instance to use.</value>
      /// <since>2.0</since>
      public ColourShader Shader { get; }
      /// <summary>
      /// Gets the Shape used by this pair.
      /// </summary>
      /// <value>A <see cref="Shape"/> instance to use.</value>
      /// <since>2.0</since>
      public Shape Shape { get; }
      #endregion Properties
   }
}
