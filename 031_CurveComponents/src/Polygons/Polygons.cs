/*
 * Declares option sets for polygon work: a catalogue of named paper sizes, the shape of a polyarc
 * segment, and the properties that can be read from a rectangle. The enums hold no logic.
 * Grasshopper2 UI attributes attach names, descriptions and tints, and the numeric layout of each
 * enum is what a maintainer has to preserve.
 */
using Grasshopper2.UI;

namespace CurveComponents.Polygons;

/// <summary>
/// Values are implicit and follow declaration order: FourA0 = 0, A0 = 2, B0 = 8, P1 = 14, and
/// Letter = 20 through Ledger = 26. Inserting a size anywhere shifts every later number, so any
/// code that converts these members to or from integers must be checked.
/// </summary>
public enum PaperSize
{
    [UiName("4A0")]
    [UiInfo("Four times as large as A0.")]
    [UiTint("Green 8")]
    FourA0,

    [UiName("2A0")]
    [UiInfo("Twice as large as A0.")]
    [UiTint("Green 8")]
    TwoA0,

    [UiInfo("A-system base size with an area of one square metre.")]
    [UiTint("Green 8")]
    A0,

    [UiInfo("Half the size of A0.")]
    [UiTint("Green 8")]
    A1,

    [UiInfo("Half the size of A1.")]
    [UiTint("Green 8")]
    A2,

    [UiInfo("Standard large page size in most of the civilised world.")]
    [UiTint("Green 8")]
    A3,

    [UiInfo("Standard small page size in most of the civilised world.")]
    [UiTint("Green 8")]
    A4,

    [UiInfo("Half the size of A4.")]
    [UiTint("Green 8")]
    A5,

    /// <summary>
    /// Each paper family shares one tint: Green 8 for the A sizes, Cyan 8 for the B sizes (values 8
    /// to 13), Orange 8 for the P sizes and Pink 8 for the US sizes.
    /// </summary>
    [UiInfo("B-system base size with a width of exactly one metre.")]
    [UiTint("Cyan 8")]
    B0,

    [UiInfo("Half the size of B0, with a height of exactly one metre.")]
    [UiTint("Cyan 8")]
    B1,

    [UiInfo("Half the size of B1, with a width of exactly half a metre.")]
    [UiTint("Cyan 8")]
    B2,

    [UiInfo("Half the size of B2, with a height of exactly half a metre.")]
    [UiTint("Cyan 8")]
    B3,

    [UiInfo("Half the size of B3, with a width of exactly a quarter of a metre.")]
    [UiTint("Cyan 8")]
    B4,

    [UiInfo("Half the size of B4, with a height of exactly a quarter of a metre.")]
    [UiTint("Cyan 8")]
    B5,

    [UiInfo("Canadian metric standard of ANSI-D.")]
    [UiTint("Orange 8")]
    P1,

    [UiInfo("Canadian metric standard of ANSI-C.")]
    [UiTint("Orange 8")]
    P2,

    [UiInfo("Canadian metric standard of ANSI-B.")]
    [UiTint("Orange 8")]
    P3,

    [UiInfo("Canadian metric standard of ANSI-A.")]
    [UiTint("Orange 8")]
    P4,

    [UiInfo("Canadian metric standard, roughly half the size of P4 but with a different W:H ratio.")]
    [UiTint("Orange 8")]
    P5,

    [UiInfo("Canadian metric standard, roughly half the size of P5 but with a different W:H ratio.")]
    [UiTint("Orange 8")]
    P6,

    /// <summary>
    /// The US sizes from here to Ledger set only a display name and a tint, with no UiInfo
    /// description.
    /// </summary>
    [UiName("US Letter")]
    [UiTint("Pink 8")]
    Letter,

    [UiName("US Half Letter")]
    [UiTint("Pink 8")]
    HalfLetter,

    [UiName("US Government Letter")]
    [UiTint("Pink 8")]
    GovLetter,

    [UiName("US Junior Legal")]
    [UiTint("Pink 8")]
    JuniorLegal,

    [UiName("US Government Legal")]
    [UiTint("Pink 8")]
    GovLegal,

    [UiName("US Legal")]
    [UiTint("Pink 8")]
    Legal,

    [UiName("US Ledger")]
    [UiTint("Pink 8")]
    Ledger,
}

/// <summary>
/// Line is 0 and Arc is 1 by declaration order, so Line is also default(PolyarcType).
/// </summary>
[UiName("Polyarc Segment Type")]
[UiInfo("The type of curve shape for a polyarc segment.")]
public enum PolyarcType
{
    [UiInfo("Linear segment between vertices.")]
    [UiTint("Gray 9")]
    Line,

    [UiInfo("Tangent circular segment between vertices.")]
    [UiTint("Orange 9")]
    Arc,
}

/// <summary>
/// Values are grouped by tens. The tens digit gives the kind of property and the units digit gives
/// its place in the group: vertices in the 10s, edges in the 20s, midpoints in the 30s, diagonals
/// in the 40s, medians in the 50s, sizes and domains in the 60s, plane data in the 90s and metrics
/// in the 100s. For example, MidCD = 32 gives 32 / 10 = 3, the midpoint group, and 32 % 10 = 2, its
/// third member. No member is 0.
/// </summary>
[UiName("Rectangle Property")]
public enum RecProperty
{
    /// <summary>
    /// The vertex, edge and midpoint groups share the order A, B, C, D, so VertexC = 12, EdgeCD =
    /// 22 and MidCD = 32 all end in 2.
    /// </summary>
    [UiName("Vertex A")]
    [UiInfo("The first corner point of the rectangle.")]
    [UiTint("Blue 8")]
    VertexA = 10,

    [UiName("Vertex B")]
    [UiInfo("The second corner point of the rectangle.")]
    [UiTint("Blue 8")]
    VertexB = 11,

    [UiName("Vertex C")]
    [UiInfo("The third corner point of the rectangle.")]
    [UiTint("Blue 8")]
    VertexC = 12,

    [UiName("Vertex D")]
    [UiInfo("The fourth corner point of the rectangle.")]
    [UiTint("Blue 8")]
    VertexD = 13,

    [UiName("Edge AB")]
    [UiInfo("The rectangle edge connecting vertices A and B.")]
    [UiTint("Cyan 8")]
    EdgeAB = 20,

    [UiName("Edge BC")]
    [UiInfo("The rectangle edge connecting vertices B and C.")]
    [UiTint("Cyan 8")]
    EdgeBC = 21,

    [UiName("Edge CD")]
    [UiInfo("The rectangle edge connecting vertices C and D.")]
    [UiTint("Cyan 8")]
    EdgeCD = 22,

    [UiName("Edge DA")]
    [UiInfo("The rectangle edge connecting vertices D and A.")]
    [UiTint("Cyan 8")]
    EdgeDA = 23,

    [UiName("Middle AB")]
    [UiInfo("The point halfway between vertices A and B.")]
    [UiTint("Blue 7")]
    MidAB = 30,

    [UiName("Middle BC")]
    [UiInfo("The point halfway between vertices B and C.")]
    [UiTint("Blue 7")]
    MidBC = 31,

    [UiName("Middle CD")]
    [UiInfo("The point halfway between vertices C and D.")]
    [UiTint("Blue 7")]
    MidCD = 32,

    [UiName("Middle DA")]
    [UiInfo("The point halfway between vertices D and A.")]
    [UiTint("Blue 7")]
    MidDA = 33,

    /// <summary>
    /// The two diagonals set no UiTint, unlike every other member of this enum.
    /// </summary>
    [UiName("Diagonal AC")]
    [UiInfo("The diagonal line connecting vertices A and C.")]
    DiagonalAC = 40,

    [UiName("Diagonal BD")]
    [UiInfo("The diagonal line connecting vertices B and D.")]
    DiagonalBD = 41,

    /// <summary>
    /// Per the UiInfo texts, the medians join pairs from the midpoint group: MedianVertical runs
    /// from MidAB (30) to MidCD (32), and MedianHorizontal from MidDA (33) to MidBC (31).
    /// </summary>
    [UiName("Median Vertical")]
    [UiInfo("The line connecting the middles of edges AB and CD.")]
    [UiTint("Green 7")]
    MedianVertical = 50,

    [UiName("Median Horizontal")]
    [UiInfo("The line connecting the middles of edges AD and BC.")]
    [UiTint("Green 7")]
    MedianHorizontal = 51,

    [UiName("Width")]
    [UiInfo("The unsigned width of the rectangle along the plane X-direction.")]
    [UiTint("Yellow 9")]
    Width = 60,

    [UiName("Height")]
    [UiInfo("The unsigned height of the rectangle along the plane Y-direction.")]
    [UiTint("Yellow 9")]
    Height = 61,

    [UiName("X Domain")]
    [UiInfo("The interior interval along the plane X-direction.")]
    [UiTint("Yellow 8")]
    XDomain = 62,

    [UiName("Y Domain")]
    [UiInfo("The interior interval along the plane Y-direction.")]
    [UiTint("Yellow 8")]
    YDomain = 63,

    [UiName("Centre")]
    [UiInfo("The point at the centre of mass for the rectangle.")]
    [UiTint("Teal 8")]
    Centre = 90,

    [UiName("Origin")]
    [UiInfo("The point at the origin of the plane.")]
    [UiTint("Teal 8")]
    Origin = 91,

    [UiName("Normal")]
    [UiInfo("The normal vector of the plane.")]
    [UiTint("Teal 8")]
    Normal = 92,

    [UiName("Plane")]
    [UiInfo("The underlying plane of the rectangle.")]
    [UiTint("Teal 8")]
    Plane = 93,

    [UiName("Area")]
    [UiInfo("The area of the triangle in square units.")]
    [UiTint("Orange 8")]
    Area = 100,

    [UiName("Perimeter")]
    [UiInfo("The perimeter (or length) of the triangle in linear units.")]
    [UiTint("Orange 8")]
    Perimeter = 101,

    [UiName("Ratio")]
    [UiInfo("The ratio of the shortest edge divided by the longest edge.")]
    [UiTint("Orange 8")]
    Ratio = 102,
}
