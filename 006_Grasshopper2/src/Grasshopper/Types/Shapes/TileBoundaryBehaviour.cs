/*
 * How tiling treats the boundary: exceed, retract or trim.
 */
namespace Grasshopper.Types.Shapes
{
    public enum TileBoundaryBehaviour
    {
        Exceed,
        Retract,
        Trim
    }
}
