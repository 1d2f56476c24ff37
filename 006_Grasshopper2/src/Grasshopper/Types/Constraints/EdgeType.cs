/*
 * Shape of a constraint edge: none, line, circle or arc.
 */
using Grasshopper.Doc;

namespace Grasshopper.Types.Constraints
{
    public enum EdgeType
    {
        None,
        Line,
        Circle,
        Arc
    }
}
