/*
 * Three indexing options; Null is zero, so an unset value means Null.
 */
namespace Grasshopper.Data
{
    public enum PathsIndexing
    {
        Null,
        Throw,
        Implied,
    }
}
