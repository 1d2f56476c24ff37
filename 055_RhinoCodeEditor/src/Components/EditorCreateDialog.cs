/*
 * Builds a dialog for creating a new script. The layout constructor binds each control to an
 * IEditorScriptCreate model through data-context bindings, and binds theme and tip-dot state to
 * the dialog's own properties. The name, auto-extend, template and create-button rows sit in one
 * table, with the inherited status bar below it. The two-argument constructor assigns the model
 * only after every binding exists, and the create button calls Submit.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class EditorCreateDialog : EditorDialog
{
    public EditorCreateDialog(Window owner)
        : base(owner)
    {
        MinimumSize = new Size(350, 100);
        // A height of -1 leaves the height to the content, while the width starts at the 350
        // minimum.
        Size = new Size(350, -1);

        var tipDot = new TipDot();
        // The tip dot takes its card, dot visibility and theme from the dialog itself; only its
        // tip text comes from the model.
        tipDot.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
        tipDot.TipBinding.BindDataContext((IEditorScriptCreate m) => m.Tip, DualBindingMode.OneWay);
        tipDot.ShowDotBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        tipDot.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var nameLabel = new Label() { Style = "dialogs.leftLabel" };
        nameLabel.TextBinding.BindDataContext((IEditorScriptCreate m) => m.NameLabelText, DualBindingMode.OneWay);

        var nameField = new NameField();
        nameField.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var autoExtend = new PureCheckBox();
        autoExtend.TextBinding.BindDataContext((IEditorScriptCreate m) => m.AutoExtendText, DualBindingMode.OneWay);
        autoExtend.EnabledBinding.BindDataContext((IEditorScriptCreate m) => m.CanAutoExtend, DualBindingMode.OneWay);
        // TwoWay, so ticking the box writes AutoExtend back to the model, while its text and
        // enabled state only flow in from the model.
        autoExtend.CheckedBinding.BindDataContext((IEditorScriptCreate m) => m.AutoExtend, DualBindingMode.TwoWay);
        autoExtend.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var templatesLabel = new SimpleLabel() { Style = "dialogs.leftLabel" };
        templatesLabel.TextBinding.BindDataContext((IEditorScriptCreate m) => m.TemplatesText, DualBindingMode.OneWay);
        // The converter maps the template count to visibility: a count of 1 hides the label and a
        // count of 2 shows it. The returned binding is discarded with _.
        _ = templatesLabel.VisibleBinding.Convert<int>(null, count => count > 1)
            .BindDataContext((IEditorScriptCreate m) => m.Templates.Count, DualBindingMode.OneWay);

        var choices = new ChoiceListDropDown();
        // Casts the templates aspect to an object enumerable for the drop-down's data store; a
        // null value stays null through ?.
        choices.DataStoreBinding.Convert<IChoiceListAspect<IScriptTemplate>>(null, e =>
                e?.CastEnumerableOfObject()
        ).BindDataContext((IEditorScriptCreate m) => m.Templates, DualBindingMode.OneWay);
        // TwoWay, so picking an entry updates Templates.CurrentIndex, and a model-side index
        // change moves the selection.
        choices.SelectedIndexBinding.BindDataContext((IEditorScriptCreate m) => m.Templates.CurrentIndex, DualBindingMode.TwoWay);
        choices.ItemTextBinding = Binding.Delegate((IScriptTemplate m) => m.Name);
        choices.EnabledBinding.BindDataContext((IEditorScriptCreate m) => m.CanChooseTemplate, DualBindingMode.OneWay);
        // Uses the same count-above-one rule as the label, so the label and the list show or hide
        // together.
        _ = choices.VisibleBinding.Convert<int>(null, count => count > 1)
            .BindDataContext((IEditorScriptCreate m) => m.Templates.Count, DualBindingMode.OneWay);
        choices.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

        var createButton = new SimpleButton() { Height = Ruler.ButtonHeight };
        createButton.TextBinding.BindDataContext((IEditorScriptCreate m) => m.ButtonText, DualBindingMode.OneWay);
        createButton.EnabledBinding.BindDataContext((IEditorScriptCreate m) => m.CanCreate, DualBindingMode.OneWay);
        createButton.Click += (s, e) => Submit();

        TitleBinding.BindDataContext((IEditorScriptCreate m) => m.Title, DualBindingMode.OneWay);
        CardBinding.BindDataContext((IEditorScriptCreate m) => m.TipCard, DualBindingMode.OneWay);
        // TwoWay, so turning tip dots on or off in the dialog is written back to the model's
        // ShowPanelTipDots.
        ShowTipDotsBinding.BindDataContext((IEditorScriptCreate m) => m.ShowPanelTipDots, DualBindingMode.TwoWay);

        var panel = new TableLayout();

        panel.Rows.Add(new TableLayout()
        {
            Style = "dialogs.tableContent",
            Rows =
            {
                new StackLayout()
                {
                    Style = "dialogs.horizStackLayout",
                    Items =
                    {
                        nameLabel,
                        tipDot,
                        null,
                    },
                },
                nameField,
                new StackLayout()
                {
                    Style = "dialogs.horizRightStackLayout",
                    Items =
                    {
                        null,
                        autoExtend,
                    },
                },
                new StackLayout()
                {
                    Style = "dialogs.horizStackLayout",
                    Items =
                    {
                        templatesLabel,
                        null,
                    },
                },
                choices,
                null,
                createButton,
            },
        });

        // The status bar field comes from the base dialog and takes the row under the content
        // table.
        panel.Rows.Add(m_statusBar);

        Content = panel;

        // Pressing Enter activates the create button, which runs Submit only while CanCreate keeps
        // it enabled.
        DefaultButton = createButton;
    }

    /// <summary>
    /// Chains to the layout constructor first, so every control binding already exists when
    /// DataContext is set and resolves against this model.
    /// </summary>
    public EditorCreateDialog(Window owner, IEditorScriptCreate vm)
        : this(owner) => DataContext = vm;

    /// <summary>
    /// Because of the as cast, this returns null when no model is set or the DataContext is of
    /// another type.
    /// </summary>
    protected IEditorScriptCreate GetModel() => DataContext as IEditorScriptCreate;
}
