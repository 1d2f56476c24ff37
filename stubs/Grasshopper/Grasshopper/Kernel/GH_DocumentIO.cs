// Stand-in for the older node editor's SDK: saves a document to its file (.ghx as XML, else binary).
// Save As asks the user for a file, which needs the editor's window: it saves nothing here.
using System.IO;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
  public class GH_DocumentIO
  {
    public GH_DocumentIO(GH_Document document)
    {
      Document = document;
    }

    public GH_Document Document { get; }

    public bool Save()
    {
      if (Document is null || !Document.IsFilePathDefined)
        return false;
      var archive = new GH_Archive();
      if (!archive.AppendObject(Document, "Definition"))
        return false;
      if (Path.GetExtension(Document.FilePath) == GH_Archive.GrasshopperXmlExtension)
        File.WriteAllText(Document.FilePath, archive.Serialize_Xml());
      else
        File.WriteAllBytes(Document.FilePath, archive.Serialize_Binary());
      Document.IsModified = false;
      return true;
    }

    public bool SaveAs() => false;
  }
}
