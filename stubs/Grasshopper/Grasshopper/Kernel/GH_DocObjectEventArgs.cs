// Stand-in for the older node editor's SDK: the objects added to or deleted from a document.
using System;
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
  public class GH_DocObjectEventArgs : EventArgs
  {
    public GH_DocObjectEventArgs(GH_Document document, IList<IGH_DocumentObject> objects)
    {
      Document = document;
      Objects = objects;
    }

    public GH_Document Document { get; }
    public IList<IGH_DocumentObject> Objects { get; }
  }
}
