/*
 * Shows a resizable modal dialog that edits a project's identity and build settings, then saves,
 * builds, or builds and publishes the package. The identity box and both target selectors are
 * validated fields. Any edit re-runs OnFieldsEdited, which enables the Save/Build row only when
 * every result passes and both target lists are initialized. Build and publish copy the fields
 * into the project, disable the controls, and run on a worker thread. This dialog receives their
 * progress and posts it to the UI thread. While such a task runs, the dialog refuses to close.
 */
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Dialogs;

/// <summary>
/// Represents a dialog to edit project settings.
/// </summary>
internal sealed class ProjectPublishDialog : BaseRCEDialog, IProgress<ProgressReport>
{
    private readonly IProject _project;
    private readonly ProjectIdentityBox _pident;
    private readonly ProjectBuildInfoBox _pbuildInfo;
    private readonly Control _pbuttons;
    private readonly Button _saveButton;
    private readonly Button _buildButton;
    private readonly Button _publishButton;
    private readonly StatusBar _statusBar;

    /// <summary>
    /// Validated inputs, checked in insertion order by OnFieldsEdited; the first failing result
    /// decides the status message.
    /// </summary>
    private readonly ICollection<IValidatedContext> _validatedFields;
    /// <summary>
    /// True for the duration of a build or publish task; OnClosing cancels every close request
    /// while it is set.
    /// </summary>
    private bool _taskInProgress;

    public static bool Publish(RCE rce, IProject project)
    {
        var dialog = new ProjectPublishDialog(rce, project);
        dialog.ShowModal();
        return !dialog.Canceled;
    }

    private ProjectPublishDialog(RCE rce, IProject project) : base(rce)
    {
        _saveButton = new Button()
        {
            Text = Localization.LocalizeString("Save Changes", 482),
            Width = 100,
            Style = "dialogs.button"
        };
        _buildButton = new Button()
        {
            Text = Localization.LocalizeString("Build Package", 483),
            Width = 100,
            Style = "dialogs.button"
        };
        _publishButton = new Button()
        {
            Text = Localization.LocalizeString("Build and Publish Package", 484),
            Width = 200,
            Style = "dialogs.button",
            Enabled = false
        };
        _validatedFields = new List<IValidatedContext>();

        _project = project;

        // Registers label styles on this dialog, giving a 75-pixel left-aligned label column that
        // is either vertically centered or top-aligned.
        Styles.Add<Label>("publishDialog.leftLabel", ct =>
        {
            ct.TextAlignment = TextAlignment.Left;
            ct.VerticalAlignment = VerticalAlignment.Center;
            ct.Width = 75;
        });
        Styles.Add<Label>("publishDialog.leftLabelTop", ct =>
        {
            ct.TextAlignment = TextAlignment.Left;
            ct.VerticalAlignment = VerticalAlignment.Top;
            ct.Width = 75;
        });

        _pident = new ProjectIdentityBox(m_rce, _project);
        _validatedFields.Add(_pident);
        _pbuildInfo = new ProjectBuildInfoBox(m_rce, _project);
        // The two target selectors are validated individually, not the build-info box, so each
        // contributes its own result.
        _validatedFields.Add(_pbuildInfo.BuildTargets);
        _validatedFields.Add(_pbuildInfo.PublishTargets);

        _statusBar = new StatusBar();
        _statusBar.InspectCommand = new OpenLogsCommand();
        // Starts disabled; the OnFieldsEdited call at the end of the constructor enables it once
        // validation passes.
        _pbuttons = new StackLayout()
        {
            Style = "dialogs.stackContent",
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal,
            Enabled = false,
            Items =
            {
                _saveButton,
                null,
                _buildButton
            }
        };

        // Only the identity row scales with the window height; build info, buttons and status bar
        // keep their natural height.
        Content = new TableLayout
        {
            Rows =
            {
                new TableRow { Cells = { _pident }, ScaleHeight = true },
                _pbuildInfo,
                _pbuttons,
                _statusBar
            },
        };

        _saveButton.Click += OnSave;
        _buildButton.Click += OnBuildClick;
        _publishButton.Click += OnPublishClick;
        // Every field edit revalidates all fields, so fixing one field cannot hide a failure in
        // another.
        _pident.Edited += c => OnFieldsEdited();
        _pbuildInfo.BuildTargets.Edited += c => OnFieldsEdited();
        _pbuildInfo.PublishTargets.Edited += c => OnFieldsEdited();

        Size = new Eto.Drawing.Size(650, 550);
        MinimumSize = new Eto.Drawing.Size(550, 550);
        Resizable = true;
        UpdateStyle(rce);
        OnFieldsEdited();
        DefaultButton = _buildButton;
        DefaultButton.Focus();

        Title = string.Format(Localization.LocalizeString("Publish Project", 521));

        // Passes the status bar so the base dialog's internet check can report into it.
        EnsureInternetAccess(_statusBar);
    }

    public override void UpdateStyle(RCE rce)
    {
        base.UpdateStyle(rce);
        _statusBar.UpdateTheme();
        _pident.UpdateStyle(rce);
    }

    public void Report(ProgressReport report)
    {
        // Report is called from the worker running Build and Publish, so the status bar update is
        // posted to the UI thread through Application.Invoke.
        Application.Instance.Invoke(() =>
        {
            _statusBar.ShowProgress(MessageKind.Progress, report.Value, report.Message);
        });
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Keeps the dialog open while a background build or publish runs, so the task does not
        // report into a closed window.
        if (_taskInProgress)
        {
            e.Cancel = true;
            return;
        }

        base.OnClosing(e);
    }

    private void OnFieldsEdited()
    {
        // OfType<Result> drops null results as well as results of any other type, so a field
        // without a Result counts as passing.
        var analyzerResults = _validatedFields
           .Select(f => f.Result)
           .OfType<Result>();
        foreach (var analyzer in analyzerResults)
        {
            if (!analyzer.Success)
            {
                _pbuttons.Enabled = false;
                // A failure with an empty message leaves whatever the status bar already shows.
                if (!string.IsNullOrEmpty(analyzer.Message))
                {
                    _statusBar.ShowMessage(MessageKind.Warning, analyzer.Message);
                }
                return;
            }
        }

        // With every result passing, the row is still enabled only once both target lists have
        // initialized; the status bar is cleared either way.
        var state = _pbuildInfo.BuildTargets.Initialized && _pbuildInfo.PublishTargets.Initialized;
        _pbuttons.Enabled = state;
        _statusBar.ClearCanvas();
    }

    private void OnSave(object sender, EventArgs e)
    {
        try
        {
            // Fields are copied into the project before Store writes it. A read-only project shows
            // its own exception message and any other failure a generic localized one. In both
            // cases Submit is skipped.
            UpdateProject();
            _project.Store();
            Submit();
        }
        catch (ProjectReadOnlyStorageException ex)
        {
            RhinoCode.Logger.Error($"Error updating project | {ex}");
            _statusBar.ShowMessage(MessageKind.Warning, ex.Message);
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error updating project | {ex}");
            _statusBar.ShowMessage(MessageKind.Warning, Localization.LocalizeString("Error updating project", 487));
        }
    }

    private async void OnBuildClick(object sender, EventArgs e)
    {
        try
        {
            // The flag is raised before any work, so closing is blocked even if UpdateProject
            // throws; finally clears it and re-enables the controls.
            _taskInProgress = true;
            UpdateProject();
            ToggleControls(false);

            // Read on the UI thread before Task.Run, so the worker touches only the project and
            // this captured target.
            var btarget = _pbuildInfo.BuildTargets.SelectedTarget!;

            await Task.Run(() =>
            {
                _project.Store();
                // Build reports progress to this dialog, which forwards it to the status bar
                // through Report.
                _project.Build(m_rce.LaunchOptions.EditorHost, btarget, this);
            });
        }
        catch (ProjectReadOnlyStorageException ex)
        {
            RhinoCode.Logger.Error($"Error building project | {ex}");
            _statusBar.ShowMessage(MessageKind.Warning, ex.Message);
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error building project | {ex}");
            _statusBar.ShowMessage(MessageKind.Warning, ex.Message);
        }
        finally
        {
            _taskInProgress = false;
            // This enables the button row directly, without re-running OnFieldsEdited.
            ToggleControls(true);
        }
    }

    private async void OnPublishClick(object sender, EventArgs e)
    {
        try
        {
            _taskInProgress = true;
            UpdateProject();
            ToggleControls(false);

            var btarget = _pbuildInfo.BuildTargets.SelectedTarget!;
            var ptarget = _pbuildInfo.PublishTargets.SelectedTarget!;

            // Store, build and publish run in sequence on one worker; if Build throws, Publish is
            // not attempted.
            await Task.Run(() =>
            {
                _project.Store();
                _project.Build(m_rce.LaunchOptions.EditorHost, btarget, this);
                _project.Publish(m_rce.LaunchOptions.EditorHost, ptarget, this);
            });
        }
        catch (ProjectReadOnlyStorageException ex)
        {
            RhinoCode.Logger.Error($"Error building project | {ex}");
            _statusBar.ShowMessage(MessageKind.Warning, ex.Message);
        }
        catch (ProjectBuildException ex)
        {
            RhinoCode.Logger.Error($"Error building project | {ex}");
            _statusBar.ShowMessage(MessageKind.Warning, ex.Message);
        }
        catch (ProjectPublishException ex)
        {
            RhinoCode.Logger.Error($"Error publishing project | {ex}");
            _statusBar.ShowMessage(MessageKind.Warning, ex.Message);
        }
        catch (Exception ex)
        {
            // Unexpected failures go to the editor's error notification instead, and the status
            // bar is cleared.
            RhinoCode.Logger.Error($"Error building project | {ex}");
            m_rce.NotifyError(Localization.LocalizeString("Error publishing project", 488));
            _statusBar.ClearCanvas();
        }
        finally
        {
            _taskInProgress = false;
            ToggleControls(true);
        }
    }

    private void OnSelectPath(object sender, EventArgs e)
    {
        var storageSite = RhinoCode.StorageSites.LocalSite<Form>();
        if (storageSite is null) return;

        using var context = storageSite.Open<Dialog>(this, ThemeRegistry.StorageSiteTheme);
        context.GetPath(Localization.LocalizeString("Select Build Path", 489));
    }

    private void UpdateProject()
    {
        _pident.UpdateProject();
        _pbuildInfo.UpdateProject();
    }

    private void ToggleControls(bool state)
    {
        _pident.Enabled = state;
        _pbuildInfo.Enabled = state;
        _pbuttons.Enabled = state;
    }
}
