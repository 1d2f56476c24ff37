/*
 * Presents a tri-state yes/no/default choice as a labelled table row with a drop-down.
 * OptionViewModel is the drop-down's data store: while enabled it holds three items keyed
 * "default", "yes" and "no", and while disabled a single "disabled" item; each rebuild raises a
 * Reset notification so the drop-down reloads. OptionSelector forwards its text and default
 * properties to the view model and maps the selected key to a nullable bool, where null means
 * default. Enable and Disable switch both the view model's item set and the drop-down's enabled
 * state together.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;
using Rhino.UI;
using Eto.Forms;

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
/// Item positions are fixed while enabled: index 0 is default, 1 is yes, 2 is no; the property
/// setters rely on these indexes.
/// </summary>
internal sealed class OptionViewModel : ObservableCollection<IListItem>
{
    bool _enabled = true;
    bool? _defaultValue;
    string _yesText = Localization.LocalizeString("Yes", 144);
    string _noText = Localization.LocalizeString("No", 326);
    string _disabledText = string.Empty;

    public bool Enabled
    {
        get => _enabled;

        set
        {
            // Setting the same value again still rebuilds the items and raises a reset.
            _enabled = value;
            if (_enabled)
                Enable();
            else
                Disable();
        }
    }
    public bool? DefaultValue
    {
        get => _defaultValue;

        set
        {
            _defaultValue = value;
            // When disabled, only the disabled item exists, so the text is not touched; Enable
            // later rebuilds the default item from the stored value.
            if (Enabled && Items.ElementAt(0) is { } item)
            {
                item.Text = GetDefaultText();
                OnCollectionChanged(
                    new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                        System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }
    }
    public string YesText
    {
        get => _yesText;

        set
        {
            // A null text is ignored and the previous text stays.
            if (value is null)
                return;

            _yesText = value;
            if (Enabled && Items.ElementAt(1) is { } item)
            {
                item.Text = _yesText;
                OnCollectionChanged(
                    new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                        System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }
    }
    public string NoText
    {
        get => _noText;

        set
        {
            if (value is null)
                return;

            _noText = value;
            if (Enabled && Items.ElementAt(2) is { } item)
            {
                item.Text = _noText;
                OnCollectionChanged(
                    new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                        System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }
    }

    public string DisabledText
    {
        get => _disabledText;

        set
        {
            if (value is null)
                return;

            _disabledText = value;
            // Only updates the item's text in place; unlike the other setters it raises no
            // collection notification here.
            if (!Enabled && Items.ElementAt(0) is { } item)
            {
                item.Text = _disabledText;
            }
        }
    }

    /// <summary>
    /// Builds the three enabled items so the index-based setters find them.
    /// </summary>
    public OptionViewModel()
    {
        Enable();
    }

    private void Enable()
    {
        Clear();
        Add(new ListItem { Text = GetDefaultText(), Key = "default" });
        Add(new ListItem { Text = YesText, Key = "yes" });
        Add(new ListItem { Text = NoText, Key = "no" });
        OnCollectionChanged(
            new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// Leaves one item, so the selector's SelectedIndex 0 picks it.
    /// </summary>
    private void Disable()
    {
        Clear();
        Add(new ListItem { Text = DisabledText, Key = "disabled" });
        OnCollectionChanged(
            new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// Example with English strings: DefaultValue true gives "Default (Yes)", false gives "Default
    /// (No)", and null gives plain "Default".
    /// </summary>
    private string GetDefaultText()
    {
        string text = Localization.LocalizeString("Default", 327);

        if (_defaultValue is not null)
        {
            string boolText = _defaultValue.Value ? YesText : NoText;
            text = $"{text} ({boolText})";
        }

        return text;
    }
}

internal sealed class OptionSelector : TableRow, IThemeable
{
    readonly OptionViewModel _vm;
    readonly DropDown _dropDown;
    /// <summary>
    /// Only set by the two-argument constructor; stays null otherwise, which UpdateTheme allows
    /// for.
    /// </summary>
    readonly TipDot _tipDot;

    public bool? DefaultValue
    {
        get => _vm.DefaultValue;
        set => _vm.DefaultValue = value;
    }

    public string YesText
    {
        get => _vm.YesText;
        set => _vm.YesText = value;
    }

    public string NoText
    {
        get => _vm.NoText;
        set => _vm.NoText = value;
    }

    public string DisabledText
    {
        get => _vm.DisabledText;
        set => _vm.DisabledText = value;
    }

    public OptionSelector(string text)
    {
        _vm = new OptionViewModel();
        _dropDown = new DropDown { Width = 200 };

        Cells.Add(new TableCell { ScaleWidth = true, Control = new Label { Text = text, Style = "dialogs.leftLabel" } });
        Cells.Add(_dropDown);

        _dropDown.DataStore = _vm;
    }

    public OptionSelector(string text, string tooltip)
    {
        _vm = new OptionViewModel();
        _dropDown = new DropDown { Width = 200 };
        _tipDot = new TipDot(tooltip);

        Cells.Add(new TableCell
        {
            ScaleWidth = true,
            Control = new StackLayout
            {
                Style = "dialogs.horizStackLayout",
                Items =
                {
                    new Label { Text = text, Style = "dialogs.leftLabel" },
                    _tipDot
                }
            }
        });
        Cells.Add(_dropDown);

        _dropDown.DataStore = _vm;
    }

    public void UpdateTheme() =>
        _tipDot?.UpdateTheme();

    public void Set(bool? enabled)
    {
        // While the drop-down is disabled the selection stays on the disabled item and the call is
        // ignored.
        if (!_dropDown.Enabled)
            return;

        if (enabled is { } value)
            _dropDown.SelectedKey = value ? "yes" : "no";
        else
            _dropDown.SelectedKey = "default";
    }

    /// <summary>
    /// Any key other than yes or no, including default, disabled or no selection, maps to null.
    /// </summary>
    public bool? Get()
    {
        return _dropDown.SelectedKey switch
        {
            "yes" => true,
            "no" => false,
            _ => null
        };
    }

    public void Enable()
    {
        _vm.Enabled = true;
        _dropDown.Enabled = true;
    }

    public void Disable()
    {
        // Switching the view model first leaves only the disabled item, which SelectedIndex 0 then
        // selects.
        _vm.Enabled = false;
        _dropDown.Enabled = false;
        _dropDown.SelectedIndex = 0;
    }
}
