namespace GrasshopperIO
{
  /// <summary>
  /// Interface for objects that can be serialized into a node/item structure.
  /// </summary>
  public interface IStorable
  {
    /// <summary>
    /// Write all defining features into the provided writer.
    /// </summary>
    /// <param name="writer">Writer on the current chunk level.</param>
    void Store(IWriter writer);
  }
}
