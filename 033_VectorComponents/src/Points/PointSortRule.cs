/*
 * Lists orders for points: by one coordinate either way, by coordinate sum, or by distance to the
 * mean of all points, with None as value 0.
 */
using System.Linq;
using Grasshopper2.UI;

namespace VectorComponents.Points
{
    public enum PointSortRule
    {
        None,

        [UiName("Minimum X"), UiInfo("Point with the lowest x-coordinate.")]
        MinX,

        [UiName("Minimum Y"), UiInfo("Point with the lowest y-coordinate.")]
        MinY,

        [UiName("Minimum Z"), UiInfo("Point with the lowest z-coordinate.")]
        MinZ,


        [UiName("Maximum X"), UiInfo("Point with the highest x-coordinate.")]
        MaxX,

        [UiName("Maximum Y"), UiInfo("Point with the highest y-coordinate.")]
        MaxY,

        [UiName("Maximum Z"), UiInfo("Point with the highest z-coordinate.")]
        MaxZ,


        /// <summary>
        /// Example: (1,2,3) scores 6 and (4,0,0) scores 4, so (4,0,0) comes first.
        /// </summary>
        [UiName("Combined X+Y+Z"), UiInfo("Point with the lowest (x+y+z) coordinates.")]
        CombinedXYZ,


        [UiName("Nearest"), UiInfo("Point nearest to the average of all points.")]
        Nearest,

        [UiName("Furthest"), UiInfo("Point furthest away from the average of all points.")]
        Furthest,
    }
}
