/*
 * Names the standard attributes used by graphs.
 */
namespace Grasshopper.Types.Graphs
{
    public enum StandardAttribute
    {
        Size,
        Tint,
        Icon,
        Dash,
        Cost,
        Wait
    }
}
