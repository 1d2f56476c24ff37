namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Reports the kind of difference found while comparing two serialized objects.
  /// Useful for tests.
  /// </summary>
  public enum DifferenceType
  {
    /// <summary>
    /// A node was encountered that does not exist on the A side
    /// </summary>
    NodeMissingInA,

    /// <summary>
    /// A node was encountered that does not exist on the B side
    /// </summary>
    NodeMissingInB,

    /// <summary>
    /// An item was encountered that does not exist on the A side
    /// </summary>
    ItemMissingInA,

    /// <summary>
    /// An item was encountered that does not exist on the B side
    /// </summary>
    ItemMissingInB,

    /// <summary>
    /// Both sides contain an item with the same name, but with different data or data type
    /// </summary>
    ItemDifferent,
  }
}
