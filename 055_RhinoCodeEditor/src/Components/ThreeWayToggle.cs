using Eto.Drawing;
using Eto.Forms;
using System.ComponentModel;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// A 3-state toggle control, containing a dropdown menu, a text label, and a tooltip.
/// </summary>
public class ThreeWayToggle : BaseTableLayout, INotifyPropertyChanged
{
  protected readonly DropDown m_values = new DropDown { Width = 200 };

  // Properties -------------------------------------------------------------

  /// <summary>
  /// Gets or sets the default value to use.
  /// </summary>
  public bool? DefaultValue
  {
    // Without a model, this reads null and assignments are dropped.
    get { return GetModel()?.Default; }
    set
    {
      var model = GetModel();
      if (model != null) model.Default = value;
    }
  }

  // Component Settings -----------------------------------------------------

  public override bool Enabled
  {
    // Reports disabled whenever no model is attached, whatever was last assigned.
    get { return GetModel()?.Enabled ?? false; }
    set
    {
      var model = GetModel();
      if (model != null) model.Enabled = value;
    }
  }

  // Constructor ------------------------------------------------------------

  /// <summary>
  /// Initializes a new instance of the <see cref="ThreeWayToggle"/> class.
  /// </summary>
  public ThreeWayToggle(TipCard tipCard)
  {
    // Create aspect controls -------------------------------------------

    // Create tooltip dot
    var dot = new TipDot(tipCard);

    // Create text displaying aspect name
    var label = new Label { Style = "dialogs.leftLabel" };

    // Build local layout -----------------------------------------------

    // A row containing row label, value, and optionally a tool-tip
    Rows.Add(new TableRow()
    {
      Cells =
      {
        new TableCell
        {
          // Only the label column stretches, so the dropdown keeps its fixed width of 200.
          ScaleWidth = true,
          Control = new StackLayout
          {
            Style = "dialogs.horizStackLayout",
            Items =
            {
              label,
              dot
            }
          }
        },
        m_values
      }
    });

    // Bind local controls ----------------------------------------------

    label.TextBinding.BindDataContext((ThreeWayToggleVM m) => m.Text);
    dot.TipBinding.BindDataContext((ThreeWayToggleVM m) => m.Tip);

    dot.ThemeBinding.Bind(this, c => c.Theme);

    // One-way only: the view model drives the dropdown's enabled state, and nothing here writes
    // it back into the model.
    m_values.BindDataContext(
      c => c.Enabled,
      (ThreeWayToggleVM m) => m.Enabled,
      DualBindingMode.OneWay);

    // The selection is two-way, so a user's pick is written back into the model.
    m_values.BindDataContext(
      c => c.SelectedIndex,
      (ThreeWayToggleVM m) => m.CurrentIndex,
      DualBindingMode.TwoWay);

    // Items in the data store are ThreeWayToggleState entries, shown by their Text.
    m_values.ItemTextBinding = Binding.Delegate(
      (ThreeWayToggleState e) => e.Text);
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="ThreeWayToggle"/> class.
  /// </summary>
  public ThreeWayToggle(TipCard tipCard, ThreeWayToggleVM model)
    : this(tipCard)
  {
    DataContext = model;
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="ThreeWayToggle"/> class.
  /// </summary>
  public ThreeWayToggle(TipCard tipCard, string text, string tip)
    : this(tipCard, new ThreeWayToggleVM(text, tip))
  {}

  // Event Handlers ---------------------------------------------------------

  protected override void OnDataContextChanged(EventArgs e)
  {
    // The items are rebuilt from the new model each time; any other data context empties the list.
    var model = DataContext as ThreeWayToggleVM;

    if (model != null)
      m_values.DataStore = model.AsEnumerable();
    else
      m_values.DataStore = null;

    // The data store is replaced before the base call, so the items already exist when the
    // SelectedIndex binding reads the new context.
    base.OnDataContextChanged(e);
  }

  // Methods ----------------------------------------------------------------

  /// <summary>
  /// Sets a new value for this toggle.
  /// </summary>
  public void Set(bool? currentValue)
  {
    GetModel()?.Set(currentValue);
  }

  /// <summary>
  /// Gets a value indicating what this toggle's state is.
  /// </summary>
  public bool? Get()
  {
    return GetModel()?.Get();
  }

  /// <summary>
  /// Returns null whenever the data context is not a ThreeWayToggleVM, which every accessor above
  /// tolerates.
  /// </summary>
  protected ThreeWayToggleVM? GetModel()
  {
    return DataContext as ThreeWayToggleVM;
  }
}
