/*
 * Says whether a constraint constant holds a number or a point.
 */
using Grasshopper.Doc;

namespace Grasshopper.Types.Constraints
{
    public enum ConstantType
    {
        Number,
        Point
    }
}
