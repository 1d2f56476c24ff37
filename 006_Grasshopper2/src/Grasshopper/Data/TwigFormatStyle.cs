/*
 * Layout choice for ITwig.Format and ITree.ToString; Topology is the zero default.
 */
namespace Grasshopper.Data
{
    public enum TwigFormatStyle
    {
        Topology,
        Array,
        List,
    }
}
