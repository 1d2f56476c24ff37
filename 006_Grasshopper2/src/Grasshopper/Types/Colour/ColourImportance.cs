/*
 * Ranks colours as primary, secondary or obscure, numbered from one.
 */
namespace Grasshopper.Types.Colour
{
    public enum ColourImportance
    {
        Primary = 1,
        Secondary = 2,
        Obscure = 3
    }
}
