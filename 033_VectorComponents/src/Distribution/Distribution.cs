/*
 * Defines three enums that serve as pick lists, each member labelled through Grasshopper2.UI
 * attributes with a name, a description and a colour name. Two list noise and sequence options,
 * one for 3D and one for spheres, and the third says how a radial grid unit is read. Every value
 * is set explicitly, so an integer cast to one of these enums keeps its meaning only while these
 * numbers stay fixed.
 */
#region Usings

using Grasshopper2.UI;

#endregion

namespace VectorComponents.Distribution
{
    #region Type enums

    /// <summary>
    /// Values are grouped by family: 0 to 2 for the noise mixtures, 10 for the sequence, and 21 to
    /// 25 for the lattices with 24 unused. A new member can therefore join a family without
    /// renumbering the others.
    /// </summary>
    public enum NoiseType3D
    {
        [UiName("White Noise")]
        [UiInfo("Fully random white noise.")]
        [UiTint("Gray0")]
        WhiteNoise = 0,

        [UiName("Calamine Blue")]
        [UiInfo("A mixture of mostly white and a little blue noise.")]
        [UiTint("Blue 2")]
        CalamineBlue = 1,

        [UiName("Mazarine Blue")]
        [UiInfo("A mixture of some white and some blue noise.")]
        [UiTint("Blue 3")]
        MazarineBlue = 2,

        [UiName("Van der Corput")]
        [UiInfo("Van der Corput sequence")]
        [UiTint("Cyan 6")]
        VanDerCorput = 10,

        [UiName("Hexagonal 1")]
        [UiInfo("Hexagonal (AAA stacking)")]
        [UiTint("Yellow 5")]
        Hexagonal1 = 21,

        [UiName("Hexagonal 2")]
        [UiInfo("Hexagonal Face-Centered Cubic (ABCABC stacking)")]
        [UiTint("Yellow 6")]
        Hexagonal2 = 22,

        [UiName("Hexagonal 3")]
        [UiInfo("Hexagonal Face-Centered Cubic (ABCABC stacking)")]
        [UiTint("Yellow 7")]
        Hexagonal3 = 23,

        [UiName("Body-Centered Cubic")]
        [UiInfo("Body-Centered Cubic")]
        [UiTint("Orange 6")]
        BodyCenteredCubic = 25
    }

    /// <summary>
    /// Values 0 to 2 and their names match NoiseType3D, so a cast between the two enums maps the
    /// noise members one to one. Value 10 is VanDerCorput in one and Kogan in the other, and 20
    /// exists only here.
    /// </summary>
    public enum NoiseTypeSphere
    {
        [UiName("White Noise")]
        [UiInfo("Fully random white noise.")]
        [UiTint("Gray0")]
        WhiteNoise = 0,

        [UiName("Calamine Blue")]
        [UiInfo("A mixture of mostly white and a little blue noise.")]
        [UiTint("Blue 2")]
        CalamineBlue = 1,

        [UiName("Mazarine Blue")]
        [UiInfo("A mixture of some white and some blue noise.")]
        [UiTint("Blue 3")]
        MazarineBlue = 2,

        [UiName("Kogan Spiral")]
        [UiInfo("Points placed along a spherical spiral.")]
        [UiTint("Cyan 6")]
        Kogan = 10,

        [UiName("Fibonacci")]
        [UiInfo("Fibonacci")]
        [UiTint("Lime 6")]
        Fibonacci = 20
    }

    /// <summary>
    /// Length is 0, which makes it default(RadialUnitMetric), the value an unset field of this type
    /// holds.
    /// </summary>
    public enum RadialUnitMetric
    {
        [UiInfo("The unit value controls the spacing between adjacent circles in the grid.")]
        [UiTint("Teal8")]
        Length=0,

        [UiInfo("The unit value controls the area of each grid cell.")]
        [UiTint("Orange8")]
        Area=1
    }
    #endregion
}
