/*
 * Abstract browser panel that puts a tree control in the base panel's container and re-raises the
 * tree's selection changes as its own SelectionChanged event. Derived panels fill the tree's data
 * store. The panel counts as having content only while that store holds items. BeginRefresh and
 * EndRefresh push and pop one busy message, by its fixed id, on the header, so they are meant to
 * be called in pairs.
 */
namespace RhinoCodeEditor.Components;

abstract class BaseBrowserPanelWithTree : BaseBrowserPanel
{
    protected readonly ProgressMessage m_busyMsg  = new(Guid.NewGuid(), ProgressMessageKind.Busy);
    protected readonly ControlTree m_treeControl = new() {
        RowHeight = Theme.ItemHeight
    };

    protected readonly Dictionary<Uri, bool> m_expandStates = [];
    public event EventHandler? SelectionChanged;
    /// <summary>
    /// A null data store makes the comparison false, so a cleared tree reports no content.
    /// </summary>
    public override bool HasContent => m_treeControl.DataStore?.Count > 0;

    protected BaseBrowserPanelWithTree()
    {
        m_treeControl.SelectionChanged += OnTreeSelectionChanged;
        m_treeControl.ThemeBinding.Bind(this, c => c.Theme);
        m_container.Content = m_treeControl;
    }
    protected virtual void BeginRefresh()
    {
        m_header.Messages.Push(m_busyMsg);
    }
    protected virtual void EndRefresh()
    {
        m_header.Messages.Pop(m_busyMsg.Id);
    }
    protected override void ClearContents()
    {
        ClearTree();
    }
    protected void ClearTree()
    {
        m_treeControl.DataStore = null;
    }
    /// <summary>
    /// Lets derived panels raise SelectionChanged without a tree event, through the same handler
    /// that overrides see.
    /// </summary>
    protected void OnSelectionChanged()
    {
        OnTreeSelectionChanged(this, new EventArgs());
    }
    protected virtual void OnTreeSelectionChanged(object? sender, EventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }
    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();
        m_treeControl.BackgroundColor = Theme.TrayFieldColor;
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unsubscribes before disposing the tree so the tree no longer calls back into this
            // panel.
            m_treeControl.SelectionChanged -= OnTreeSelectionChanged;
            m_treeControl.DataStore = null;
            m_treeControl.Dispose();
            Content = null;
        }
        base.Dispose(disposing);
    }

    public class BrowserTreeItem : TreeGridItem
    {
        public bool Visible { get; set; } = true;

        public Uri Uri { get; protected set; }
        public Image Image { get; protected set; }
        public string Title { get; protected set; }

        public virtual void Reset()
        {
            Children.Clear();
        }
    }
}
