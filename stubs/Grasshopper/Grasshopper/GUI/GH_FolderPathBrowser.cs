// Stand-in for the older node editor's SDK: a Windows Forms path box with a browse button. It keeps its
// path and raises PathChanged when the path changes; there is no file dialog here.
using System.Windows.Forms;

namespace Grasshopper.GUI
{
  public class GH_FolderPathBrowser : UserControl
  {
    public delegate void PathChangedEventHandler(GH_FolderPathBrowser sender, string path);

    string m_path = string.Empty;

    public event PathChangedEventHandler PathChanged;

    public string Path
    {
      get => m_path;
      set
      {
        value = value ?? string.Empty;
        if (value == m_path)
          return;
        m_path = value;
        PathChanged?.Invoke(this, m_path);
      }
    }

    public string BrowseText { get; set; } = string.Empty;
    public string Filter { get; set; } = string.Empty;
    public bool RequireExisting { get; set; }
  }
}
