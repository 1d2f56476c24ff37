// Stand-in for the host SDK: Rhino.FileIO.FileReference, a reference to a file by path.
namespace Rhino.FileIO
{
  public class FileReference
  {
    FileReference(string fullPath)
    {
      FullPath = fullPath;
    }

    public static FileReference CreateFromFullPath(string fullPath) => new FileReference(fullPath);

    public string FullPath { get; }
  }
}
