// Stand-in for the older node editor's SDK: a Windows Forms list of recently used files by time. It
// keeps its entries and draws nothing; with no mouse here no file is picked (FileSelected).
using System.Collections.Generic;
using System.Windows.Forms;

namespace Grasshopper.GUI.MRU
{
  public class GH_TimeLine : UserControl
  {
    public delegate void FileSelectedEventHandler(object sender, string path);

    readonly List<GH_MRU_Entry> m_entries = new List<GH_MRU_Entry>();

    public event FileSelectedEventHandler FileSelected;

    public void SetupTimeline(List<GH_MRU_Entry> entries)
    {
      m_entries.Clear();
      m_entries.AddRange(entries);
    }
  }
}
