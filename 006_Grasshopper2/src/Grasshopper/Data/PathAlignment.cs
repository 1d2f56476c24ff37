/*
 * Leading or trailing choice, taken by ITree.WithSimplifiedPaths as its options.
 */
namespace Grasshopper.Data
{
    public enum PathAlignment
    {
        Leading,
        Trailing,
    }
}
