namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// State shared by every node of one write.
  /// </summary>
  public sealed class WriteContext
  {
    public WriteContext(string path)
    {
      Path = path;
    }

    /// <summary>
    /// The file being written, against which file path items get their relative form.
    /// Null or empty when writing to memory.
    /// </summary>
    public string Path { get; }
  }
}
