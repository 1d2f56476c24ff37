namespace Grasshopper2.Bake
{
  /// <summary>
  /// Describes the expected behaviour of a bake method.
  /// </summary>
  public enum BakeUpdateMode
  {
    /// <summary>This mode should only be used when baking
    /// geometry for the first time.  No update information
    /// is available, and the preferred bake behaviour is 
    /// to add new objects for everything.
    /// </summary>
    Add = 0,

    /// <summary>Typical update procedure. Find each object which
    /// contributed to the baked shape and update it.
    /// </summary>
    Update = 1
  }
}
