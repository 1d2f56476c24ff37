// Stand-in for the host SDK: Rhino.PlugIns.FileImportPlugIn, the base of a plug-in that reads files.
using System;
using Rhino.FileIO;

namespace Rhino.PlugIns
{
  public abstract class FileImportPlugIn : PlugIn
  {
    protected FileImportPlugIn() { }

    protected abstract FileTypeList AddFileTypes(FileReadOptions options);
    protected abstract bool ReadFile(string filename, int index, RhinoDoc doc, FileReadOptions options);
    protected virtual void DisplayOptionsDialog(IntPtr parent, string description, string extension) { }
    protected virtual void ResetMessageBoxes() { }

    /// <summary>Hook for the host example: the file types offered, as the host's Import dialog asks for them.</summary>
    public FileTypeList HostFileTypes(FileReadOptions options) => AddFileTypes(options);

    /// <summary>Hook for the host example: reads a file into the document, as the host's Import command does.</summary>
    public bool HostReadFile(string filename, int index, RhinoDoc doc, FileReadOptions options) => ReadFile(filename, index, doc, options);
  }
}
