/*
 * Builds a dialog that edits an existing project code's name, with a label, a name box and one
 * button, all bound to an IMainProjectCodeEdit data context. Text in the box flows two ways into
 * CodeTitle. The button is enabled by CanEdit and calls Submit, and Escape in the box cancels.
 * Subclasses reach the view model through GetModel.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Project name and command name edit panel.
/// </summary>
public abstract class EditorProjectCodeEdit : EditorDialog
{
    public EditorProjectCodeEdit(Window owner) : base (owner)
    {
        MinimumSize = new Size(350, 100);
        // A height of -1 lets the height follow the content while the width stays at 350.
        Size = new Size(350, -1);
        
        var prefixLabel = new Label
        {
            Style = "dialogs.leftLabel",
        };
        prefixLabel.TextBinding.BindDataContext<IMainProjectCodeEdit>(m => m.LabelNameText);

        var nameTextBox = new SafeTextBox();
        nameTextBox.TextBinding.BindDataContext<IMainProjectCodeEdit>(m => m.CodeTitle, DualBindingMode.TwoWay);
        nameTextBox.ThemeBinding.Bind(this, c => c.Theme);
        // Never keeps the current name from being selected automatically when the box gets focus.
        nameTextBox.InnerTextBox.AutoSelectMode = AutoSelectMode.Never;
        nameTextBox.InnerTextBox.KeyDown += OnNameKeyDown;
        
        var renameButton = new SimpleButton
        {
            Height = Ruler.ButtonHeight
        };
        renameButton.TextBinding.BindDataContext<IMainProjectCodeEdit>(m => m.ButtonText);
        // While CanEdit is false the button is disabled, and it is also the dialog's
        // DefaultButton.
        renameButton.EnabledBinding.BindDataContext<IMainProjectCodeEdit>(m => m.CanEdit);
        renameButton.Click += (s, e) => Submit();

        TitleBinding.BindDataContext<IMainProjectCodeEdit>(m => m.Title);

        // The null row takes the spare vertical space, which pushes the button to the bottom.
        var inputLayout = new TableLayout
        {
            Style = "dialogs.tableContent",
            Rows =
            {
                prefixLabel,
                nameTextBox,
                null,
                renameButton
            }
        };
        
        Content = inputLayout;
        nameTextBox.Focus();
        DefaultButton = renameButton;
    }

    /// <summary>
    /// The bindings created by the chained constructor resolve against this view model once it
    /// becomes the DataContext.
    /// </summary>
    public EditorProjectCodeEdit(Window owner, IMainProjectCodeEdit vm) : this(owner)
    {
        DataContext = vm;
    }

    /// <summary>
    /// Gets the validated data context for this panel.
    /// </summary>
    protected IMainProjectCodeEdit? GetModel()
    {
        return DataContext as IMainProjectCodeEdit;
    }
    
    private void OnNameKeyDown(object? s, KeyEventArgs e)
    {
        if (Keys.Escape == e.Key)
        {
            // Marking the key handled stops further processing of Escape once the dialog cancels.
            e.Handled = true;
            Cancel();
        }
    }
}
