// Stand-in for the host SDK: Rhino.DocumentOpenEventArgs, sent when a document is opened or merged.
namespace Rhino
{
  public class DocumentOpenEventArgs : DocumentEventArgs
  {
    internal DocumentOpenEventArgs(RhinoDoc doc, string fileName, bool merge, bool reference) : base(doc)
    {
      FileName = fileName;
      Merge = merge;
      Reference = reference;
    }

    public string FileName { get; }
    public bool Merge { get; }
    public bool Reference { get; }
  }
}
