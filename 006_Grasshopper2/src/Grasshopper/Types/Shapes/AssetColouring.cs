/*
 * Colouring modes for assets, with None as the zero default.
 */
namespace Grasshopper.Types.Shapes
{
    public enum AssetColouring
    {
        None,
        Colour,
        Grey,
        Light,
        Drab,
        Dark,
        Custom
    }
}
