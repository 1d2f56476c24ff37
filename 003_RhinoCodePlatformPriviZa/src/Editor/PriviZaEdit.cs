/*
 * Provides the view model, dialog and command used to edit an existing PriviZa project item,
 * either a component or a command. The command builds the view model from the item's code and
 * opens a theme-bound dialog for it. The view model chooses its labels by the code's concrete
 * type. On confirmation it writes the entered title back onto that same code object rather than
 * building a new one.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodePlatform.Projects;

using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using RhinoCodePlatform.PriviZa.Projects;
using Loc = Rhino.UI.Localization;

namespace RhinoCodePlatform.PriviZa.Editor;

public class PriviZaCommandEditVM : ProjectCodeEditVM
{
    #region Members

    /// <summary>
    /// Kept so GetScript can return the same object that is being edited.
    /// </summary>
    protected readonly ProjectCode m_code;

    public override string LabelNameText { get; protected set; }
    public override string ButtonText { get; protected set; }

    #endregion

    #region Constructor

    public PriviZaCommandEditVM(ProjectCode code) : base(code)
    {
        m_code = code;
        // Only PriviZaComponentEditable gets component labels; any other code type, including
        // PriviZaCommandEditable, falls back to the command labels.
        if (code is PriviZaComponentEditable)
        {
            LabelNameText = Loc.LocalizeString("Component Name", 29);
            ButtonText = Loc.LocalizeString("Add Component", 32);
        }
        else
        {
            LabelNameText = Loc.LocalizeString("Command Name", 30);
            ButtonText = Loc.LocalizeString("Add Command", 35);
        }
    }

    #endregion

    #region Functions

    /// <summary>
    /// Returns the edited code itself with the edited title, keeping its kind, source uri and other
    /// settings.
    /// </summary>
    public override ProjectCode GetScript()
    {
        if (m_code is PriviZaComponentEditable component)
            component.Title = CodeTitle;
        else if (m_code is PriviZaCommandEditable command)
            command.Title = CodeTitle;
        // Code of any other type is returned unchanged, and the entered title is discarded.
        return m_code;
    }
    #endregion
}

public class PriviZaCommandEditDialog : EditorProjectCodeEdit
{
    public PriviZaCommandEditDialog(Window? owner, ProjectCodeEditVM vm) : base(owner, vm)
    {
        var stackLayout = new StackLayout
        {
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            AlignLabels = true,
            Size = new Size(300, 300)
        };
        
        // Add small label
        stackLayout.Items.Add(new Label { Text = "Being Remodelled " });
        
        // As in the create dialog, this replaces the base content with a single centered label.
        Content = stackLayout;
    }
}

[CommandIdentity("editor.projectModifyOne")]
public class PriviZaCommandModifyOneCommand : ProjectModifyOneCommand<RhinoCodeEditor.Aspects.IMainEditor, Window, ProjectCodeEditVM, PriviZaCommandEditDialog>
{
    /// <summary>
    /// The parameterless form sets only generic labels and passes no editor or item to the base.
    /// </summary>
    public PriviZaCommandModifyOneCommand()
    {
        Title = Loc.LocalizeString("Edit", 39);
        Description = Loc.LocalizeString("Edit", 40);
    }
    
    public PriviZaCommandModifyOneCommand(RhinoCodeEditor.Aspects.IMainEditor editor, IProjectItem item) : base(editor, item)
    {
        Title = Loc.LocalizeString("Edit", 41);
        Description = Loc.LocalizeString("Edit project item", 42);
    }

    /// <summary>
    /// The editor argument is not passed on; the view model depends only on the code.
    /// </summary>
    protected override ProjectCodeEditVM GetCodeEditAspect(RhinoCodeEditor.Aspects.IMainEditor editor, ProjectCode code)
    {
        return new PriviZaCommandEditVM(code);
    }

    protected override PriviZaCommandEditDialog BeginDialog(Window? parent, ProjectCodeEditVM vm)
    {
        var dialog = new PriviZaCommandEditDialog(parent, vm);
        dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);
        return dialog;
    }

    protected override string GetErrorMessage()
    {
        return Loc.LocalizeString("Error Editing Project Script",
            43);
    }
}
