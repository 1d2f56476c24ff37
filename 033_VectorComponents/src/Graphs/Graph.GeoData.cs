/*
 * Gives the option lists for loading a road network: attributes to attach, road parts to include,
 * a sample city, the country source and the speed unit. The internal RoadCategory mirrors RoadPart
 * value for value, so a plain cast moves between the public choice and the internal category. Only
 * RoadCountryOption and RoadSpeedUnit have a zero member, and in both it is the automatic or none
 * choice. Every other enum here starts at 1, so its default value names no member.
 */
#region Usings

using Grasshopper2.UI;

#endregion

namespace VectorComponents.Graphs
{
    /// <summary>
    /// Speed members take 1 to 3 and text members take 10 to 14. The three speed members differ
    /// only in unit, and each description gives 'Speed' as its key.
    /// </summary>
    [UiName("Road Attribute")]
    public enum RoadAttribute
    {
        [UiName("Speed (km/h)")]
        [UiInfo("Speed limit in kilometres per hour, stored as 'Speed'. In the Netherlands this requires a locally downloaded speed limit file.")]
        SpeedKilometresPerHour = 1,

        [UiName("Speed (mi/h)")]
        [UiInfo("Speed limit in miles per hour, stored as 'Speed'. In the Netherlands this requires a locally downloaded speed limit file.")]
        SpeedMilesPerHour = 2,

        [UiName("Speed (m/s)")]
        [UiInfo("Speed limit in metres per second, stored as 'Speed'. In the Netherlands this requires a locally downloaded speed limit file.")]
        SpeedMetresPerSecond = 3,

        [UiName("Kind")]
        [UiInfo("Road part, such as 'Street' or 'Cycle Path', stored as 'Kind'.")]
        Kind = 10,

        [UiName("Street")]
        [UiInfo("Street name, stored as 'Street'.")]
        Street = 11,

        [UiName("Road Number")]
        [UiInfo("Road number, such as 'A2' or 'N325', stored as 'Road'.")]
        RoadNumber = 12,

        [UiName("Authority")]
        [UiInfo("Road authority, stored as 'Authority'.")]
        Authority = 13,

        [UiName("Road Class")]
        [UiInfo("Functional road class as defined by the national dataset, stored as 'Class'.")]
        RoadClass = 14
    }

    /// <summary>
    /// Numbered 1 to 10 without gaps. RoadCategory copies these values, so renumbering a member
    /// here also renumbers its category.
    /// </summary>
    [UiName("Road Part")]
    public enum RoadPart
    {
        [UiName("Motorways")]
        [UiInfo("Motorways, including on-ramps, off-ramps and connecting roads.")]
        Motorways = 1,
        
        [UiName("Main Roads")]
        [UiInfo("National, provincial and regional roads, and the main streets of a region.")]
        MainRoads = 2,
        
        [UiName("Streets")]
        [UiInfo("Municipal and other roads.")]
        Streets = 3,
        
        [UiName("Residential Zones")]
        [UiInfo("Residential zones where pedestrians have priority. Only available in the Netherlands.")]
        Residential = 4,
        
        [UiName("Cycle Paths")]
        [UiInfo("Separate cycle paths.")]
        CyclePaths = 5,
        
        [UiName("Footpaths")]
        [UiInfo("Footpaths and pedestrian zones.")]
        Footpaths = 6,
        
        [UiName("Public Transport")]
        [UiInfo("Bus lanes and other public transport lanes.")]
        PublicTransport = 7,
        
        [UiName("Car Parks")]
        [UiInfo("Roads in car parks and service areas.")]
        CarParks = 8,
        
        [UiName("Ferries")]
        [UiInfo("Ferry connections.")]
        Ferries = 9,
        
        [UiName("Other")]
        [UiInfo("Everything else, such as emergency crossings.")]
        Other = 10
    }

    /// <summary>
    /// Values start at 1, so default(RoadNetworkCity) is 0 and matches none of the five cities.
    /// </summary>
    [UiName("City")]
    public enum RoadNetworkCity
    {
        [UiTint("Red8")]
        [UiName("Amsterdam")]
        [UiInfo("The Amsterdam canal ring and its immediate surroundings, the capital of the Netherlands.")]
        Amsterdam = 1,

        [UiTint("Red3")]
        [UiName("Amersfoort")]
        [UiInfo("The medieval centre of Amersfoort, a city in the middle of the Netherlands.")]
        Amersfoort = 2,

        [UiTint("Flat1")]
        [UiName("Delft")]
        [UiInfo("The historic centre of Delft, a university city in the Netherlands.")]
        Delft = 3,

        [UiTint("Blue3")]
        [UiName("Maastricht")]
        [UiInfo("The centre of Maastricht on both banks of the Meuse, in he South-East of the Netherlands.")]
        Maastricht = 4,

        [UiTint("Blue8")]
        [UiName("Nijmegen")]
        [UiInfo("The centre of Nijmegen and its hills, a city in the East of the Netherlands dating back to Roman times.")]
        Nijmegen = 5
    }

    /// <summary>
    /// Automatic is 0, so it is the value an unset field of this type holds.
    /// </summary>
    [UiName("Country")]
    public enum RoadCountryOption
    {
        [UiName("Automatic")]
        [UiInfo("Determine the country from the location.")]
        Automatic = 0,

        [UiName("Netherlands")]
        [UiInfo("Nationaal Wegenbestand road network, Rijksdriehoek coordinates.")]
        Netherlands = 1,

        [UiName("Finland")]
        [UiInfo("Digiroad road network, ETRS-TM35FIN coordinates.")]
        Finland = 2
    }

    /// <summary>
    /// The numbers match the first two RoadAttribute speed members, so KilometresPerHour casts to
    /// SpeedKilometresPerHour (1) and MilesPerHour to SpeedMilesPerHour (2). None (0) has no
    /// counterpart there, and there is no metres-per-second member.
    /// </summary>
    [UiName("Speed Unit")]
    public enum RoadSpeedUnit
    {
        [UiName("None")]
        [UiInfo("Do not include speed limits.")]
        None = 0,

        [UiName("km/h")]
        [UiInfo("Include speed limits in kilometres per hour.")]
        KilometresPerHour = 1,

        [UiName("mi/h")]
        [UiInfo("Include speed limits in miles per hour.")]
        MilesPerHour = 2
    }
}

namespace VectorComponents.Graphs.Geodata
{
    /// <summary>
    /// Each member takes its value from RoadPart, so (RoadCategory)RoadPart.Ferries is Ferry, both
    /// 9, and the cast back gives the same part. A cast uses the numbers, not the singular or
    /// plural names.
    /// </summary>
    internal enum RoadCategory
    {
        Motorway = RoadPart.Motorways,
        MainRoad = RoadPart.MainRoads,
        Street = RoadPart.Streets,
        Residential = RoadPart.Residential,
        CyclePath = RoadPart.CyclePaths,
        Footpath = RoadPart.Footpaths,
        PublicTransport = RoadPart.PublicTransport,
        CarPark = RoadPart.CarParks,
        Ferry = RoadPart.Ferries,
        Other = RoadPart.Other
    }
}
