// Stand-in for the host SDK: Rhino.FileIO.File3dmGroupTable, the groups of a model file.
namespace Rhino.FileIO
{
  public class File3dmGroupTable
  {
    internal File3dmGroupTable() { }

    public int Count { get; private set; }

    /// <summary>Adds an unnamed group; its index.</summary>
    public int AddGroup() => Count++;
  }
}
