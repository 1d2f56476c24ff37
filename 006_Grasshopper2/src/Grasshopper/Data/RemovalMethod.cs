/*
 * Tells ITwig removal methods whether a true or a false test removes an item.
 */
namespace Grasshopper.Data
{
    public enum RemovalMethod
    {
        RemoveWhenTrue,
        RemoveWhenFalse
    }
}
