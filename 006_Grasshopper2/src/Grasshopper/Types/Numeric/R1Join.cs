/*
 * Internal join modes, with None as the zero default.
 */
namespace Grasshopper.Types.Numeric
{
    internal enum R1Join
    {
        None,
        Encapsulated,
        Extended
    }
}
