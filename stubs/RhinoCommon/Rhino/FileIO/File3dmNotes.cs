// Stand-in for the host SDK: Rhino.FileIO.File3dmNotes, the notes text of a model file.
namespace Rhino.FileIO
{
  public class File3dmNotes
  {
    public File3dmNotes() { }

    public string Notes { get; set; } = string.Empty;
  }
}
