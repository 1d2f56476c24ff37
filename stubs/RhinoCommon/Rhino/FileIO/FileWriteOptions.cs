// Stand-in for the host SDK: Rhino.FileIO.FileWriteOptions, how the host asks for a file to be written.
namespace Rhino.FileIO
{
  public class FileWriteOptions
  {
    public FileWriteOptions() { }

    public bool WriteSelectedObjectsOnly { get; set; }
    public bool SuppressDialogBoxes { get; set; }
    public bool SuppressAllInput { get; set; }
    public string DestinationFileName { get; set; } = string.Empty;
    public Collections.ArchivableDictionary OptionsDictionary { get; } = new Collections.ArchivableDictionary();
  }
}
