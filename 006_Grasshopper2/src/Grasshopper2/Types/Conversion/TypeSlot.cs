/*
 * Seven type groupings, numbered explicitly from zero to six in declared order.
 */
namespace Grasshopper2.Types.Conversion;

/// <summary>Grouping of types.</summary>
enum TypeSlot
{
    Primary = 0,
    Secondary = 1,
    Curves = 2,
    Surfaces = 3,
    Geometry = 4,
    Exotic = 5,
    NonStandard = 6,
}
