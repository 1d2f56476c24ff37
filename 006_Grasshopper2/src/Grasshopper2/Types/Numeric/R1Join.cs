/*
 * Three join options, numbered implicitly, with None as the zero default.
 */
namespace Grasshopper2.Types.Numeric;

enum R1Join
{
    None,
    Encapsulated,
    Extended
}
