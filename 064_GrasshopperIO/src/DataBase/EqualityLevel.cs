namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Controls to what criteria will attempt to match two serialized objects.
  /// </summary>
  public enum EqualityLevel
  {
    /// <summary>
    /// Compare node paths recursively, ignore item data and item names
    /// </summary>
    NodeNames = 1,

    /// <summary>
    /// Compare node paths and item names recursively, ignore item data
    /// </summary>
    ItemNames = 2,

    /// <summary>
    /// Compare node paths, item names and item data recursively.
    /// </summary>
    ItemData = 3
  }
}
