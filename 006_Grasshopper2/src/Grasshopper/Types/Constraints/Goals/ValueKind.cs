/*
 * Says whether a goal value is a number, coordinate or expression.
 */
using Grasshopper.Doc;

namespace Grasshopper.Types.Constraints.Goals
{
    public enum ValueKind
    {
        Number,
        Coordinate,
        Expression
    }
}
