/*
 * Chooses which axis, if any, remeshing keeps symmetric about; None is value 0, and X, Y and Z
 * follow as 1 to 3.
 */
using Grasshopper2.UI;
using Rhino.Geometry;

namespace MeshComponents.Modifiers
{
    public enum QuadRemeshSymmetry
    {
        [UiInfo("No symmetry is enforced during remeshing."), UiTint("Gray 9")]
        None,

        [UiName("X Axis"), UiInfo("Symmetry around the X axis."), UiTint("Red 8")]
        X,

        [UiName("Y Axis"), UiInfo("Symmetry around the Y axis."), UiTint("Green 8")]
        Y,

        [UiName("Z Axis"), UiInfo("Symmetry around the Z axis."), UiTint("Blue 8")]
        Z
    }
}
