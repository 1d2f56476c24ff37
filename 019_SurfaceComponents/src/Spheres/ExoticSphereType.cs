/*
 * Lists the sphere representations that can be chosen, and attaches a name, an info text and a
 * tint to each. The values are grouped by range and tint: 1 to 4 are single surfaces (Lime), 10 to
 * 30 are breps (Cyan), 40 to 45 are meshes (Blue) and 51 is a SubD (Grape). Any code that stores
 * or casts these integers depends on these exact values.
 */
using Grasshopper2.UI;

namespace SurfaceComponents.Spheres
{
    public enum ExoticSphereType
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 is not a named member.
        /// </summary>
        [UiName("Sphere"), UiInfo("Primitive sphere type defined by an equatorial plane and a radius."), UiTint("Lime2")]
        Sphere = 1,
        [UiName("Revolution"), UiInfo("A surface of revolution sweeping a 180-degree arc through a full circle."), UiTint("Lime3")]
        SurfaceRevolution = 2,
        [UiName("Rational"), UiInfo("A NURBS surface with weighted control points."), UiTint("Lime4")]
        SurfaceRational = 3,
        [UiName("Sampled"), UiInfo("A NURBS surface without weighted control points."), UiTint("Lime5")]
        SurfaceSampled = 4,
        [UiName("Baseball"), UiInfo("Two similar faces fitted together to form a sphere."), UiTint("Cyan2")]
        BrepBaseBall = 10,
        [UiName("Beachball"), UiInfo("Wedge shaped faces from the poles to the equator."), UiTint("Cyan3")]
        BrepWedges = 20,
        [UiName("Quad Surface"), UiInfo("The six faces of a cube projected onto the sphere."), UiTint("Cyan4")]
        BrepPoly6 = 30,
        /// <summary>
        /// The mesh values 40, 41 and 45 leave gaps, so new mesh kinds can fit within this range.
        /// </summary>
        [UiName("Tetrahedral Mesh"), UiInfo("The four faces of a tetrahedron projected onto the sphere."), UiTint("Blue2")]
        MeshPoly4 = 40,
        [UiName("Quad Mesh"), UiInfo("The six faces of a tetrahedron projected onto the sphere."), UiTint("Blue3")]
        MeshPoly6 = 41,
        [UiName("Icosahedral Mesh"), UiInfo("The twenty faces of an icosahedron projected onto the sphere."), UiTint("Blue4")]
        MeshPoly20 = 45,
        [UiName("Quad SubD"), UiInfo("Six subdivided, quadrangular faces projected onto the sphere."), UiTint("Grape3")]
        SubDPoly6 = 51
    }
}
