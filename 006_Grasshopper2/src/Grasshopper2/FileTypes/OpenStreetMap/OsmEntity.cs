namespace Grasshopper2.FileTypes.OpenStreetMap
{
  /// <summary>
  /// Flags enum. Way kinds sit in the low nibble, water kinds at 0x0400 to 0x1000, and Boundary at
  /// 0x0002_0000.
  /// </summary>
  [Flags]
  public enum OsmEntity
  {
    /// <summary>
    /// Entity is unknown.
    /// </summary>
    Unknown = unchecked((int)0xFFFF_FFFF),

    /// <summary>
    /// No entities.
    /// </summary>
    None = 0,

    /// <summary>
    /// Way feature is advisory.
    /// </summary>
    Road = 0x0000_0001,

    /// <summary>
    /// Way feature is for trains or trams.
    /// </summary>
    Rail = 0x0000_0002,

    /// <summary>
    /// Way feature of node feature is a wall.
    /// </summary>
    Barrier = 0x0000_0004,

    /// <summary>
    /// Way feature is building.
    /// </summary>
    Building = 0x0000_0008,

    /// <summary>
    /// Way feature is a river.
    /// </summary>
    River = 0x0000_0400,

    /// <summary>
    /// Way feature is a lake weir.
    /// </summary>
    Lake = 0x0000_0800,

    /// <summary>
    /// Way feature is a sea weir.
    /// </summary>
    Sea = 0x0000_1000,

    /// <summary>
    /// Boundary is part of All (0x0002_0000 is included in 0x0002_1C0F).
    /// </summary>
    Boundary = 0x0002_0000,

    /// <summary>
    /// All possible entities.
    /// </summary>
    All = 0x0002_1C0F,
  }
}
