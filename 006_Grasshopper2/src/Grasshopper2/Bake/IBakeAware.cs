namespace Grasshopper2.Bake
{
  /// <summary>
  /// Implementors of this interface are able to bake into Rhino as document objects.
  /// </summary>
  public interface IBakeAware
  {
    /// <summary>
    /// Indicates whether or not this instance represents baking-capable data.
    /// </summary>
    bool BakeCapable { get; }

    /// <summary>
    /// Attempts to bake the object, or updates a bound one if present.
    /// </summary>
    /// <param name="context">The context for which this method is being called.</param>
    /// <param name="mode">Indicates whether or not a new object should be baked.</param>
    string[] BakeShapes(BakeContext context, BakeUpdateMode mode);
  }
}
