using Grasshopper2.UI;

namespace SurfaceComponents.Boxes
{
    /// <summary>
    /// Values are grouped in numbered bands (10, 20, 40, 100), and the members inside each band
    /// count up from its start. Inserting a member inside a band shifts every later value in that
    /// band.
    /// </summary>
    [UiName("Box Property")]
    public enum BoxProp
    {
        [UiName("Plane"), UiInfo("The base plane of the box."), UiTint("Cyan 5")]
        Plane = 10,
        [UiName("X Interval"), UiInfo("The size interval along the plane X direction."), UiTint("Cyan 6")]
        IntervalX, // -> The size interval along the plane X direction.
        [UiName("Y Interval"), UiInfo("The size interval along the plane Y direction."), UiTint("Cyan 7")]
        IntervalY, // -> The size interval along the plane Y direction.
        [UiName("Z Interval"), UiInfo("The size interval along the plane Z direction."), UiTint("Cyan 8")]
        IntervalZ, // -> The size interval along the plane Z direction.

        [UiName("Diagonal"), UiInfo("The vector connecting the bottom-front-left corner of the box with the top-back-right corner."), UiTint("Teal 5")]
        Diagonal = 20,
        [UiName("Centroid"), UiInfo("The point exactly in the middle of the box."), UiTint("Teal 6")]
        Centroid,
        [UiName("Lowest Corner"), UiInfo("The box corner with the lowest Z-coordinate."), UiTint("Teal 7")]
        Lowest,
        [UiName("Highest Corner"), UiInfo("The box corner with the highest Z-coordinate."), UiTint("Teal 8")]
        Highest,

        [UiName("Width"), UiInfo("The signed size of the box in the plane X direction."), UiTint("Yellow 7")]
        Width = 40, // -------> The signed size of the box in the plane X direction.
        [UiName("Depth"), UiInfo("The signed size of the box in the plane Y direction."), UiTint("Yellow 8")]
        Depth, // ------------> The signed size of the box in the plane Y direction.
        [UiName("Height"), UiInfo("The signed size of the box in the plane Z direction."), UiTint("Yellow 9")]
        Height, // -----------> The signed size of the box in the plane Z direction.

        [UiName("Perimeter"), UiInfo("The total length of all box edges."), UiTint("Orange 7")]
        Perimeter, // -------> The total length of all box edges.

        /// <summary>
        /// Area starts a new band at 100, so Volume is 101 and Degeneracy is 105.
        /// </summary>
        [UiName("Area"), UiInfo("The signed area of the box in square units."), UiTint("Orange 8")]
        Area = 100, // ------> The signed area of the box in square units.
        [UiName("Volume"), UiInfo("The signed volume of the box in square units."), UiTint("Orange 9")]
        Volume,

        [UiName("Smallest Size"), UiInfo("The signed length of the narrowest box dimension."), UiTint("Pink 7")]
        SmallestSize, // --> The signed length of the narrowest box dimension.
        [UiName("Biggest Size"), UiInfo("The signed length of the widest box dimension."), UiTint("Pink 8")]
        BiggestSize, // ---> The signed length of the widest box dimension.

        [UiName("Invergency"), UiInfo("The number of decreasing size intervals of the box."), UiTint("Red 7")]
        Invergency, // -> The number of decreasing size intervals of the box.
        [UiName("Degeneracy"), UiInfo("The number of degenerate dimensions of the box."), UiTint("Red 8")]
        Degeneracy // -> The number of degenerate dimensions of the box.
    }
}
