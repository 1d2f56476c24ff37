/*
 * Defines three named options; None is zero, so it is the default value.
 */
namespace SurfaceComponents.Freeform
{
    public enum GhSweepMiter
    {
        None,
        Trimmed,
        Untrimmed
    }
}
