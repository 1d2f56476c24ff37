/*
 * Selects the point a sequence is cycled to start from: an extreme coordinate, the angle at each
 * point, or the distance to the mean point, while None keeps the order.
 */
using System.Linq;
using Grasshopper2.UI;

namespace VectorComponents.Points
{
    public enum CycleRule
    {
        [UiInfo("No cycling is performed."), UiTint("Gray 9")]
        None,

        [UiName("Minimum X"), UiInfo("Point with the lowest x-coordinate."), UiTint("Red 7")]
        MinX,

        [UiName("Minimum Y"), UiInfo("Point with the lowest y-coordinate."), UiTint("Green 7")]
        MinY,

        [UiName("Minimum Z"), UiInfo("Point with the lowest z-coordinate."), UiTint("Blue 7")]
        MinZ,


        [UiName("Maximum X"), UiInfo("Point with the highest x-coordinate."), UiTint("Red 9")]
        MaxX,

        [UiName("Maximum Y"), UiInfo("Point with the highest y-coordinate."), UiTint("Green 9")]
        MaxY,

        [UiName("Maximum Z"), UiInfo("Point with the highest z-coordinate."), UiTint("Blue 9")]
        MaxZ,


        [UiName("Sharpest"), UiInfo("Point with the smallest angle between both adjacent edges."), UiTint("Yellow 9")]
        Sharpest,

        [UiName("Flattest"), UiInfo("Point with the largest angle between both adjacent edges."), UiTint("Yellow 8")]
        Flattest,


        /// <summary>
        /// Values 1 to 6 line up with PointSortRule but later ones do not; Nearest is 10 here and 8
        /// there, so converting between the two enums by integer mixes up rules.
        /// </summary>
        [UiName("Furthest"), UiInfo("Point furthest away from the average of all points."), UiTint("Pink 8")]
        Furthest,

        [UiName("Nearest"), UiInfo("Point nearest to the average of all points."), UiTint("Indigo 8")]
        Nearest,
    }
}
