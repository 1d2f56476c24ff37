/*
 * Sweep closure options: open, closed or implied, with fixed integer values.
 */
namespace SurfaceComponents.Freeform
{
    public enum GhSweepClosed
    {
        Open = 0,
        Closed = 1,
        Implied = 2
    }
}
