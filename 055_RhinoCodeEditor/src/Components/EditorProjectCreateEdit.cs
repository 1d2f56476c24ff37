/*
 * Builds a dialog that names a new project code, with a label, a name box and a create button, all
 * bound to an IMainProjectCodeCreate data context. The box writes CodeTitle two ways. CanCreate
 * enables the button, which calls Submit, and Escape in the box cancels. Subclasses read the view
 * model back through GetModel, which yields null for any other data context.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Project name and command name edit panel.
/// </summary>
public abstract class EditorProjectCreateEdit : EditorDialog
{
    public EditorProjectCreateEdit(Window owner) : base (owner)
    {
        MinimumSize = new Size(350, 100);
        // A height of -1 sizes the height to the content, while the width is fixed at 350.
        Size = new Size(350, -1);
        
        var prefixLabel = new Label
        {
            Style = "dialogs.leftLabel",
        };
        prefixLabel.TextBinding.BindDataContext<IMainProjectCodeCreate>(m => m.LabelNameText);

        var nameTextBox = new SafeTextBox();
        nameTextBox.TextBinding.BindDataContext<IMainProjectCodeCreate>(m => m.CodeTitle, DualBindingMode.TwoWay);
        nameTextBox.ThemeBinding.Bind(this, c => c.Theme);
        // Never stops the box from selecting its text automatically when it receives focus.
        nameTextBox.InnerTextBox.AutoSelectMode = AutoSelectMode.Never;
        nameTextBox.InnerTextBox.KeyDown += OnNameKeyDown;
        
        var createButton = new SimpleButton
        {
            Height = Ruler.ButtonHeight
        };
        createButton.TextBinding.BindDataContext<IMainProjectCodeCreate>(m => m.ButtonText);
        // When CanCreate is false the button is disabled, and it is also the DefaultButton set
        // below.
        createButton.EnabledBinding.BindDataContext<IMainProjectCodeCreate>(m => m.CanCreate);
        createButton.Click += (s, e) => Submit();

        TitleBinding.BindDataContext<IMainProjectCodeCreate>(m => m.Title);

        // The null row absorbs the leftover height, so the button sits at the bottom.
        var inputLayout = new TableLayout
        {
            Style = "dialogs.tableContent",
            Rows =
            {
                prefixLabel,
                nameTextBox,
                null,
                createButton
            }
        };
        
        Content = inputLayout;
        nameTextBox.Focus();
        DefaultButton = createButton;
    }

    /// <summary>
    /// Once the view model is assigned as DataContext, the bindings set up in the chained
    /// constructor read from it.
    /// </summary>
    public EditorProjectCreateEdit(Window owner, IMainProjectCodeCreate vm) : this(owner)
    {
        DataContext = vm;
    }

    /// <summary>
    /// Gets the validated data context for this panel.
    /// </summary>
    protected IMainProjectCodeCreate? GetModel()
    {
        return DataContext as IMainProjectCodeCreate;
    }
    
    private void OnNameKeyDown(object? s, KeyEventArgs e)
    {
        if (Keys.Escape == e.Key)
        {
            // Handled is set so Escape goes no further after Cancel.
            e.Handled = true;
            Cancel();
        }
    }
}
