/*
 * Defines two named options, Local (value zero, the default) and Global (one).
 */
namespace SurfaceComponents.Freeform
{
    public enum GhSweepBlendType
    {
        Local,
        Global
    }
}
