/*
 * Base classes for the editor's browser panels: each one sits under a themed header, reports
 * whether it has content and shows a tooltip for a storage URI. Subclasses call ContentUpdated
 * after changing their data so that listeners bound through INotifyPropertyChanged re-read
 * HasContent. The tree variant puts a ControlTree in the panel body and relays its selection
 * changes as its own SelectionChanged event. UpdateStyle must run before BeginRefresh, because the
 * busy colour that BeginRefresh shows in the header is cached there.
 */
using System;
using System.ComponentModel;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

abstract class BaseBrowserTray : HeaderedPanel, IStyledControl, INotifyPropertyChanged
{
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;
    public abstract BrowsersTray TrayType { get; }
    public abstract bool HasContent { get; }

    public BaseBrowserTray(string header)
    {
        // The header has a bottom border only, which separates it from the content below it.
        m_header.Height = Theme.HeaderHeight;
        m_header.TopBorderThickness = 0;
        m_header.BottomBorderThickness = 1;
        Title = header;
    }

    public virtual void AddStatusTrayControls(StatusPanel statusTray) { }

    public virtual void UpdateStyle(RCE rce) =>
        UpdateTheme();

    /// <summary>
    /// File URIs show as a local path. Any other URI shows its absolute form with percent-escapes
    /// decoded, so a space appears instead of %20.
    /// </summary>
    protected void SetTooltip(Uri uri) =>
        ToolTip = uri.IsFile ? uri.ToPath() : Uri.UnescapeDataString(uri.AbsoluteUri);

    protected void ClearTooltip() => ToolTip = null;

    /// <summary>
    /// Only HasContent is announced, so subclasses call this whenever their data store is set or
    /// cleared.
    /// </summary>
    protected void ContentUpdated() =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BaseBrowserTray.HasContent)));

    public event PropertyChangedEventHandler PropertyChanged;
    
    protected abstract void ClearContents();
}

abstract class BaseBrowserTreeTray : BaseBrowserTray
{
    protected readonly Dictionary<Uri, bool> m_expandStates = new();
    /// <summary>
    /// Row height comes from the theme at construction, so it matches the theme's item height from
    /// the start.
    /// </summary>
    protected readonly ControlTree m_treeControl = new() { RowHeight = Theme.ItemHeight };
    /// <summary>
    /// Stays the default Color until UpdateStyle first runs.
    /// </summary>
    protected Color m_busy;

    protected BaseBrowserTreeTray(string header) : base(header)
    {
        m_treeControl.SelectionChanged += OnTreeSelectionChanged;
        // The tree fills the body container under the header.
        m_container.Content = m_treeControl;
    }

    public event EventHandler SelectionChanged;

    /// <summary>
    /// A null DataStore turns the comparison into null, which counts as false, so a cleared tree
    /// reports no content.
    /// </summary>
    public override bool HasContent => m_treeControl.DataStore?.Count > 0;

    public override void UpdateStyle(RCE rce)
    {
        base.UpdateStyle(rce);

        Theme theme = ThemeRegistry.ActiveTheme;
        m_busy = theme.MessageBusyColor;
    }

    protected virtual void BeginRefresh() => m_header.ShowProgress(m_busy);

    protected virtual void EndRefresh() => m_header.ClearCanvas();

    protected override void ClearContents() => ClearTree();

    protected void ClearTree() => m_treeControl.DataStore = null;

    /// <summary>
    /// Lets subclasses raise SelectionChanged after changing the selection in code, using the same
    /// path as a selection made by the user.
    /// </summary>
    protected void OnSelectionChanged() => OnTreeSelectionChanged(this, new EventArgs());

    protected virtual void OnTreeSelectionChanged(object sender, EventArgs e) =>
        SelectionChanged?.Invoke(this, e);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The handler is detached before the tree is disposed, so disposing raises no
            // SelectionChanged on a tray that is being torn down.
            m_treeControl.SelectionChanged -= OnTreeSelectionChanged;
            m_treeControl.DataStore = null;
            m_treeControl.Dispose();
            Content = null;
        }

        base.Dispose(disposing);
    }
    
    public class BrowserTreeItem : TreeGridItem
    {
        public Uri Uri { get; protected set; }
        public Image Image { get; protected set; }
        public string Title { get; protected set; }
        public bool Visible { get; set; } = true;
        
        /// <summary>
        /// Only removes the child items and leaves this item's own properties as they are.
        /// </summary>
        public virtual void Reset() => Children.Clear();
    }
}
