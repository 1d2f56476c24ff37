namespace Grasshopper2.Types.Linguistic;

/// <summary>Finer regional grouping of geography.</summary>
public enum LanguageRegion
{
#region Africa, 0-99

    /// <summary>Africa.</summary>
    Africa = 0,

    /// <summary>Central Africa.</summary>
    CentralAfrica = 1,

    /// <summary>Eastern Africa.</summary>
    EasternAfrica = 2,

    /// <summary>Northern Africa.</summary>
    NorthernAfrica = 3,

    /// <summary>Southern Africa.</summary>
    SouthernAfrica = 4,

    /// <summary>Western Africa.</summary>
    WesternAfrica = 5,

#endregion
#region Americas, 100-199

    /// <summary>Americas.</summary>
    Americas = 100,

    /// <summary>Caribbean.</summary>
    Caribbean = 101,

    /// <summary>Central America.</summary>
    CentralAmerica = 102,

    /// <summary>North America.</summary>
    NorthAmerica = 103,

    /// <summary>South America.</summary>
    SouthAmerica = 104,

#endregion
#region Asia, 200-299

    /// <summary>Asia.</summary>
    Asia = 200,

    /// <summary>Central Asia.</summary>
    CentralAsia = 201,

    /// <summary>Eastern Asia.</summary>
    EasternAsia = 202,

    /// <summary>Southern Asia.</summary>
    SouthernAsia = 203,

    /// <summary>South-Eastern Asia.</summary>
    SouthEasternAsia = 204,

    /// <summary>Western Asia.</summary>
    WesternAsia = 205,

#endregion
#region Europe, 300-399

    /// <summary>Europe.</summary>
    Europe = 300,

    /// <summary>Eastern Europe.</summary>
    EasternEurope = 301,

    /// <summary>Northern Europe.</summary>
    NorthernEurope = 302,

    /// <summary>Southern Europe.</summary>
    SouthernEurope = 303,

    /// <summary>Western Europe.</summary>
    WesternEurope = 304,

#endregion
#region Oceania, 400-499

    /// <summary>Oceania.</summary>
    Oceania = 400,

    /// <summary>Australia and New Zealand.</summary>
    Australia = 401,

    /// <summary>Melanesia.</summary>
    Melanesia = 402,

    /// <summary>Micronesia.</summary>
    Micronesia = 403,

    /// <summary>Polynesia.</summary>
    Polynesia = 404

#endregion
}
