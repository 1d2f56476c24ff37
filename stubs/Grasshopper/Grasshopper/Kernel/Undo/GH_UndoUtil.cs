// Stand-in for the older node editor's SDK: the document's undo helper. It keeps the records in memory, newest last;
// there is no editor window to undo them.
using System.Collections.Generic;

namespace Grasshopper.Kernel.Undo
{
  public class GH_UndoUtil
  {
    readonly List<GH_UndoRecord> m_records = new List<GH_UndoRecord>();

    public void RecordEvent(GH_UndoRecord record)
    {
      if (record is object)
        m_records.Add(record);
    }

    /// <summary>Records the adding of an object to the document.</summary>
    public void CreateAddObjectEvent(string name, IGH_DocumentObject obj) => RecordEvent(new GH_UndoRecord(name));

    /// <summary>Records a change of an object's preview.</summary>
    public void RecordPreviewEvent(string name, IGH_DocumentObject obj) => RecordEvent(new GH_UndoRecord(name));
  }
}
