namespace Grasshopper2.Types.Shapes;

/// <summary>Assets are typically styled per season.</summary>
[System.Flags]
public enum AssetSeason
{
    /// <summary>Asset reflecting period of most rapid pace of foliage emergence.</summary>
    Spring = 1,

    /// <summary>Asset reflecting period of most intense vegetation greenness.</summary>
    Summer = 2,

    /// <summary>Asset reflecting foliage gradual senescense up to seasonal foliage loss.</summary>
    Autumn = 4,

    /// <summary>Asset reflecting low foliage activity and (mostly-) barren tree limbs.</summary>
    Winter = 8
}
