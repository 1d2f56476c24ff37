/*
 * Supplies the pieces an add-code command base class uses to create a new PriviZa command in a
 * project: a view model that labels the form and builds the new item, a dialog, and the command
 * that creates both. The view model turns the entered title into a PriviZaCommand of kind Command
 * with an empty source uri, wrapped for editing. The dialog shows only a centered label instead of
 * input fields.
 */
using System.ComponentModel;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;
using Loc = Rhino.UI.Localization;

namespace RhinoCodePlatform.PriviZa.Editor;

public class PriviZaCommandCreateVM : ProjectCodeCreateVM
{
    #region Members
    public override string LabelNameText { get; protected set; } = Loc.LocalizeString("Command Name", 26);
    public override string ButtonText { get; protected set; } = Loc.LocalizeString("Add Command", 27);
    #endregion

    #region Constructor
    public PriviZaCommandCreateVM(Rhino.Runtime.Code.Languages.LanguageIdentity id, IProject project)
        : base(id, project)
    {}
    #endregion

    #region Functions
    public override ProjectCode GetScript()
    {
        // The new command has no source yet, so its uri is the empty storage uri; CodeTitle holds
        // the name the user entered.
        var command = new PriviZaCommand(PriviZaCommandKind.Command, StorageExtensions.EmptyUri, CodeTitle);
        return new PriviZaCommandEditable(command);
    }
    #endregion
}

public class PriviZaCommandCreateDialog : EditorProjectCreateEdit
{
    public PriviZaCommandCreateDialog(Window? owner, ProjectCodeCreateVM vm) : base(owner, vm)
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
        
        // Setting Content replaces anything the base dialog placed there, so the window shows only
        // this label.
        Content = stackLayout;
    }
}

public class PriviZaCommandCreateCommand : ProjectAddCodeCommand<RhinoCodeEditor.Aspects.IMainEditor, Window, PriviZaCommandCreateVM, PriviZaCommandCreateDialog>
{
    public PriviZaCommandCreateCommand(string id, string title, string description, RhinoCodeEditor.Aspects.IMainEditor editor,
        IProjectsAspect aspect, ProjectPath path, LanguageIdentity langId)
        : base(editor, aspect, path, langId)
    {
        // The base constructor receives only the editor, aspect, path and language, so the display
        // strings are set here afterwards.
        Id = id;
        Title = title;
        Description = description;
    }
    
    protected override PriviZaCommandCreateVM CreateScriptCreateAspect(LanguageIdentity id, IProject project)
    {
        return new PriviZaCommandCreateVM(id, project);
    }

    protected override PriviZaCommandCreateDialog BeginDialog(Window? parent, PriviZaCommandCreateVM vm)
    {
        var dialog = new PriviZaCommandCreateDialog(parent, vm);
        // The one-way binding makes the dialog follow the registry's current theme, including
        // later theme changes, without writing anything back.
        dialog.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);
        return dialog;
    }

    protected override string GetErrorMessage()
    {
        return Loc.LocalizeString("Error Adding Project Command", 
            28);
    }
}
