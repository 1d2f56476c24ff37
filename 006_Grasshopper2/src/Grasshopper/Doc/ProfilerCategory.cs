/*
 * Four profiler categories, valued in declaration order from zero.
 */
namespace Grasshopper.Doc
{
    public enum ProfilerCategory
    {
        Collection,
        Processing,
        Computing,
        DisplayCaching
    }
}
