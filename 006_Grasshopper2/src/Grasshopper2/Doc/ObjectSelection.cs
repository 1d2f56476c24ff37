/*
 * Two-state selection flag: Unselected is 0 and the default, Selected is 1.
 */
namespace Grasshopper2.Doc
{
    public enum ObjectSelection
    {
        Unselected,
        Selected
    }
}
