/*
 * Shows a dialog with a publisher list beside an identity editor tied to the list's selected
 * publisher. Edits in the identity box go through OnFieldEdited. While the current entry is
 * invalid, it shows the warning and locks both the list and the OK button. This means the user can
 * neither switch publishers nor save. OK saves the list, stores the editor configuration and
 * submits, while Cancel closes without saving. SelectedPublisher lets callers preselect and read
 * back an identity through the list.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Controls;

namespace RhinoCodeEditor.Editor.Dialogs;

/// <summary>
/// Represents a dialog to edit the list of publishers.
/// </summary>
internal sealed class PublishersEditDialog : BaseRCEDialog
{
    private readonly PublisherListBox _publisherList;
    private readonly PublisherIdentityBox _publisherId;
    private readonly Control _pbuttons;
    private readonly Button _okButton;
    private readonly Button _cancelbutton;
    private readonly StatusBar _statusBar;

    /// <summary>
    /// Gets or sets the selected publisher identity.
    /// </summary>
    public PublisherIdentity SelectedPublisher
    {
        get { return _publisherList.GetIdentity(); }
        set { _publisherList.SetFromIdentity(value); }
    }

    public PublishersEditDialog(RCE rce) : base(rce)
    {
        _publisherList = new PublisherListBox();
        _publisherId = new PublisherIdentityBox();
        _okButton = new Button()
        {
            Text = Localization.LocalizeString("OK", 491),
            Width = 100,
            Style = "dialogs.button"
        };
        _cancelbutton = new Button()
        {
            Style = "dialogs.button",
            Text = Localization.LocalizeString("Cancel", 687),
            Width = 80,
        };

        // Ties the identity box's Publisher to the list's SelectedPublisher, so the editor follows
        // the selected entry.
        _publisherId.Bind(pid => pid.Publisher, _publisherList, pl => pl.SelectedPublisher);
        _publisherId.Edited += OnFieldEdited;

        _pbuttons = new StackLayout()
        {
            Style = "dialogs.stackContent",
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal,
            Items =
            {
                null,
                _okButton,
                _cancelbutton
            }
        };
        _statusBar = new StatusBar();

        Content = new TableLayout
        {
            Rows =
            {
                new TableLayout()
                {
                    // The inner table keeps the list at its natural width and gives the editor
                    // cell the remaining width; its row grows with the window height.
                    Padding = new Padding(10, 10),
                    Spacing = new Size(15, 5),
                    Rows =
                    {
                        new TableRow()
                        {
                            ScaleHeight = true,
                            Cells =
                            {
                                _publisherList,
                                new TableCell()
                                {
                                    ScaleWidth = true,
                                    Control = new TableLayout()
                                    {
                                        Style = "dialogs.tableLayout",
                                        Rows =
                                        {
                                            _publisherId
                                        },
                                    },
                                }
                            }
                        }
                    }
                },
                _pbuttons,
                _statusBar
            },
        };

        _okButton.Click += OnSave;
        // Cancel bypasses validation, so it stays available while the OK button is disabled.
        _cancelbutton.Click += (s, e) => Cancel();

        Title = Localization.LocalizeString("Edit Authors", 492);
        Size = new Eto.Drawing.Size(650, -1);
        UpdateStyle(rce);
        // Validates the initial state, so the list and OK button start locked if the first entry
        // is invalid.
        OnFieldEdited(_publisherId);
        DefaultButton = _okButton;
        DefaultButton.Focus();
    }

    public override void UpdateStyle(RCE rce)
    {
        // The casts reach IStyledControl.UpdateStyle on the list and identity box; the status bar
        // re-themes separately.
        base.UpdateStyle(rce);
        ((IStyledControl)_publisherList).UpdateStyle(rce);

        ((IStyledControl)_publisherId).UpdateStyle(rce);
        _statusBar.UpdateTheme();
    }

    private void OnFieldEdited(IValidatedContext field)
    {
        if (field.Result.Success)
        {
            _statusBar.ClearCanvas();
            _publisherList.Enabled = true;
            _okButton.Enabled = true;
            return;
        }

        _statusBar.ShowMessage(MessageKind.Warning, field.Result.Message);
        _publisherList.Enabled = false;
        _okButton.Enabled = false;
    }

    private void OnSave(object sender, EventArgs e)
    {
        // The order is to save the list's edits, persist the editor configuration with
        // StoreConfigs, then close through Submit.
        _publisherList.Save();
        RCE.StoreConfigs();
        Submit();
    }
}
