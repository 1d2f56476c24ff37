/*
 * Five topology classes, valued in declaration order from Empty at zero.
 */
namespace Grasshopper.Doc
{
    public enum GraphTopology
    {
        Empty,
        Singleton,
        Convex,
        Concave,
        Disjoint
    }
}
