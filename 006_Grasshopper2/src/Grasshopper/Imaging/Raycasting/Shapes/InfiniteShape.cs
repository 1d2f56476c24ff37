namespace Grasshopper.Imaging.Raycasting.Shapes
{
    using OverlapKind = Overlap;
    /// <summary>
    /// Provides a Shape-derived class that does not constrain its universal existence at all (i.e. "infinity").
    /// </summary>
    /// <since>2.0</since>
    public sealed class InfiniteShape : Shape
    {
        #region Properties
        /// <summary>
        /// Returns <see cref="Box.Infinite"/>
        /// </summary>
        public override Box Bounds => Box.Infinite;
        #endregion Properties

        #region Methods
        /// <summary>
        /// Returns true if a point lies inside or on the boundary of this shape.
        /// </summary>
        /// <param name="x">The X coordinate of the point to test.</param>
        /// <param name="y">The Y coordinate of the point to test.</param>
        /// <returns>True if the point is coincident with the shape, false otherwise.</returns>
        /// <since>2.0</since>
        public override bool IsCoincident(double x, double y)
        {
            // Every point counts as inside, so every box overlaps totally.
            return true;
        }
        /// <summary>
        /// Determine box position with respect to this infinite shape : <see cref="Overlap"/>
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public override Overlap Overlap(Box box)
        {
            return OverlapKind.Total;
        }
        #endregion Methods
    }
}
