// Stand-in for the host SDK: the viewport controls registered with a document (RhinoDoc.ViewUserInterface).
using Rhino.UI;

namespace Rhino.DocObjects.Tables
{
  public sealed class ViewUserInterfaceTable
  {
    readonly RhinoDoc m_doc;

    internal ViewUserInterfaceTable(RhinoDoc doc)
    {
      m_doc = doc;
    }

    public bool Add(UserInterfaceControl control) => control != null && control.Register(m_doc);
    public bool Add(UserInterfaceControl control, System.Guid owner) => Add(control);
  }
}
