namespace Grasshopper2.Parameters
{
  /// <summary>
  /// Ordered from most to least restrictive.
  /// </summary>
  public enum Access
  {
    /// <summary>
    /// Only a single item is allowed. If more than one items are stored in an incoming data tree, a warning is raised and the first item is taken.
    /// </summary>
    Item,

    /// <summary>
    /// The incoming <see cref="Data.GH_Path"/> is ignored, giving you a <see cref="System.Collections.Generic.List{T}"/> of data per document solution.
    /// </summary>
    Twig,

    /// <summary>
    /// There are no restrictions on the incoming data.
    /// </summary>
    Tree
  }
}
