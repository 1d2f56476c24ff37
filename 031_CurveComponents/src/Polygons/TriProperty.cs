/*
 * Lists each quantity that can be read off a triangle with corners A, B and C: points, lines,
 * angles, centres, numeric measures and yes/no classifications. Every member carries Grasshopper2
 * UI attributes that give it a display name, a tooltip text and a colour tint, so the enum can be
 * shown as a pick list. Members are numbered in blocks of ten, one block per kind of result.
 * Within a block, the units digit follows the order A, B, C, or AB, BC, CA for edges.
 */
using System.Linq;
using Grasshopper2.UI;

namespace CurveComponents.Polygons
{
    /// <summary>
    /// Display name for the enum as a whole; each member below has its own name, tooltip and tint.
    /// </summary>
    [UiName("Triangle Property")]
    public enum TriProperty
    {
        /// <summary>
        /// Vertices start the numbering at 10. Because every value is explicit, inserting or
        /// reordering members leaves each other member's integer unchanged.
        /// </summary>
        [UiName("Vertex A"), UiInfo("The first corner point of the triangle."), UiTint("Blue 8")]
        VertexA = 10,
        [UiName("Vertex B"), UiInfo("The second corner point of the triangle."), UiTint("Blue 8")]
        VertexB = 11,
        [UiName("Vertex C"), UiInfo("The third corner point of the triangle."), UiTint("Blue 8")]
        VertexC = 12,

        /// <summary>
        /// Edge units digits 0 to 2 follow the cycle AB, BC, CA. The two edges chosen by length
        /// take 3 and 4 and a lighter Cyan 7 tint, the same 8-versus-7 split the angle block uses
        /// for its smallest and largest members.
        /// </summary>
        [UiName("Edge AB"), UiInfo("The triangle edge connecting vertices A and B."), UiTint("Cyan 8")]
        EdgeAB = 20,
        [UiName("Edge BC"), UiInfo("The triangle edge connecting vertices B and C."), UiTint("Cyan 8")]
        EdgeBC = 21,
        [UiName("Edge CA"), UiInfo("The triangle edge connecting vertices C and A."), UiTint("Cyan 8")]
        EdgeCA = 22,
        [UiName("Edge Shortest"), UiInfo("The shortest edge in the triangle."), UiTint("Cyan 7")]
        ShortestEdge = 23,
        [UiName("Edge Longest"), UiInfo("The longest edge in the triangle."), UiTint("Cyan 7")]
        LongestEdge = 24,


        /// <summary>
        /// Midpoints use Blue 7, one shade off the Blue 8 vertex points, since both blocks yield
        /// points.
        /// </summary>
        [UiName("Middle AB"), UiInfo("The point halfway between vertices A and B."), UiTint("Blue 7")]
        MidAB = 30,
        [UiName("Middle BC"), UiInfo("The point halfway between vertices B and C."), UiTint("Blue 7")]
        MidBC = 31,
        [UiName("Middle CA"), UiInfo("The point halfway between vertices C and A."), UiTint("Blue 7")]
        MidCA = 32,

        /// <summary>
        /// The block for angles: for example, AngleC = 42 combines tens digit 4 for angles with
        /// units digit 2 for the third vertex.
        /// </summary>
        [UiName("Angle A"), UiInfo("The angle of the triangle at vertex A."), UiTint("Pink 8")]
        AngleA = 40,
        [UiName("Angle B"), UiInfo("The angle of the triangle at vertex B."), UiTint("Pink 8")]
        AngleB = 41,
        [UiName("Angle C"), UiInfo("The angle of the triangle at vertex C."), UiTint("Pink 8")]
        AngleC = 42,

        [UiName("Angle Smallest"), UiInfo("The angle of the sharpest corner."), UiTint("Pink 7")]
        SmallestAngle = 43,
        [UiName("Angle Largest"), UiInfo("The angle of the flattest corner."), UiTint("Pink 7")]
        LargestAngle = 44,

        /// <summary>
        /// The four line families from 50 to 80 all use Green but step the shade down from 8 to 5,
        /// so each family keeps its own tint.
        /// </summary>
        [UiName("Altitude A"), UiInfo("The line connecting vertex A with its projection onto the opposite edge."), UiTint("Green 8")]
        AltitudeA = 50,
        [UiName("Altitude B"), UiInfo("The line connecting vertex B with its projection onto the opposite edge."), UiTint("Green 8")]
        AltitudeB = 51,
        [UiName("Altitude C"), UiInfo("The line connecting vertex C with its projection onto the opposite edge."), UiTint("Green 8")]
        AltitudeC = 52,

        [UiName("Median A"), UiInfo("The median line connecting vertex A with the middle of the opposite edge."), UiTint("Green 7")]
        MedianA = 60,
        [UiName("Median B"), UiInfo("The median line connecting vertex B with the middle of the opposite edge."), UiTint("Green 7")]
        MedianB = 61,
        [UiName("Median C"), UiInfo("The median line connecting vertex C with the middle of the opposite edge."), UiTint("Green 7")]
        MedianC = 62,

        [UiName("Bisector A"), UiInfo("The line bisecting the angle at vertex A, running to the opposite edge."), UiTint("Green 6")]
        BiSectorA = 70,
        [UiName("Bisector B"), UiInfo("The line bisecting the angle at vertex B, running to the opposite edge."), UiTint("Green 6")]
        BiSectorB = 71,
        [UiName("Bisector C"), UiInfo("The line bisecting the angle at vertex C, running to the opposite edge."), UiTint("Green 6")]
        BiSectorC = 72,

        /// <summary>
        /// Unlike the altitude, median and bisector families, which are indexed by vertex,
        /// perpendiculars are indexed by edge, following the edge cycle AB, BC, CA.
        /// </summary>
        [UiName("Perpendicular AB"), UiInfo("The line perpendicular to edge AB from its middle, running to the nearest other edge."), UiTint("Green 5")]
        PerpendicularAB = 80,
        [UiName("Perpendicular BC"), UiInfo("The line perpendicular to edge BC from its middle, running to the nearest other edge."), UiTint("Green 5")]
        PerpendicularBC = 81,
        [UiName("Perpendicular CA"), UiInfo("The line perpendicular to edge CA from its middle, running to the nearest other edge."), UiTint("Green 5")]
        PerpendicularCA = 82,


        /// <summary>
        /// The four centre points occupy 90 to 93 and share one Teal 8 tint.
        /// </summary>
        [UiName("Areacentre"), UiInfo("The point at the centre of mass for the triangle, where the three medians meet."), UiTint("Teal 8")]
        AreaCentre = 90,
        [UiName("Orthocentre"), UiInfo("The point of intersection of the three altitude lines."), UiTint("Teal 8")]
        OrthoCentre = 91,
        [UiName("Incentre"), UiInfo("The point of intersection of the three angle bisectors, and the centre of the inscribed circle."), UiTint("Teal 8")]
        InCentre = 92,
        [UiName("Circumcentre"), UiInfo("The centre point of the circumscribed circle of this triangle."), UiTint("Teal 8")]
        CircumCentre = 93,

        /// <summary>
        /// Area and Perimeter are the only plain numeric measures and make up the 100 block.
        /// </summary>
        [UiName("Area"), UiInfo("The area of the triangle in square units."), UiTint("Orange 8")]
        Area = 100,
        [UiName("Perimeter"), UiInfo("The perimeter (or length) of the triangle in linear units."), UiTint("Orange 8")]
        Perimeter = 101,


        /// <summary>
        /// The yes/no states run contiguously from 110 to 115 under one Yellow 9 tint. For a
        /// non-degenerate triangle, exactly one of Acute, Right and Obtuse holds.
        /// </summary>
        [UiName("Acute"), UiInfo("The state describing whether all angles are less than 90 degrees."), UiTint("Yellow 9")]
        Acute = 110,
        [UiName("Right"), UiInfo("The state describing whether one of the angles is exactly 90 degrees."), UiTint("Yellow 9")]
        Right = 111,
        [UiName("Obtuse"), UiInfo("The state describing whether one of the angles is more than 90 degrees."), UiTint("Yellow 9")]
        Obtuse = 112,


        /// <summary>
        /// Scalene, Isosceles and Equilateral continue the same block at 113 rather than opening a
        /// new block at 120.
        /// </summary>
        [UiName("Scalene"), UiInfo("The state describing whether all edges have different lengths."), UiTint("Yellow 9")]
        Scalene = 113,
        [UiName("Isosceles"), UiInfo("The state describing whether two edges have identical lengths."), UiTint("Yellow 9")]
        Isosceles = 114,
        [UiName("Equilateral"), UiInfo("The state describing whether all edges have identical lengths."), UiTint("Yellow 9")]
        Equilateral = 115,
    }
}
