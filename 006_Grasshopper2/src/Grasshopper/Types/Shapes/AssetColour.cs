/*
 * Colour slots for asset parts: person slots follow None from 1, and machine slots start at 20.
 */
namespace Grasshopper.Types.Shapes
{
    public enum AssetColour
    {
        // Person:
        None,
        Skin,
        Hair,
        Suit,
        Garb,
        Shoe,
        Pant,
        Gear,
        Pack,
        Gamp,

        // Machine
        Body = 20,
        BodyLoud,
        Tyre,
        Rims,
        Trim,
        Gilt,
        Pane,
        LampFore,
        LampRear
    }
}
