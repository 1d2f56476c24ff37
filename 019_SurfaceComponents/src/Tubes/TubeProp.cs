/*
 * Names the properties that can be read from a tube, grouped by numeric range: 1 to 3 are
 * geometry, 10 to 15 are radii, 20 to 23 are lengths, 40 and 41 are area and volume, and 100 to
 * 105 are yes/no shape tests. The gaps between groups leave room to add members without
 * renumbering. Values start at 1, so the default 0 is not a named property.
 */
using Grasshopper2.UI;

namespace SurfaceComponents.Tubes
{
    /// <summary>
    /// This attribute gives the enum type itself a display name, alongside the per-member
    /// attributes.
    /// </summary>
    [UiName("Tube Property")]
    public enum TubeProp
    {
        [UiInfo("The base plane of the box."), UiTint("Cyan 5")]
        Plane = 1,

        [UiInfo("The axial line of the tube, starting at the plane origin."), UiTint("Cyan 6")]
        Axis = 2,

        [UiInfo("The profile curve which is swept around the axis."), UiTint("Cyan 7")]
        Profile = 3,

        [UiName("Radius Lower Inner"), UiInfo("The radius at the tube inner edge on the base plane."), UiTint("Teal 4")]
        RadiusLowerInner = 10,

        [UiName("Radius Lower Outer"), UiInfo("The radius at the tube outer edge on the base plane."), UiTint("Teal 5")]
        RadiusLowerOuter = 11,

        [UiName("Radius Upper Inner"), UiInfo("The radius at the tube inner edge at the height."), UiTint("Teal 6")]
        RadiusUpperInner = 12,

        [UiName("Radius Upper Outer"), UiInfo("The radius at the tube outer edge at the height."), UiTint("Teal 7")]
        RadiusUpperOuter = 13,

        /// <summary>
        /// According to their info texts, the minimum and maximum compare only the two outer radii
        /// and ignore the inner ones.
        /// </summary>
        [UiName("Minimum Radius"), UiInfo("The smaller of the two outer radii."), UiTint("Teal 8")]
        MinimumRadius = 14,

        [UiName("Maximum Radius"), UiInfo("The larger of the two outer radii."), UiTint("Teal 9")]
        MaximumRadius = 15,

        [UiInfo("The signed height of the tube."), UiTint("Yellow 6")]
        Height = 20,

        [UiInfo("The unsigned length of the side of the tube."), UiTint("Yellow 7")]
        Slant = 21,

        /// <summary>
        /// Wall is measured parallel to the base plane, while PerpWall is measured between the
        /// outer surfaces. When the side is slanted, the two measures differ.
        /// </summary>
        [UiInfo("The thickness of the tube wall measured parallel with the base plane."), UiTint("Yellow 8")]
        Wall = 22,

        [UiName("Wall (Perpendicular)"), UiInfo("The thickness of the tube wall measured perpendicularly between the outer surfaces."), UiTint("Yellow 9")]
        PerpWall = 23,

        [UiInfo("The signed area of the box in square units."), UiTint("Orange 7")]
        Area = 40,

        [UiInfo("The signed volume of the box in square units."), UiTint("Orange 8")]
        Volume = 41,

        /// <summary>
        /// According to their info texts, the cone, cylinder and trunc tests sort tubes by whether
        /// a radius is zero and whether the two radii are equal.
        /// </summary>
        [UiName("Line-like"), UiInfo("Whether the tube lacks any width."), UiTint("Violet3")]
        LineLike = 100,

        [UiName("Cone-like"), UiInfo("Whether the tube has one zero radius and one non-zero radius."), UiTint("Violet4")]
        ConeLike = 101,

        [UiName("Cylinder-like"), UiInfo("Whether the tube has two identical non-zero radii."), UiTint("Violet5")]
        CylinderLike = 102,

        [UiName("Trunc-like"), UiInfo("Whether the tube has two different non-zero radii."), UiTint("Violet6")]
        TruncLike = 103,

        [UiName("Solid"), UiInfo("Whether the tube wall thickness exceeds both radii."), UiTint("Violet7")]
        Solid = 104,

        [UiName("Shell"), UiInfo("Whether the tube wall thickness equals zero."), UiTint("Violet7")]
        Shell = 105
    }
}
