/*
 * Panel holding an ordered list of folder URIs, edited through header buttons that add, remove,
 * move up, move down and open a path. Every handler changes m_paths and then calls Refresh, which
 * rebuilds the ListBox rows from that list. Because of this, a box index maps straight to a list
 * index. Handlers read the selection from m_itemsBox.SelectedIndex and pass the index to select
 * next to Refresh(int).
 */
using RhinoCodeEditor.UI;

using Eto.Drawing;
using Eto.Forms;

using Rhino;

namespace RhinoCodeEditor.Editor.Controls;

#region PathListItem

/// <summary>
/// Wraps one URI as a list row: the shown text comes from Path.ToPath() and the key from
/// Path.ToString().
/// </summary>
internal sealed class PathListItem : IListItem
{
    public string Text
    {
        get
        {
            return Path.ToPath();
        }

        // Text is derived from Path, so assignments are ignored.
        set
        {
            // NOP
        }
    }
    public string Key
    {
        get
        {
            return Path.ToString();
        }
    }
    public Uri Path { get; }

    public PathListItem(Uri path)
    {
        Path = path;
    }
}

#endregion

internal abstract class PathListBox : RhinoCodeEditor.Controls.HeaderedPanel, IStyledControl
{
    /// <summary>
    /// The move tooltips describe earlier entries as searched first, so the order here carries
    /// meaning.
    /// </summary>
    protected readonly List<Uri> m_paths = new List<Uri>();
    protected readonly ListBox m_itemsBox = new ListBox();

    private readonly IconButton _addItemCmd;
    private readonly IconButton _removeItemCmd;
    private readonly IconButton _moveItemUp;
    private readonly IconButton _moveItemDown;
    private readonly IconButton _openItem;

    public StyleScope StyleScope { get; } = StyleScope.Theme;

    /// <summary>
    /// Adds the five buttons to the header's right tray in the order add, remove, up, down, open,
    /// and uses the list box as content; the path list starts empty.
    /// </summary>
    public PathListBox(string headerText) : base()
    {
        m_header.Height = UI.Theme.HeaderHeight;
        m_header.TopBorderThickness = 1;
        m_header.BottomBorderThickness = 1;
        m_header.LeftBorderThickness = 1;
        m_header.RightBorderThickness = 1;

        _addItemCmd = new IconButton("controls.addItem", true) { ToolTip = Rhino.UI.Localization.LocalizeString("Add New Path", 706) };
        _removeItemCmd = new IconButton("controls.removeItem", true) { ToolTip = Rhino.UI.Localization.LocalizeString("Remove Path", 707) };
        _moveItemUp = new IconButton("controls.moveItemUp", true) { ToolTip = Rhino.UI.Localization.LocalizeString("Move Selected Path Up (searched earlier)", 708) };
        _moveItemDown = new IconButton("controls.moveItemDown", true) { ToolTip = Rhino.UI.Localization.LocalizeString("Move Selected Path Down (searched later)", 709 ) };
        _openItem = new IconButton("controls.openItem", true) { ToolTip = Rhino.UI.Localization.LocalizeString("Reveal Path in Finder", 710) };

        // Register events

        _addItemCmd.Click += OnItemAdded;
        _removeItemCmd.Click += OnItemRemoved;
        _moveItemUp.Click += OnItemMovedUp;
        _moveItemDown.Click += OnItemMovedDown;
        _openItem.Click += OnItemOpen;

        // Register controls

        m_header.RightTray.AddToTray(_addItemCmd);
        m_header.RightTray.AddToTray(_removeItemCmd);
        m_header.RightTray.AddToTray(_moveItemUp);
        m_header.RightTray.AddToTray(_moveItemDown);
        m_header.RightTray.AddToTray(_openItem);

        this.Title = headerText;
        m_container.Content = m_itemsBox;
        m_itemsBox.SelectedIndexChanged += OnSelectedItemChanged;

        this.Width = 250;
    }

    /// <summary>
    /// Returns the live list rather than a copy, so later edits in the panel show through a kept
    /// reference.
    /// </summary>
    public IEnumerable<Uri> GetSearchPaths()
    {
        return m_paths;
    }

    /// <summary>
    /// Copies the given paths in order, replacing the old ones, and the rebuild then selects the
    /// first row.
    /// </summary>
    public void SetSearchPaths(IEnumerable<Uri> paths)
    {
        m_paths.Clear();
        foreach (Uri uri in paths)
        {
            m_paths.Add(uri);
        }

        Refresh();
    }

    public virtual void UpdateStyle(RCE rce)
    {
        UpdateTheme();

        UI.Theme theme = ThemeRegistry.ActiveTheme;
        m_headerLabel.TextColor = theme.ActiveTextColor;

        // Update commands

        _addItemCmd.UpdateStyle(rce);
        _removeItemCmd.UpdateStyle(rce);
        _moveItemUp.UpdateStyle(rce);
        _moveItemDown.UpdateStyle(rce);
        _openItem.UpdateStyle(rce);
    }

    /// <summary>
    /// Out-of-range values such as -1 leave the first row selected by Refresh().
    /// </summary>
    protected void Refresh(int selectIndex)
    {
        Refresh();

        if (selectIndex >= 0 && selectIndex < m_paths.Count)
        {
            m_itemsBox.SelectedIndex = selectIndex;
        }
    }
    /// <summary>
    /// Any change to m_paths needs a call here before the box matches it.
    /// </summary>
    protected void Refresh()
    {
        m_itemsBox.Items.Clear();
        m_itemsBox.Items.AddRange(m_paths.Select(p => new PathListItem(p)));

        m_itemsBox.SelectedIndex = 0;
    }

    protected virtual void OnSelectedItemChanged(object? sender, EventArgs e)
    {

    }
    /// <summary>
    /// Does nothing when there is no local storage site, the folder pick returns null, or the
    /// folder is already listed; otherwise it appends the folder and selects it.
    /// </summary>
    protected virtual void OnItemAdded(object? sender, EventArgs e)
    {
        Rhino.Runtime.Code.Storage.IStorageSite? local = Rhino.Runtime.Code.RhinoCode.StorageSites.LocalSite<Control>();
        if (local is not null)
        {
            using (Rhino.Runtime.Code.Storage.IStorageSiteContext context = local.Open(this, ThemeRegistry.StorageSiteTheme))
            {
                Uri? folderUri = context.GetPath(Rhino.UI.Localization.LocalizeString("Select Module Search Path", 375));
                if (folderUri is not null && !m_paths.Contains(folderUri))
                {
                    m_paths.Add(folderUri);

                    Refresh(m_paths.IndexOf(folderUri));
                }
            }
        }
    }
    /// <summary>
    /// Selects the row above the removed one: removing index 2 selects 1, and removing index 0
    /// passes -1, so the new first row stays selected.
    /// </summary>
    protected virtual void OnItemRemoved(object? sender, EventArgs e)
    {
        int index = m_itemsBox.SelectedIndex;

        if (index > -1)
        {
            m_paths.RemoveAt(index);

            Refresh(index - 1);
        }
    }
    /// <summary>
    /// Moves the path by removing and reinserting it, so index 2 becomes 1 and stays selected; the
    /// top row or no selection is left alone.
    /// </summary>
    protected virtual void OnItemMovedUp(object? sender, EventArgs e)
    {
        int index = m_itemsBox.SelectedIndex;

        if (index > -1)
        {
            int newIndex = index - 1;

            if (newIndex < 0)
                return;

            Uri uri = m_paths.ElementAt(index);
            m_paths.RemoveAt(index);
            m_paths.Insert(newIndex, uri);

            Refresh(newIndex);
        }
    }
    /// <summary>
    /// Mirror of moving up: index 1 of three becomes 2, and the last row stays put because newIndex
    /// would equal Count.
    /// </summary>
    protected virtual void OnItemMovedDown(object? sender, EventArgs e)
    {
        int index = m_itemsBox.SelectedIndex;

        if (index > -1)
        {
            int newIndex = index + 1;

            if (newIndex >= m_paths.Count)
                return;

            Uri uri = m_paths.ElementAt(index);
            m_paths.RemoveAt(index);
            m_paths.Insert(newIndex, uri);

            Refresh(newIndex);
        }
    }
    /// <summary>
    /// Hands the selected path to RCE.OpenFileBrowser; with no selection it does nothing.
    /// </summary>
    protected virtual void OnItemOpen(object? sender, EventArgs e)
    {
        int index = m_itemsBox.SelectedIndex;
        if (index > -1)
        {
            RCE.OpenFileBrowser(m_paths.ElementAt(index));
        }
    }
}
