/*
 * Five document states, valued in declaration order with Active at zero.
 */
namespace Grasshopper.Doc
{
    public enum DocumentState
    {
        Active,
        Inactive,
        Inert,
        Closing,
        Closed
    }
}
