/*
 * Chooses how a palette merge treats colliding entries, from throwing to prompting.
 */
namespace Grasshopper.Types.Colour
{
    public enum PaletteMergeBehaviour
    {
        Throw,
        OmitCollisions,
        UseFirst,
        UseLast,
        Average,
        Prompt
    }
}
