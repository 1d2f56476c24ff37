/*
 * Classifies a constraint node as the origin, fixed, or free.
 */
using Grasshopper.Doc;

namespace Grasshopper.Types.Constraints
{
    public enum NodeType
    {
        Origin,
        Fixed,
        Free
    }
}
