namespace Grasshopper.Imaging.Raycasting
{
    /// <summary>
    /// Base class for defining arbitrary geometric shapes.
    /// </summary>
    /// <since>2.0</since>
    public abstract class Shape
    {
        #region Methods
        /// <summary>
        /// Returns true if a point lies inside or on the boundary of this shape.
        /// </summary>
        /// <param name="x">The X coordinate of the point to test.</param>
        /// <param name="y">The Y coordinate of the point to test.</param>
        /// <returns>True if the point is coincident with the shape, false otherwise.</returns>
        /// <since>2.0</since>
        public abstract bool IsCoincident(double x, double y);
        /// <summary>
        /// Gets the bounding <see cref="Box"/> of this shape.
        /// </summary>
        /// <since>2.0</since>
        public abstract Box Bounds { get; }
        /// <summary>
        /// Determine the relative position of a box with respect to this shape.
        /// Boxes can be:
        /// <list type="bullet">
        /// <item>Entirely inside, resulting in Total</item>
        /// <item>Entirely outside, resulting in None</item>
        /// <item>Touching or just crossing the boundary, resulting in Partial</item>
        /// </list>
        /// We are separating the <c>IsCoincident()</c> and <c>Overlap()</c> methods for both conceptual
        /// clarity and performance reasons.
        /// </summary>
        /// <param name="box">The box to test.</param>
        /// <returns>Overlap.Total if the box is inside this shape, Overlap.None if the box is outside this shape, and Overlap.Partial otherwise.</returns>
        /// <since>2.0</since>
        public abstract Overlap Overlap(Box box);
        #endregion Methods

        /// <summary>
        /// Abstract base with only a protected constructor, so instances come only from derived
        /// shapes such as the disc, quad, polygon, path and infinite shapes.
        /// </summary>
        protected Shape() { }
    }
}
