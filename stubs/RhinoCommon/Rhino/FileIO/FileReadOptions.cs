// Stand-in for the host SDK: Rhino.FileIO.FileReadOptions, how the host asks for a file to be read.
namespace Rhino.FileIO
{
  public class FileReadOptions
  {
    public FileReadOptions() { }

    public bool OpenMode { get; set; }
    public bool ImportMode { get; set; }
    public bool BatchMode { get; set; }
    public Collections.ArchivableDictionary OptionsDictionary { get; } = new Collections.ArchivableDictionary();
  }
}
