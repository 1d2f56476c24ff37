namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Method that asks what items and nodes to archive below the root branch.
  /// </summary>
  /// <param name="path">Fully qualified GH_Path of root object.</param>
  /// <param name="root">Root node.</param>
  /// <param name="childToken">Return child token for this item.</param>
  public delegate bool RootMethod(string path, Node root, out object childToken);

  /// <summary>
  /// Method that asks what items and nodes to archive.
  /// </summary>
  /// <param name="node">Current node.</param>
  /// <param name="parentToken">Parent as calculated by an external method.</param>
  /// <param name="childToken">Return child token for this item.</param>
  /// <returns>True if child nodes should be archived, false if not.</returns>
  public delegate bool NodeMethod(Node node, object parentToken, out object childToken);

  /// <summary>
  /// Method that asks what items to archive.
  /// </summary>
  /// <param name="item">Current item.</param>
  /// <param name="parentToken">Parent as calculated by an external method.</param>
  public delegate void ItemMethod(Item item, object parentToken);

  /// <summary>
  /// Method that supply all data that is being sent to an archive.
  /// </summary>
  /// <param name="path">Branch path.</param>
  /// <param name="data">Binary byte data.</param>
  public delegate void DataMethod(string path, byte[] data);

  /// <summary>
  /// Method that supply all text that is being sent to an archive.
  /// </summary>
  /// <param name="path">Branch path.</param>
  /// <param name="text">Text data.</param>
  public delegate void TextMethod(string path, string text);
}
