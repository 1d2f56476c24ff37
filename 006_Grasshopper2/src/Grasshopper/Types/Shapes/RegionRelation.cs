/*
 * Classifies containment in a region, separating outer and inner boundaries and holes.
 */
namespace Grasshopper.Types.Shapes
{
    public enum RegionRelation
    {
        Outside,
        Inside,
        OnOuter,
        OnInner,
        InHole
    }
}
