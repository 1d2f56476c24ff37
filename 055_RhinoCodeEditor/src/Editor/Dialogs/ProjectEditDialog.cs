/*
 * Shows a modal dialog for editing a project's identity fields and writing them back to the
 * project. The identity box reports each edit to OnFieldEdited. That handler shows the validation
 * message and disables the save row while the fields are invalid. Save copies the fields into the
 * project and submits the dialog, and Edit returns true unless the dialog ended canceled.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Controls;

namespace RhinoCodeEditor.Editor.Dialogs;

/// <summary>
/// Represents a dialog to edit project settings.
/// </summary>
internal sealed class ProjectEditDialog : BaseRCEDialog, IStyledControl
{
    private readonly IProject m_project;
    private readonly ProjectIdentityBox _pident;
    private readonly Control _pbuttons;
    private readonly Button _saveButton;
    private readonly StatusBar _statusBar;

    public static bool Edit(RCE rce, IProject project)
    {
        var dialog = new ProjectEditDialog(rce, project);
        dialog.ShowModal();
        return !dialog.Canceled;
    }

    private ProjectEditDialog(RCE rce, IProject project) : base(rce)
    {
        m_rce = rce;
        m_project = project;
        _pident = new ProjectIdentityBox(m_rce, m_project);
        _pident.Edited += OnFieldEdited;
        _pbuttons = new StackLayout()
        {
            Style = "dialogs.stackContent",
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal,
            Items =
            {
                null,
                (_saveButton = new Button()
                {
                    Text = Localization.LocalizeString("Save Changes", 479),
                    Width = 100,
                    Style = "dialogs.button"
                })
            }
        };
        _statusBar = new StatusBar();

        Content = new TableLayout
        {
            Rows =
            {
                _pident,
                _pbuttons,
                _statusBar
            },
        };

        _saveButton.Click += OnSave;

        Title = Localization.LocalizeString("Edit Project", 480);
        Size = new Eto.Drawing.Size(550, -1);
        UpdateStyle(rce);
        // Runs validation once on the loaded values, so the save row starts disabled if the
        // project's fields are already invalid.
        OnFieldEdited(_pident);
        DefaultButton = _saveButton;
        DefaultButton.Focus();
    }

    public override void UpdateStyle(RCE rce)
    {
        base.UpdateStyle(rce);
        _statusBar.UpdateTheme();
        _pident.UpdateStyle(rce);
    }

    private void OnFieldEdited(IValidatedContext field)
    {
        if (field.Result.Success)
        {
            _statusBar.ClearCanvas();
            // The whole button row is toggled, not just the Save button, so saving is blocked
            // while the field result fails.
            _pbuttons.Enabled = true;
            return;
        }

        _statusBar.ShowMessage(MessageKind.Warning, field.Result.Message);
        _pbuttons.Enabled = false;
    }

    private void OnSave(object sender, EventArgs e)
    {
        // Copies the edited fields into the project object before Submit closes the dialog.
        _pident.UpdateProject();
        Submit();
    }
}
