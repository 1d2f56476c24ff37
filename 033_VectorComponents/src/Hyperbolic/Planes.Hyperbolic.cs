/*
 * Declares PoincareLine with three cases, implicitly numbered 0, 1 and 2.
 */
namespace VectorComponents.Hyperbolic
{
    public enum PoincareLine
    {
        Pointlike,
        Linelike,
        Arclike
    }
}
