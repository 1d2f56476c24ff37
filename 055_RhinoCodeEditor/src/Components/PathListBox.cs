using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents the base class for a Rhino Code Editor list box component,
/// specifically designed for manipulating a list of file system paths.
/// </summary>
public abstract class PathListBox : HeaderedPanel
{
/// <summary>
/// The collection of search <see cref="Uri"/>'s.
/// </summary>
protected readonly List<Uri> m_paths = [];

/// <summary>
/// The instance of a <see cref="ListBox"/> to show the <see cref="m_paths"/>.
/// </summary>
protected readonly ListBox m_itemsBox = new();


/// <summary>
/// Initializes a new instance of the <see cref="PathListBox"/>.
/// </summary>
public PathListBox(string headerText)
{
m_header.Height = Theme.HeaderHeight;
m_header.BorderTop = 1;
m_header.BorderBottom = 1;
m_header.BorderLeft = 1;
m_header.BorderRight = 1;

// Add new item button
var addButton = new IconButton("editor.controls.addItem", notDisposable: true)
{
ToolTip = Localization.LocalizeString("Add New Path", 706)
};
addButton.Click += OnItemAdded;
addButton.ThemeBinding.Bind(this, (c) => c.Theme);
m_header.RightTray.AddToTray(addButton);

// Remove item button
var removeButton = new IconButton("editor.controls.removeItem", notDisposable: true)
{
ToolTip = Localization.LocalizeString("Remove Path", 707)
};
removeButton.Click += OnItemRemoved;
removeButton.ThemeBinding.Bind(this, (c) => c.Theme);
m_header.RightTray.AddToTray(removeButton);

// Move the item up in the tree order.
var upButton = new IconButton("editor.controls.moveItemUp", notDisposable: true)
{
ToolTip = Localization.LocalizeString(
"Move Selected Path Up (searched earlier)", 708)
};
upButton.Click += OnItemMovedUp;
upButton.ThemeBinding.Bind(this, (c) => c.Theme);
m_header.RightTray.AddToTray(upButton);

// Move the item down in the tree order
var downButton = new IconButton("editor.controls.moveItemDown", notDisposable: true)
{
ToolTip = Localization.LocalizeString(
"Move Selected Path Down (searched later)", 709)
};
downButton.Click += OnItemMovedDown;
downButton.ThemeBinding.Bind(this, static c => c.Theme);
m_header.RightTray.AddToTray(downButton);

// Open the selected item in the file explorer/finder
var openButton = new IconButton("editor.controls.openItem", notDisposable: true)
{
ToolTip = Localization.LocalizeString("Reveal Path in Finder", 710)
};
openButton.Click += OnItemOpen;
openButton.ThemeBinding.Bind(this, static c => c.Theme);
m_header.RightTray.AddToTray(openButton);

// Add UI

m_container.Content = m_itemsBox;
m_itemsBox.SelectedIndexChanged += OnSelectedItemChanged;

Title = headerText;

Width = 250;
}


/// <inheritdoc />
protected override void OnThemeChanged()
{
base.OnThemeChanged();

m_headerLabel.TextColor = Theme.ActiveTextColor;
}

/// <summary>
/// Gets all the library search paths to use for script programs.
/// </summary>
/// <returns>The list of <see cref="Uri"/>'s.</returns>
public IEnumerable<Uri> GetSearchPaths() => m_paths;

/// <summary>
/// Sets the library search paths to use for script programs.
/// </summary>
/// <param name="paths">The paths to set.</param>
public void SetSearchPaths(IEnumerable<Uri> paths)
{
// The incoming sequence is copied, so later changes to it do not affect this list, and duplicates
// in it are kept as given.
m_paths.Clear();

foreach (Uri p in paths)
m_paths.Add(p);

Refresh();
}

/// <summary>
/// Adds all the list items to the list, and selects an index in the list.
/// </summary>
/// <param name="selectIndex">The index to select.</param>
protected void Refresh(int selectIndex)
{
Refresh();

// Out-of-range indices, including -1 and any index on an empty list, keep the default selection of
// the first item.
if (selectIndex >= 0 && selectIndex < m_paths.Count)
m_itemsBox.SelectedIndex = selectIndex;
}

/// <summary>
/// Adds all the list items to the list.
/// </summary>
protected void Refresh()
{
m_itemsBox.Items.Clear();
m_itemsBox.Items.AddRange(m_paths.Select(p => new PathListItem(p)));
// Always selects the first item, so every button acts on a valid index whenever the list is not
// empty; Refresh(int) may then override it.
m_itemsBox.SelectedIndex = 0;
}

/// <summary>
/// Called when an item is selected in the list box.
/// </summary>
/// <param name="sender">The object which initiated the event.</param>
/// <param name="e">The payload carried by the event.</param>
protected virtual void OnSelectedItemChanged(object? sender, EventArgs e)
{
}

/// <summary>
/// Called when an item is added to the list box.
/// </summary>
/// <param name="sender">The object which initiated the event.</param>
/// <param name="e">The payload carried by the event.</param>
protected virtual void OnItemAdded(object? sender, EventArgs e)
{
IStorageSite? site = RhinoCode.StorageSites.LocalSite<Control>();

if (site is null)
return;

using IStorageSiteContext context = site.Open<Control>(this, ThemeRegistry.StorageSiteTheme);

Uri? path = context.GetPath(Localization.LocalizeString(
"Select Module Search Path", 375));

// A null path means the dialog gave no folder; an already listed path is ignored so each folder
// appears once in the search order.
if (path is not null && !m_paths.Contains(path))
{
m_paths.Add(path);
// Select the path just appended; IndexOf finds it because duplicates were rejected above, so it is
// always the last index.
Refresh(m_paths.IndexOf(path));
}
}

/// <summary>
/// Called when an item is removed from the list box.
/// </summary>
/// <param name="sender">The object which initiated the event.</param>
/// <param name="e">The payload carried by the event.</param>
protected virtual void OnItemRemoved(object? sender, EventArgs e)
{
int idx = m_itemsBox.SelectedIndex;

if (idx > -1)
{
m_paths.RemoveAt(idx);
// Selects the item above the removed one; when index 0 is removed, -1 fails the range check and
// Refresh leaves index 0 selected.
Refresh(idx - 1);
}
}

/// <summary>
/// Called when an item is moved up in the list box.
/// </summary>
/// <param name="sender">The object which initiated the event.</param>
/// <param name="e">The payload carried by the event.</param>
protected virtual void OnItemMovedUp(object? sender, EventArgs e)
{
int searchIdx = m_itemsBox.SelectedIndex;

if (searchIdx > -1)
{
int desinationIdx = searchIdx - 1;

// The first item is already searched earliest, so nothing changes.
if (desinationIdx < 0)
return;

var path = m_paths.ElementAt(searchIdx);

// Remove first, then insert: for index 2 the path goes to 1 and the former item at 1 shifts to 2.
m_paths.RemoveAt(searchIdx);
m_paths.Insert(desinationIdx, path);

Refresh(desinationIdx);
}
}

/// <summary>
/// Called when an item is moved down in the list box.
/// </summary>
/// <param name="sender">The object which initiated the event.</param>
/// <param name="e">The payload carried by the event.</param>
protected virtual void OnItemMovedDown(object? sender, EventArgs e)
{
int searchIdx = m_itemsBox.SelectedIndex;

if (searchIdx > -1)
{
int destinationIdx = searchIdx + 1;

// The last item cannot move further down, so nothing changes.
if (destinationIdx >= m_paths.Count)
return;

var path = m_paths.ElementAt(searchIdx);

// After removal the list is one shorter, so inserting at searchIdx + 1 places the path one slot
// below its old position, e.g. 1 moves to 2.
m_paths.RemoveAt(searchIdx);
m_paths.Insert(destinationIdx, path);

Refresh(destinationIdx);
}
}

/// <summary>
/// Called when an item is opened in the list box.
/// </summary>
/// <param name="sender">The object which initiated the event.</param>
/// <param name="e">The payload carried by the event.</param>
protected virtual void OnItemOpen(object? sender, EventArgs e)
{
int idx = m_itemsBox.SelectedIndex;

// Index -1 means no selection, so no file browser opens.
if (idx > -1)
Utilities.OpenFileBrowser(m_paths.ElementAt(idx));
}
}
