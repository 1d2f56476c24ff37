/*
 * Adds component-specific fields to the project code editor dialog: nickname, description,
 * subcategory, exposure and an excluded flag. AddAdditionalOptions first lets the base class fill
 * the table, then appends one row per field in that order. Each row is a label (or an empty cell),
 * a tip dot and a width-scaling input. Field texts, tips and values come from the ComponentEditVM
 * data context. Theme, Card and ShowTipDots are bound to the dialog's own properties, so the
 * dialog controls styling and tip visibility.
 */
using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodePlatform.PriviZa.Editor;

/// <summary>
/// Dialog for editing a component project; all extra layout happens in AddAdditionalOptions, and
/// the constructor only forwards owner and view model to the base.
/// </summary>
public class ProjectComponentDialog : EditorProjectCode
{
    #region ctor

    /// <inheritdoc />
    public ProjectComponentDialog(Window owner, ComponentEditVM vm) : base(owner, vm)
    {
        
    }

    #endregion

    #region AddAdditionalOptions

    /// <summary>
    /// Appends five rows to the base table, in order: nickname, description, subcategory, exposure,
    /// excluded.
    /// </summary>
    protected override void AddAdditionalOptions(TableLayout layout)
    {
        // Called first so the base rows come before these; the rows below are added in the order
        // they should appear.
        base.AddAdditionalOptions(layout);

        // param spec

        var componentLabelAccess = new ProjectFieldLabel(true, VerticalAlignment.Center);
        // OneWay, so label text only flows from the view model to the control and is never written
        // back.
        componentLabelAccess.TextBinding.BindDataContext(static (ComponentEditVM m) => m.NickNameLabelText, DualBindingMode.OneWay);
        // The binding source here is the dialog rather than the data context, so a theme change on
        // the dialog restyles the label.
        componentLabelAccess.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var componentTip = new TipDot();
        // The card, dot visibility and theme come from the dialog, while the tip text itself comes
        // from the view model.
        componentTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        componentTip.TipBinding.BindDataContext(static (ComponentEditVM m) => m.NickNameTip, DualBindingMode.OneWay);
        componentTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        componentTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var componentNickname = new SafeTextBox { Style = "dialogs.safeTextBox" };
        // TwoWay, so text typed by the user is written back to NickName.
        componentNickname.TextBinding.BindDataContext(static (ComponentEditVM m) => m.NickName, DualBindingMode.TwoWay);
        componentNickname.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);

        // The key handler sits on the wrapped InnerTextBox, and every key press is passed to
        // MaybeCancelDialog.
        componentNickname.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);

        // ScaleWidth on the third cell makes the input column take the remaining width while label
        // and tip keep their size.
        layout.Rows.Add(new TableRow(componentLabelAccess, componentTip,
            new TableCell { ScaleWidth = true, Control = componentNickname }));

        // Description

        var descriptionLabelAccess = new ProjectFieldLabel(true, VerticalAlignment.Top);
        descriptionLabelAccess.TextBinding.BindDataContext(static (ComponentEditVM m) => m.DescriptionLabelText, DualBindingMode.OneWay);
        descriptionLabelAccess.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        // The description label is widened by one Ruler.Spacing more than its default width.
        descriptionLabelAccess.Width += Ruler.Spacing;

        var descriptionTip = new TipDot();
        descriptionTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        descriptionTip.TipBinding.BindDataContext(static (ComponentEditVM m) => m.DescriptionTip, DualBindingMode.OneWay);
        descriptionTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        descriptionTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        // The fixed height of 55 sets the area's starting size; the row below can still grow it.
        var componentDescriptionArea = new SafeTextArea()
                                       {
                                           Height = 55,
                                           Style = "dialogs.safeTextArea"
                                       };
        componentDescriptionArea.TextBinding.BindDataContext(static (ComponentEditVM m) => m.Description, DualBindingMode.TwoWay);
        componentDescriptionArea.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);

        componentDescriptionArea.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);

        // The label and tip are each wrapped in a top-aligned horizontal stack so they stay at the
        // top of the row when the text area grows taller.
        var descriptionLabelStack = new StackLayout
                                    {
                                        Orientation = Orientation.Horizontal,
                                        VerticalContentAlignment = VerticalAlignment.Top,
                                        AlignLabels = true,
                                        Items = { descriptionLabelAccess }
                                    };

        var descriptionTipStack = new StackLayout
                                  {
                                      Orientation = Orientation.Horizontal,
                                      VerticalContentAlignment = VerticalAlignment.Top,
                                      AlignLabels = true,
                                      Items = { descriptionTip }
                                  };

        // ScaleHeight makes this row absorb extra vertical space when the dialog is resized.
        layout.Rows.Add(new TableRow(descriptionLabelStack, descriptionTipStack,
            new TableCell { ScaleWidth = true, Control = componentDescriptionArea }) { ScaleHeight = true });

        // Category
        var subCategoryLabelAccess = new ProjectFieldLabel(false, VerticalAlignment.Center);
        // This label is built with false where the two labels above use true.
        subCategoryLabelAccess.TextBinding.BindDataContext(static (ComponentEditVM m) => m.SubCategory.LabelText, DualBindingMode.OneWay);
        subCategoryLabelAccess.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var subCategoryTip = new TipDot();
        subCategoryTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        subCategoryTip.TipBinding.BindDataContext(static (ComponentEditVM m) => m.SubCategory.Tip, DualBindingMode.OneWay);
        subCategoryTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        subCategoryTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var subcategoryCombo = new ChoiceListComboBox { Width = 200, Height = Ruler.ButtonHeight };
        // The forward converter enumerates the SubCategory view model as objects and substitutes
        // an empty sequence when it is null, so the combo never gets a null store. The reverse
        // converter returns null, and OneWay binding never writes the store back.
        subcategoryCombo.DataStoreBinding
                        .Convert<ComponentSubCategoryVM>(
                            static e => null,
                            static e => e?.CastEnumerableOfObject() ?? Enumerable.Empty<object>())
                        .BindDataContext(static (ComponentEditVM m) => m.SubCategory, DualBindingMode.OneWay);
        // TwoWay on SubCategory.Text, so the text chosen or typed in the combo is written back to
        // the view model.
        subcategoryCombo.InputBinding.BindDataContext(static (ComponentEditVM m) => m.SubCategory.Text, DualBindingMode.TwoWay);
        subcategoryCombo.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        // Unlike the text fields, the handler is attached to the combo itself rather than to an
        // inner text box.
        subcategoryCombo.KeyDown += (s, e) => MaybeCancelDialog(e);

        layout.Rows.Add(new TableRow(subCategoryLabelAccess, subCategoryTip,
            new TableCell { ScaleWidth = true, Control = subcategoryCombo }));

        // exposure
        var exposureLabelAccess = new ProjectFieldLabel(false, VerticalAlignment.Center);
        exposureLabelAccess.TextBinding.BindDataContext(static (ComponentEditVM m) => m.ExposureLabelText, DualBindingMode.OneWay);
        exposureLabelAccess.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var exposureTip = new TipDot();
        exposureTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        exposureTip.TipBinding.BindDataContext(static (ComponentEditVM m) => m.ExposureTip, DualBindingMode.OneWay);
        exposureTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        exposureTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var exposureCombo = new ChoiceListDropDown { Width = 200, Height = Ruler.ButtonHeight };
        // There is no empty fallback here, so a null Exposures passes null through as the data
        // store.
        exposureCombo.DataStoreBinding
                     .Convert<IChoiceListAspect<ComponentExposureChoice>>(
                         static e => null,
                         static e => e?.CastEnumerableOfObject())
                     .BindDataContext(static (ComponentEditVM m) => m.Exposures, DualBindingMode.OneWay);
        // Selection syncs by index with Exposures.CurrentIndex in both directions, so item order
        // in the list matters.
        exposureCombo.SelectedIndexBinding.BindDataContext(static (ComponentEditVM m) => m.Exposures.CurrentIndex, DualBindingMode.TwoWay);

        // Each ComponentExposureChoice is shown by its Title and identified by its Key.
        exposureCombo.ItemTextBinding = Binding.Delegate<ComponentExposureChoice, string>(
            k => k.Title);
        exposureCombo.ItemKeyBinding = Binding.Delegate<ComponentExposureChoice, string>(
            k => k.Key);

        // The drop-down is disabled whenever CanChooseExposure is false.
        exposureCombo.EnabledBinding.BindDataContext(static (ComponentEditVM m) => m.CanChooseExposure, DualBindingMode.OneWay);
        exposureCombo.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        layout.Rows.Add(new TableRow(exposureLabelAccess, exposureTip,
            new TableCell { ScaleWidth = true, Control = exposureCombo }));

        // excluded

        var excludedTip = new TipDot();
        excludedTip.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        excludedTip.TipBinding.BindDataContext(static (ComponentEditVM m) => m.ExcludedTip, DualBindingMode.OneWay);
        excludedTip.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        excludedTip.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var excludedCheckBox = new PureCheckBox();
        // The cast to bool? matches the nullable type of CheckedBinding.
        excludedCheckBox.CheckedBinding.BindDataContext(static (ComponentEditVM m) => (bool?)m.Excluded, DualBindingMode.TwoWay);
        excludedCheckBox.TextBinding.BindDataContext(static (ComponentEditVM m) => m.ExcludedText, DualBindingMode.OneWay);
        excludedCheckBox.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);

        // An empty first cell stands in for the label, keeping the tip and checkbox aligned with
        // the columns of the rows above.
        layout.Rows.Add(new TableRow(
            new TableCell { ScaleWidth = false },
            excludedTip,
            new TableCell { ScaleWidth = true, Control = excludedCheckBox }));
    }

    #endregion
}
