/*
 * Two zoom thresholds, detailed and standard.
 */
namespace Grasshopper.UI
{
    public enum ZoomThreshold
    {
        Detailed,
        Standard
    }
}
