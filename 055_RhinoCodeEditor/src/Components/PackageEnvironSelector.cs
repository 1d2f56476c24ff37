using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents a dropdown component specifically designed for selecting package environments or virtual environment.
/// </summary>
public class PackageEnvironSelector : BaseDropDown
{
/// <summary>
/// Initializes a new instance of the <see cref="PackageEnvironSelector"/> class.
/// </summary>
public PackageEnvironSelector()
{
Height = Theme.ButtonHeight;
}

/// <inheritdoc />
protected override void OnThemeChanged()
{
base.OnThemeChanged();

// Update the UI.

int idx = SelectedIndex;
var items = DataStore;

// Clearing and reassigning the same items makes the dropdown rebuild its entries with the new
// theme.
DataStore = null;
DataStore = items;

// Reassigning the data store drops the selection, so the saved index is restored.
SelectedIndex = idx;
}
}
