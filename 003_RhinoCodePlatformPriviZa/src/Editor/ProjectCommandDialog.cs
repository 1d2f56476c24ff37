/*
 * Builds the settings dialog for one script command in the project editor, adding description,
 * help link, command type and repeat option rows, plus an exclusion flag and a source-path row
 * when not compact. Each row puts a field label, a tip dot and an editor control in three table
 * columns. Values come from the data context, treated as CommandVMBase, and editable fields push
 * edits back to it. Theme, tip card and tip-dot visibility are bound one-way from the dialog
 * itself. AddAdditionalOptions stores the layout it fills in m_layout, which the constructor later
 * hands to AddExtras.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

using System.Windows.Input;

namespace RhinoCodePlatform.PriviZa.Editor;

public class ProjectCommandDialog : EditorProjectCode
{
    /// <summary>
    /// Holds the layout passed to AddAdditionalOptions, so the extra rows land after the option
    /// rows in the same table.
    /// </summary>
    protected TableLayout m_layout;


    /// <summary>
    /// The constructor body reads m_layout, which is only assigned inside AddAdditionalOptions, so
    /// it depends on that override having run before this point. With compact set to true, the
    /// exclusion and path rows are never added.
    /// </summary>
    public ProjectCommandDialog(Window owner, ProjectCodeVM vm, bool compact = false) : base(owner, (IMainProjectCode)vm)
    {
        if (!compact)
        {
            AddExtras(m_layout);
        }
    }


    protected override void AddAdditionalOptions(TableLayout layout)
    {
        // Base options go in first, so the command rows appear below them.
        base.AddAdditionalOptions(layout);

        m_layout = layout;

        var typeDescriptionLabel = new ProjectFieldLabel(true, VerticalAlignment.Stretch);
        typeDescriptionLabel.TextBinding.BindDataContext<CommandVMBase>(m => m.DescriptionLabelText);
        typeDescriptionLabel.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);
        // Widens the label by one spacing unit beyond its natural width.
        typeDescriptionLabel.Width += Ruler.Spacing;

        var typeDescriptionTip = new TipDot();
        typeDescriptionTip.CardBinding.Bind<ProjectCommandDialog>(this, c => c.Card, DualBindingMode.OneWay);
        typeDescriptionTip.TipBinding.BindDataContext<CommandVMBase>(m => m.DescriptionTip);
        typeDescriptionTip.ShowDotBinding.Bind<ProjectCommandDialog>(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        typeDescriptionTip.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);

        var typeDescription = new SafeTextArea { Style = "dialogs.safeTextArea" };
        typeDescription.Height = 55;
        // Each key press in the inner text box goes to MaybeCancelDialog, so keys typed while the
        // field has focus still reach the dialog's cancel handling.
        typeDescription.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);
        typeDescription.TextBinding.BindDataContext<CommandVMBase>(m => m.Description, DualBindingMode.TwoWay);
        typeDescription.ThemeBinding.Bind<ProjectCommandDialog>(this, t => t.Theme, DualBindingMode.OneWay);
        // ScaleHeight lets this row take spare vertical space, so the description area grows when
        // the dialog is taller. Label and tip are each wrapped in a horizontal StackLayout with
        // stretched content, so they fill the taller row height.
        layout.Rows.Add(
            new TableRow
            {
                ScaleHeight = true,
                Cells =
                {
                    new StackLayout()
                    {
                        Orientation = Orientation.Horizontal,
                        VerticalContentAlignment = VerticalAlignment.Stretch,
                        AlignLabels = true,
                        Items = { typeDescriptionLabel }
                    },
                    new StackLayout()
                    {
                        Orientation = Orientation.Horizontal,
                        VerticalContentAlignment = VerticalAlignment.Stretch,
                        AlignLabels = true,
                        Items = { typeDescriptionTip }
                    },
                    new TableCell { ScaleWidth = true, Control = typeDescription }
                }
            }
        );

        var typeHelpLabel = new ProjectFieldLabel(false, VerticalAlignment.Top);
        typeHelpLabel.TextBinding.BindDataContext<CommandVMBase>(m => m.HelpLabelText);
        typeHelpLabel.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);

        var typeHelpTip = new TipDot();
        typeHelpTip.CardBinding.Bind<ProjectCommandDialog>(this, c => c.Card, DualBindingMode.OneWay);
        typeHelpTip.TipBinding.BindDataContext<CommandVMBase>(m => m.HelpUrlTip);
        typeHelpTip.ShowDotBinding.Bind<ProjectCommandDialog>(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        typeHelpTip.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);

        // Single-line box for the help link; the text is edited as a string and bound two-way to
        // HelpUrlString.
        var typeHelp = new SafeTextBox { Style = "dialogs.safeTextBox" };
        typeHelp.InnerTextBox.KeyDown += (s, e) => MaybeCancelDialog(e);
        typeHelp.TextBinding.BindDataContext<CommandVMBase>(
            m => m.HelpUrlString,
            DualBindingMode.TwoWay
        );
        typeHelp.ThemeBinding.Bind<ProjectCommandDialog>(this, t => t.Theme, DualBindingMode.OneWay);
        layout.Rows.Add(
            new TableRow
            {
                Cells =
                {
                    typeHelpLabel,
                    typeHelpTip,
                    new TableCell { ScaleWidth = true, Control = typeHelp }
                }
            }
        );

        var typeLabel = new ProjectFieldLabel(true, VerticalAlignment.Top);
        typeLabel.TextBinding.BindDataContext<CommandVMBase>(m => m.TypesLabelText);
        typeLabel.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);

        var typeTip = new TipDot();
        typeTip.CardBinding.Bind<ProjectCommandDialog>(this, c => c.Card, DualBindingMode.OneWay);
        typeTip.TipBinding.BindDataContext<CommandVMBase>(m => m.TypesTip);
        typeTip.ShowDotBinding.Bind<ProjectCommandDialog>(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        typeTip.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);

        var typeDropDown = new ChoiceListDropDown
        {
            Width = 200,
            Height = Ruler.ButtonHeight,
        };
        // The conversion back from the control to the model always yields null, so only the
        // model-to-dropdown direction carries data. Going forward, the Types choice list is handed
        // to the dropdown as a sequence of objects, and a null list stays null.
        typeDropDown.DataStoreBinding.Convert(
            e => (IChoiceListAspect<CommandTypeChoice>?)null,
            e => e?.CastEnumerableOfObject()!)
            .BindDataContext<CommandVMBase>(m => m.Types);
        // Selection is synced through the index alone. Choosing an entry writes its position into
        // Types.CurrentIndex, and a change to CurrentIndex moves the dropdown.
        typeDropDown.SelectedIndexBinding.BindDataContext<CommandVMBase>(
            m => m.Types.CurrentIndex,
            DualBindingMode.TwoWay
        );
        // Each item is read as CommandTypeChoice: Title is the shown text and Key identifies the
        // entry.
        typeDropDown.ItemTextBinding = Binding.Delegate<CommandTypeChoice, string?>(k => k.Title);
        typeDropDown.ItemKeyBinding = Binding.Delegate<CommandTypeChoice, string?>(k => k.Key);
        typeDropDown.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);

        layout.Rows.Add(
            new TableRow
            {
                Cells =
                {
                    typeLabel,
                    typeTip,
                    new TableCell { ScaleWidth = true, Control = typeDropDown }
                }
            }
        );

        var doNotRepeatTip = new TipDot();
        doNotRepeatTip.CardBinding.Bind<ProjectCommandDialog>(this, c => c.Card, DualBindingMode.OneWay);
        doNotRepeatTip.TipBinding.BindDataContext<CommandVMBase>(m => m.DoNotRepeatTip);
        doNotRepeatTip.ShowDotBinding.Bind<ProjectCommandDialog>(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        doNotRepeatTip.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);

        var doNotRepeat = new PureCheckBox();
        // CheckedBinding works on a nullable bool, so the model flag is cast to bool? for the
        // two-way binding.
        doNotRepeat.CheckedBinding.BindDataContext<CommandVMBase>(m => (bool?)m.DoNotRepeat, DualBindingMode.TwoWay);
        doNotRepeat.TextBinding.BindDataContext<CommandVMBase>(m => m.DoNotRepeatText);
        doNotRepeat.ThemeBinding.Bind<ProjectCommandDialog>(this, t => t.Theme, DualBindingMode.OneWay);

        // Checkbox rows have no field label. An empty, non-scaling first cell keeps the tip dot
        // and checkbox in the same columns as the labelled rows above.
        layout.Rows.Add(
            new TableRow
            {
                Cells =
                {
                    new TableCell { ScaleWidth = false }, //blank for the label
                    doNotRepeatTip,
                    new TableCell { ScaleWidth = true, Control = doNotRepeat }
                }
            }
        );
    }

    /// <summary>
    /// Adds the exclusion checkbox, a spacer and the source path row. It must get the same layout
    /// used by AddAdditionalOptions, or the columns will not line up.
    /// </summary>
    protected void AddExtras(TableLayout layout)
    {
        var excludedTip = new TipDot();
        excludedTip.CardBinding.Bind<ProjectCommandDialog>(this, c => c.Card, DualBindingMode.OneWay);
        excludedTip.TipBinding.BindDataContext<CommandVMBase>(m => m.ExcludedTip);
        excludedTip.ShowDotBinding.Bind<ProjectCommandDialog>(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        excludedTip.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);

        var excluded = new PureCheckBox();
        excluded.CheckedBinding.BindDataContext<CommandVMBase>(m => (bool?)m.Excluded, DualBindingMode.TwoWay);
        excluded.TextBinding.BindDataContext<CommandVMBase>(m => m.ExcludedText);
        excluded.ThemeBinding.Bind<ProjectCommandDialog>(this, t => t.Theme, DualBindingMode.OneWay);

        // Blank first cell, as in the repeat row, so the exclusion checkbox lines up under the
        // other controls.
        layout.Rows.Add(
            new TableRow
            {
                Cells =
                {
                    new TableCell { ScaleWidth = false }, //blank for the label
                    excludedTip,
                    new TableCell { ScaleWidth = true, Control = excluded }
                }
            }
        );

        var pathLabel = new ProjectFieldLabel(false, VerticalAlignment.Top);
        pathLabel.TextBinding.BindDataContext<CommandVMBase>(m => m.PathLabelText);
        pathLabel.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);

        var pathTip = new TipDot();
        pathTip.CardBinding.Bind<ProjectCommandDialog>(this, c => c.Card, DualBindingMode.OneWay);
        pathTip.TipBinding.BindDataContext<CommandVMBase>(m => m.UriTip);
        pathTip.ShowDotBinding.Bind<ProjectCommandDialog>(this, c => c.ShowTipDots, DualBindingMode.OneWay);
        pathTip.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);

        // Shows the command's Uri from the model; this binding sets no explicit mode.
        var pathText = new UriBox { Style = "dialogs.safeUriBox" };
        pathText.UriBinding.BindDataContext<CommandVMBase>(m => m.Uri);
        pathText.ThemeBinding.Bind<ProjectCommandDialog>(this, t => t.Theme, DualBindingMode.OneWay);

        // The button's action comes entirely from the model's RelinkCommand; the dialog adds no
        // click handler of its own.
        var pathButton = new PushButton(true);
        pathButton.CommandBinding.BindDataContext<CommandVMBase>(m => m.RelinkCommand);
        pathButton.ThemeBinding.Bind<ProjectCommandDialog>(this, c => c.Theme, DualBindingMode.OneWay);

        var pathFolderButton = new IconButton(Icons.Folder);
        pathFolderButton.TooltipBinding.BindDataContext<CommandVMBase>(m => m.PathRevealButtonTip);
        pathFolderButton.ThemeBinding.Bind<ProjectCommandDialog>(this, t => t.Theme, DualBindingMode.OneWay);
        pathFolderButton.Click += (s, e) =>
        {
            // Opens a file browser only when the data context is a CommandVMBase and it can
            // resolve an absolute path. Otherwise the click does nothing.
            if (GetModel() is CommandVMBase m && m.TryGetAbsolutePathUri(out var absolutePath))
                RhinoCodeEditor.UI.Extensions.OpenFileBrowser(absolutePath);
        };

        // Puts a spacer row between the flag rows and the path row.
        AddSpacer(layout);
        // The third cell nests a one-row table so the path box stretches while both buttons keep
        // their natural width. The spacing is horizontal only, with no vertical gap.
        layout.Rows.Add(
            new TableRow
            {
                Cells =
                    {
                        pathLabel,
                        pathTip,
                        new TableCell
                        {
                            ScaleWidth = true,
                            Control = new TableLayout() {
                                Spacing = new Size(Ruler.Spacing, 0),
                                Rows =
                                {
                                    new TableRow
                                    {
                                        Cells = {
                                            new TableCell { ScaleWidth = true, Control = pathText },
                                            pathButton,
                                            pathFolderButton
                                        }
                                    }
                                }
                            }
                        }
                    }
            }
        );
    }
}
