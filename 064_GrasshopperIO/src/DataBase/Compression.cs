namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Values to control archive compression.
  /// </summary>
  public enum Compression
  {
    /// <summary>
    /// Maximum compression. File IO takes longer, but files are smaller.
    /// Reading and writing is single-threaded.
    /// </summary>
    Slow,

    /// <summary>
    /// Partial compression. File IO is faster, but files are larger.
    /// Reading and writing may be multi-threaded.
    /// </summary>
    Fast,

    /// <summary>
    /// No compression. File IO is fastest, but files are largest.
    /// Reading and writing may be multi-threaded.
    /// </summary>
    None
  }
}
