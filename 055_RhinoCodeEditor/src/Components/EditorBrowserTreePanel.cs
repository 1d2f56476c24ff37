using Eto.Drawing;
using Eto.Forms;
using System.Collections.Specialized;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Displays the browser as a tree and a popup card to reveal the spec values.
/// </summary>
public abstract class EditorBrowserTreePanel<TModel> : EditorBrowserPanel<TModel> where TModel : class, IAspect
{
    /// <summary>
    /// Keyed by item Uri; holds whether each tree node was expanded.
    /// </summary>
    protected readonly Dictionary<Uri, bool> m_expandStates = new();
    protected readonly ControlBoardTipCard m_boardCard;

    protected readonly ControlTree m_treeControl = new()
    {
        RowHeight = Ruler.ItemHeight
    };
    
    protected EditorBrowserTreePanel()
    {
        // Created without an owner; the owner window is attached on load and detached on unload
        // and dispose.
        m_boardCard = new ControlBoardTipCard(null);

        // Card and tree follow this panel's theme, so OnThemeChanged sees both updated.
        m_boardCard.ThemeBinding.Bind(this, t => t.Theme);
        m_treeControl.ThemeBinding.Bind(this, c => c.Theme);
        
        // Content.
        m_container.Content = m_treeControl;
    }
    
    /// <inheritdoc />
    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();
        // Runs after the base handler so the tray field color from the new theme wins.
        m_treeControl.BackgroundColor = Theme.TrayBrowserFieldColor;
    }
    
    /// <inheritdoc />
    protected override void OnLoadComplete(EventArgs e)
    {
        base.OnLoadComplete(e);
        // The parent window is only found once the panel is loaded into it; before that there is
        // no window to own the card.
        m_boardCard.Owner = FindParent<Window>() ;
    }
    
    /// <inheritdoc />
    protected override void OnUnLoad(EventArgs e)
    {
        // Detach before the base unload so the card holds no reference to a window it may outlive.
        m_boardCard.Owner = null;
        base.OnUnLoad(e);
    }
    
    /// <summary>
    /// Prompts a view update for items added or removed.
    /// </summary>
    protected void OnModelDataExpanded(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Item count has changed. This should be a address update only but we known we have a change in data.
        m_treeControl.TryReloadKeepFocus();
    }
    
    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Owner is cleared before Dispose so the card releases the window first.
            m_boardCard.Owner = null;
            m_boardCard.Dispose();
            
            // Dropping the data store first keeps the tree from touching model items while it is
            // being disposed.
            m_treeControl.DataStore = null;
            m_treeControl.Dispose();

            Content = null;
        }
        
        base.Dispose(disposing);
    }
}
