namespace Grasshopper2.Types.Shapes;

/// <summary>Region definitions for asset colouring.</summary>
public enum AssetColour
{
    /// <summary>Don't tint the region at all.</summary>
    None = 0,

    /// <summary>Human skin.</summary>
    Skin = 1,

    /// <summary>Human hair.</summary>
    Hair = 2,

    /// <summary>Human suit.</summary>
    Suit = 3,

    /// <summary>Human garb.</summary>
    Garb = 4,

    /// <summary>Human shoe.</summary>
    Shoe = 5,

    /// <summary>Human pant.</summary>
    Pant = 6,

    /// <summary>Human gear.</summary>
    Gear = 7,

    /// <summary>Human pack.</summary>
    Pack = 8,

    /// <summary>Human gamp.</summary>
    Gamp = 9,

    /// <summary>Body colour.</summary>
    Body = 20,

    /// <summary>Body-loud colour.</summary>
    BodyLoud = 21,

    /// <summary>Tyre colour.</summary>
    Tyre = 22,

    /// <summary>Rims colour.</summary>
    Rims = 23,

    /// <summary>Trim colour.</summary>
    Trim = 24,

    /// <summary>Giltwork colour.</summary>
    Gilt = 25,

    /// <summary>Pane tint.</summary>
    Pane = 26,

    /// <summary>Front lamp tint.</summary>
    LampFore = 27,

    /// <summary>Rear lamp tint.</summary>
    LampRear = 28
}
