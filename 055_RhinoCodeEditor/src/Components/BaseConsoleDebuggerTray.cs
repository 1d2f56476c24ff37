using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
namespace RhinoCodeEditor.Components;
/// <summary>
/// <see cref="BaseConsoleTray"/> derived object whose base container is a <see cref="ControlTree"/>.
/// </summary>
public abstract class BaseConsoleDebuggerTray : BaseConsoleTray
{
  /// <summary>
  /// Single invisible root; top-level debug items are its children, so Count reflects only the
  /// first level.
  /// </summary>
  protected readonly TreeGridItem m_root = new();
  protected readonly ControlTree m_treeControl = new()
  {
    RowHeight = Theme.ItemHeight
  };
  protected readonly GridColumn m_column = new()
  {
    AutoSize = false,
    Resizable = false,
    Editable = false,
    Expand = true
  };
  /// <summary>
  /// Initializes a new instance of <see cref="BaseConsoleDebuggerTray"/> with the specified <see cref="CodeEditorLaunchOptions"/>.
  /// </summary>
  /// <param name="options"><see cref="CodeEditorLaunchOptions"/> to control launching of <see cref="Form"/> owner of the <see cref="BaseConsoleDebuggerTray"/>.</param>
  protected BaseConsoleDebuggerTray(CodeEditorLaunchOptions options)
    : base(options)
  {
    // The root must be the data store before any column or theme binding, so items added later
    // appear without reassigning it.
    m_treeControl.DataStore = m_root;
    m_treeControl.SelectionChanged += (s, e) =>
      OnSelectedChanged(e);
    m_treeControl.Columns.Add(m_column);
    m_treeControl.ThemeBinding.Bind(this, c => c.Theme);
    m_container.Content = m_treeControl;
  }
  /// <summary>
  /// Gets the current item count of the tree.
  /// </summary>
  public int Count
  {
    get => m_root.Children.Count;
  }
  protected virtual void OnSelectedChanged(EventArgs e)
  {
  }
  protected override void OnSizeChanged(EventArgs e)
  {
    // Columns are resized on every size change because they have AutoSize off and cannot be
    // resized by the user.
    FixWidths();
  }
  protected virtual void FixWidths()
  {
    if (m_treeControl.Columns.Count > 0)
    {
      // Width minus padding is split evenly and the remainder goes to the last column, e.g. 103
      // across 2 columns gives 51 and 52. A negative width is clamped to 0.
      var count = Width - Theme.LayoutPadding;
      count = count < 0 ? 0 : count;
      var columnWidth = count / m_treeControl.Columns.Count;
      var columnWidthReminder = count % m_treeControl.Columns.Count;
      for (int i = 0; i < m_treeControl.Columns.Count; i++)
      {
        var column = m_treeControl.Columns[i];
        column.Width = columnWidth;
        if (i == m_treeControl.Columns.Count - 1)
          column.Width += columnWidthReminder;
      }
    }
  }
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // Children are cleared and the tree is reloaded before the content is detached, so the
      // control no longer holds the items it showed.
      m_root.Children.Clear();
      m_treeControl.ReloadData();
      m_container.Content = null;
    }
    base.Dispose(disposing);
  }
}
