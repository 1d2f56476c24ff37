/*
 * Names the handle behaviours used by standard functions.
 */
namespace Grasshopper.Types.Functions.Standard
{
    public enum HandleType
    {
        Natural,
        Planar,
        Smooth,
        Sharp
    }
}
