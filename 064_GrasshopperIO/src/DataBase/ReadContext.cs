namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// State shared by every node of one read.
  /// </summary>
  public sealed class ReadContext
  {
    public ReadContext(string path)
    {
      Path = path;
    }

    /// <summary>
    /// The file being read, or null when reading from memory.
    /// </summary>
    public string Path { get; }
  }
}
