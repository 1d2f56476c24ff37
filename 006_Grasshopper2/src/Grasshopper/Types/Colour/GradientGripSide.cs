using System.Linq;

namespace Grasshopper.Types.Colour
{
    /// <summary>
    /// Says which neighbour a gradient grip takes its colour from.
    /// </summary>
    public enum GradientGripSide
    {
        /// <summary>
        /// Grip inherits colour from its left or right neighbour.
        /// </summary>
        Both,
        /// <summary>
        /// Grip inherits colour from its left neighbour.
        /// </summary>
        Left,
        /// <summary>
        /// Grip inherits colour from its right neighbour.
        /// </summary>
        Right
    }
}
