/*
 * Names the ways a flat boundary of 6, 8, 10 or 12 edges is split into a cap by interior edges;
 * the word gives the size of the boundary.
 */
using Grasshopper2.UI;
using Rhino.Geometry;
using GH = Grasshopper2;

namespace MeshComponents.Polytopes
{
    /// <summary>
    /// Options for 2D topology caps.
    /// </summary>
    public enum CapTopology
    {
        /// <summary>
        /// One diagonal splits the hexagon into 2 faces, which matches the suffix.
        /// </summary>
        [UiName("Hexagon 2"), UiInfo("A hexagonal boundary with a single diagonal edge.")]
        Hexagon2,

        [UiName("Hexagon 3"), UiInfo("A hexagonal boundary with three spokes connecting a central point. This looks like the isometric view of a cube.")]
        Hexagon3,

        [UiName("Hexagon 4"), UiInfo("A hexagonal boundary with four spokes connecting a central line. This looks a bit like the perspective view of a cube.")]
        Hexagon4,

        /// <summary>
        /// Two non-crossing chords leave 3 regions, while the two crossing diagonals of Octagon4
        /// leave 4.
        /// </summary>
        [UiName("Octagon 3"), UiInfo("An octogonal boundary with two diagonal lines connecting mirror opposite points.")]
        Octagon3,

        [UiName("Octagon 4"), UiInfo("An octogonal boundary with two crossing diagonals which meet at a central point.")]
        Octagon4,

        [UiName("Octagon 6"), UiInfo("An octogonal boundary with six spokes connecting a pair of consecutive central lines.")]
        Octagon6,

        /// <summary>
        /// Three parallel chords cut the decagon into 4 strips.
        /// </summary>
        [UiName("Decagon 4"), UiInfo("A decagonal boundary with three parallel lines connecting mirror opposite points.")]
        Decagon4,

        /// <summary>
        /// Five spokes from the centre give 5 faces.
        /// </summary>
        [UiName("Decagon 5"), UiInfo("A decagonal boundary with five radial spokes connecting a central point.")]
        Decagon5,

        [UiName("Decagon 6"), UiInfo("Two parallel and one perpendicular spoke connecting mirror opposite points.")]
        Decagon6,

        /// <summary>
        /// The boundary has twelve points, and its four spokes frame a central square face.
        /// </summary>
        [UiName("Dodecagon 9"), UiInfo("Two pairs of two parallel spokes create a square in the centre.")]
        Dodecagon9
    }
}
