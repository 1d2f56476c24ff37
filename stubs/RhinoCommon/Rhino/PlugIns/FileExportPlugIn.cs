// Stand-in for the host SDK: Rhino.PlugIns.FileExportPlugIn, the base of a plug-in that writes files.
using System;
using Rhino.FileIO;

namespace Rhino.PlugIns
{
  public abstract class FileExportPlugIn : PlugIn
  {
    protected FileExportPlugIn() { }

    protected abstract FileTypeList AddFileTypes(FileWriteOptions options);
    protected abstract WriteFileResult WriteFile(string filename, int index, RhinoDoc doc, FileWriteOptions options);
    protected virtual void DisplayOptionsDialog(IntPtr parent, string description, string extension) { }
    protected virtual void ResetMessageBoxes() { }

    /// <summary>Hook for the host example: the file types offered, as the host's Export dialog asks for them.</summary>
    public FileTypeList HostFileTypes(FileWriteOptions options) => AddFileTypes(options);

    /// <summary>Hook for the host example: writes the document, as the host's Export command does.</summary>
    public WriteFileResult HostWriteFile(string filename, int index, RhinoDoc doc, FileWriteOptions options) => WriteFile(filename, index, doc, options);
  }
}
